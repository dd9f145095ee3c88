/*
 * Asks for one order's status by putting its id in the query string as sn. ProcessData reads the
 * reply's status into OrderStatus. Callers compare OrderStatus with Waiting or Paid.
 */
using briredor.Extension;
using briredor.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace briredor.BLL.NetService
{
    /// <summary>
    /// 查询充值订单状态,需Token
    /// </summary>
    public class NetQueryPurchaseOrder : NetBase
    {
        /// <summary>
        /// The server's order states: waiting for payment, paid.
        /// </summary>
        public const int Waiting = 0;
        public const int Paid = 1;

        public string OrderID { get; protected set; }

        /// <summary>
        /// Raw status from the reply; 0 (waiting) until a reply is read.
        /// </summary>
        public int OrderStatus { get; protected set; }

        public NetQueryPurchaseOrder(TokenInfo token, string order_id)
        {
            Token = token;
            OrderID = order_id;
            // Encoded by JointString, so an id of "A 1" becomes "sn=A+1".
            Path = "/jsAPI/order/query_order?" + new List<Extension.Tuple<string, string>>()
            {
                Extension.Tuple.Create("sn", OrderID)
            }.JointString(true, "&", "=");
        }

        protected override void ProcessData(JToken token)
        {
            try
            {
                if (Code.Value == NetCodeValue.Ok && token != null)
                {
                    // A missing, null or non-integer status reads as Waiting, so a poller sees a
                    // still-unpaid order rather than an error.
                    OrderStatus = token.GetJSONValue<int>("status", Waiting);
                }
            }
            catch (JsonReaderException ex)
            {
                // Reported with ErrorPutting's default arguments, not the warning level the other
                // requests pass.
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name);
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name);
            }
        }
    }
}
