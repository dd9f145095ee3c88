/*
 * Asks the server for the status of a device purchase order. The constructor puts the order ID
 * into the "sn" query parameter, and ProcessData stores the numeric "status" field in OrderStatus.
 * Both properties can be set only from this class or a derived one.
 */
using briredor.BLL.NetService;
using briredor.Extension;
using briredor.Model;
using briredor.Tools;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;

namespace briredor.NetService
{
    using Newtonsoft.Json;
    using System;

    /// <summary>
    /// 查询机器购买支付单状态
    /// </summary>
    public class NetQueryDevicePurchaseOrder : NetBase
    {
        #region 公开属性
        public string OrderID { get; protected set; }
        /// <summary>
        /// OrderStatus stays 0 until a successful response is processed. Since 0 is also the
        /// fallback for a missing status, a value of 0 alone does not show that the server
        /// answered.
        /// </summary>
        public int OrderStatus { get; protected set; }


        #region construction
        /// <summary>
        /// 查询机器购买支付单状态
        /// </summary>
        /// <param name="token">登录tokey</param>
        /// <param name="orderID">支付单号</param>
        public NetQueryDevicePurchaseOrder(TokenInfo token, string orderID)
        {
            Token = token;
            OrderID = orderID;
            Path = "/jsAPI/order/query_device_order";
            var tupleList = new List<briredor.Extension.Tuple<string, string>>();
            tupleList.Add(briredor.Extension.Tuple.Create("sn", OrderID));
            string nextPath = tupleList.JointString();
            // The "?" is appended only when the joined string is non-empty, which keeps a bare "?"
            // off the path.
            if (!string.IsNullOrEmpty(nextPath))
            {
                Path += "?" + nextPath;
            }
        }
        #endregion
        #endregion
        #region 公开方法
        /// <summary>
        /// 处理网络数据
        /// </summary>
        /// <param name="token">json token</param>
        protected override void ProcessData(JToken token)
        {
            try
            {
                if (Code.Value == NetCodeValue.Ok)
                {
                    if (token != null)
                    {
                        OrderStatus = token.GetJSONValue<int>("status", 0);
                    }
                }
            }
            catch (JsonReaderException ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name);
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name);
            }
        }
        #endregion
    }
}
