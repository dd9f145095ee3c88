/*
 * Starts a WeChat QR-code login. The constructor puts the URL-encoded from value into the query
 * string, ProcessData picks up the QR code, and Fire also parses the raw Data for data.uid. Both
 * methods swallow every exception without logging, so a failure shows only as unset properties.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Web;

namespace briredor.BLL.NetService
{
    using briredor.Extension;

    public class NetWeChatLogin : NetBase
    {
        public string WeChatQRCode { get; set; }
        public string UID { get; set; }

        protected override void ProcessData(Newtonsoft.Json.Linq.JToken token)
        {
            try
            {
                if (Code.Value == NetCodeValue.Ok && token != null)
                {
                    WeChatQRCode = token.GetJSONValue<string>("weixin_qrcode");
                }
            }
            catch (JsonReaderException) { }
            catch (Exception) { }
        }
        public override void Fire()
        {
            try
            {
                base.Fire();
                // Runs only after base.Fire returns; a parse failure here leaves UID unchanged.
                Newtonsoft.Json.Linq.JToken jobj = Newtonsoft.Json.Linq.JToken.Parse(Data);
                UID = jobj.GetJSONValue<Newtonsoft.Json.Linq.JToken>("data").GetJSONValue<string>("uid");
            }
            catch (JsonReaderException) { }
            catch (Exception) { }
        }
        public NetWeChatLogin(string from)
            : base()
        {
            // The from value is URL-encoded before joining. If the joined string is empty, the
            // path is kept without a query.
            string param = new List<Tuple<string, string>>() { Tuple.Create("from",HttpUtility.UrlEncode(from)) }.JointString(true, "&", "=");
            Path = "/jsAPI/user/weixin_login";
            if (!string.IsNullOrEmpty(param))
                Path += "?" + param;
        }
    }
}
