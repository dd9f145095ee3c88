/*
 * Fetches the software advertisement list from a fixed path and stores it in AdvInfos. A response
 * without ad_list yields the new empty AdvList passed as the fallback, and errors are logged as
 * warnings.
 */
using briredor.BLL.NetService;
using briredor.Extension;
using briredor.Model;
using briredor.Tools;
using Newtonsoft.Json.Linq;
using System;

namespace briredor.NetService
{
    public class NetAdvInfo : NetBase
    {
        public AdvList AdvInfos { get; set; }

        protected override void ProcessData(JToken token)
        {
            try
            {
                if (Code.Value == NetCodeValue.Ok)
                {
                    AdvInfos = token.GetJSONValue<AdvList>("ad_list", new AdvList());
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning, true);
            }
        }

        public NetAdvInfo(TokenInfo token)
            : base()
        {
            Path = "/common/software/ad";
        }
    }
}
