/*
 * Creates a device purchase order. The constructor stores the pay method and token, and
 * GetParameterData posts that method's Value as pay_method. ProcessData deserializes the whole
 * data token into a PurchaseOrder. Errors in either method are logged as warnings rather than
 * thrown.
 */
using briredor.BLL.Model;
using briredor.BLL.NetService;
using briredor.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace briredor.NetService
{
    using briredor.Extension;

    /// <summary>
    /// 设备包月/周期订单
    /// </summary>
    public class NetDevicePurchaseOrder : NetBase
    {
        protected PayMethod PayMethod { get; set; }
        public PurchaseOrder Order { get; set; }

        protected override void ProcessData(JToken token)
        {
            try
            {
                if (Code.Value == NetCodeValue.Ok && token != null)
                {
                    // If ToObject throws, Order keeps its previous value; a successful call
                    // replaces it.
                    Order = token.ToObject<PurchaseOrder>();
                    // Copies the request's own PayMethod onto the order, overwriting whatever
                    // deserialization put there.
                    Order.PayMethod = PayMethod;
                }
            }
            catch (JsonReaderException jex) { ErrorHelper.ErrorPutting(jex, jex.TargetSite?.Name, GlobalErrorType.warning, true); }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning, true);
            }
        }

        public override string GetParameterData(bool urlEncode = false)
        {
            try
            {
                List<Tuple<string, string>> jointList = new List<Tuple<string, string>>();
                // A null PayMethod makes this line throw; the error is logged and an empty body is
                // returned.
                jointList.Add(Tuple.Create("pay_method", PayMethod.Value));
                return jointList.JointString(true, "&", "=");
            }
            catch (JsonReaderException jex) { ErrorHelper.ErrorPutting(jex, jex.TargetSite?.Name, GlobalErrorType.warning, true); }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning, true);
            }
            return string.Empty;
        }

        public NetDevicePurchaseOrder(TokenInfo token, PayMethod method)
            : base()
        {
            PayMethod = method;
            Token = token;
            Path = "/jsAPI/order/device";
            Method = "POST";
        }
    }
}
