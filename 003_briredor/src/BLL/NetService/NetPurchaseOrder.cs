/*
 * Creates a purchase order. The constructor keeps the token, plan count, pay method and type.
 * GetParameterData turns them into a URL-encoded form. On an Ok reply, ProcessData reads the reply
 * into Order and stamps the order with the pay method chosen here.
 */
using briredor.BLL.Model;
using briredor.Extension;
using briredor.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace briredor.BLL.NetService
{
    /// <summary>
    /// 创建充值订单(包月/包时/超级会员),需Token
    /// </summary>
    public class NetPurchaseOrder : NetBase
    {
        /// <summary>
        /// Sent as given, with no check that it is a number.
        /// </summary>
        protected string Months { get; set; }
        protected PayMethod PayMethod { get; set; }
        protected CarType CarType { get; set; }
        public PurchaseOrder Order { get; set; }

        protected override void ProcessData(JToken token)
        {
            try
            {
                if (Code.Value == NetCodeValue.Ok && token != null)
                {
                    // If the data reads as null, the next line throws, the catch reports a
                    // warning, and Order stays null.
                    Order = token.ToObject<PurchaseOrder>();
                    // Overwrites any pay method the reply held, so the order keeps the caller's
                    // choice.
                    Order.PayMethod = PayMethod;
                }
            }
            catch (JsonReaderException jex) { ErrorHelper.ErrorPutting(jex, jex.TargetSite?.Name, GlobalErrorType.warning, true); }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning, true);
            }
        }

        /// <summary>
        /// months carries the plan's count: months, minutes or SVIP days, as type names it.
        /// </summary>
        public override string GetParameterData(bool urlEncode = false)
        {
            // Form order is months, pay_method, type. A null value is sent as an empty string, so
            // months null gives "months=".
            return new List<Extension.Tuple<string, string>>()
            {
                Extension.Tuple.Create("months", Months),
                Extension.Tuple.Create("pay_method", PayMethod.Value),
                Extension.Tuple.Create("type", CarType.ToString())
            }.JointString(true, "&", "=");
        }

        public NetPurchaseOrder(TokenInfo token, string months, PayMethod method, CarType type)
            : base()
        {
            Token = token;
            Months = months;
            PayMethod = method;
            CarType = type;
            Path = "/jsAPI/order/create";
            Method = "POST";
        }
    }
}
