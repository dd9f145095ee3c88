/*
 * Requests the VIP price table with the caller's token and turns the prices object into a keyed
 * VIPPriceList.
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
    /// 获取VIP价格信息,需Token
    /// </summary>
    public class NetVIPPrice : NetBase
    {
        public VIPPriceList VIPPriceList { get; set; }

        protected override void ProcessData(JToken token)
        {
            try
            {
                if (Code.Value == NetCodeValue.Ok && token != null)
                {
                    // A missing prices key makes this line throw, and a non-object value fails the
                    // parse below. Either way the error is logged and VIPPriceList keeps its
                    // previous value.
                    string priceList = token["prices"].ToString();
                    JObject priceJson = JObject.Parse(priceList);
                    VIPPriceList = new VIPPriceList();
                    // Each property of the prices object becomes one entry, keyed by the property
                    // name, with its value deserialized into VIPPriceInfo.
                    foreach (var item in priceJson)
                    {
                        VIPPriceList.List.Add(item.Key, item.Value.ToObject<VIPPriceInfo>());
                    }
                }
            }
            catch (JsonReaderException jex) { ErrorHelper.ErrorPutting(jex, jex.TargetSite?.Name, GlobalErrorType.warning, true); }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning, true);
            }
        }

        public NetVIPPrice(TokenInfo token)
            : base()
        {
            Token = token;
            Path = "/jsAPI/order/prices";
        }
    }
}
