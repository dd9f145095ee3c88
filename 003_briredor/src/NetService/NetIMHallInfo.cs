/*
 * Fetches one IM chat hall by id. The constructor puts the URL-encoded id into the path's query,
 * and ProcessData reads the hall object into HallInfo when the code is Ok and data is present.
 */
using briredor.BLL.NetService;
using briredor.Model;
using briredor.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Web;

namespace briredor.NetService
{
    using briredor.Extension;

    public class NetIMHallInfo : NetBase
    {
        public IMHall HallInfo { get; set; }
        protected override void ProcessData(JToken token)
        {
            try
            {
                if (Code.Value == NetCodeValue.Ok && token != null)
                {
                    // Only the hall key is read; any other keys in the data token are ignored.
                    HallInfo = token.GetJSONValue<IMHall>("hall");
                }
            }
            catch (JsonReaderException jex) { ErrorHelper.ErrorPutting(jex, jex.TargetSite?.Name, GlobalErrorType.warning, true); }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning, true);
            }
        }
        public NetIMHallInfo(TokenInfo token, string hall_id)
            : base()
        {
            Path = "/im/hall/info";
            string param = new List<Tuple<string, string>>()
            {
                Tuple.Create("id", HttpUtility.UrlEncode(hall_id))                
            }.JointString(true, "&", "=");
            if (!string.IsNullOrEmpty(param))
                Path = Path + "?" + param;
            Token = token;
        }
    }
}
