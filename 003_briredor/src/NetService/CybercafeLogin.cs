/*
 * Sends a POST with device and lan_ip to log a booth client in. GetParameterData builds the form
 * body, and Fire runs the base request and then parses the Data string as JSON. Every method
 * reports exceptions as warnings through ErrorHelper instead of throwing.
 */
using briredor.BLL.NetService;
using briredor.Tools;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace briredor.NetService
{
    using briredor.Extension;

    /// <summary>
    /// 包厢客户端登录
    /// </summary>
    public class CybercafeLogin : NetBase
    {
        public string Device { get; set; }
        public string Lan_IP { get; set; }
        public string UID { get; set; }

        public override string GetParameterData(bool urlEncode = false)
        {
            try
            {
                List<Tuple<string, string>> jointList = new List<Tuple<string, string>>();
                jointList.Add(Tuple.Create("device", Device));
                jointList.Add(Tuple.Create("lan_ip", Lan_IP));
                // Values go out device first, then lan_ip, and are not URL-encoded here whatever
                // urlEncode says.
                return jointList.JointString(true, "&", "=");
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex?.TargetSite?.Name, GlobalErrorType.warning, true);
                // On any failure an empty body is returned, so the caller still receives a string.
                return string.Empty;
            }
        }

        protected override void ProcessData(JToken token)
        {
            try
            {
                if (Code.Value == NetCodeValue.Ok)
                {
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning, true);
            }
        }

        public override void Fire()
        {
            try
            {
                base.Fire();
                // A response that is not valid JSON, or a null Data, throws here and is reported
                // as a warning instead of reaching the caller.
                var js = JToken.Parse(Data);
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning, true);
            }
        }

        /// <summary>
        /// Both arguments are stored as given; neither is checked for null or empty.
        /// </summary>
        public CybercafeLogin(string device, string lan_ip)
            : base()
        {
            Lan_IP = lan_ip;
            Device = device;
            Path = "/jsAPI/user/cybercafe_login";
            Method = "POST";
        }
    }
}
