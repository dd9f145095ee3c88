/*
 * Posts a device id to the device login path and keeps the UID the server returns. The constructor
 * sets the device, path and POST method. GetParameterData supplies the body with a single device
 * pair, and ProcessData reads device_uid once the inherited Code reports Ok.
 */
using briredor.BLL.NetService;
using briredor.Extension;
using briredor.Tools;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace briredor.NetService
{
    /// <summary>
    /// 设备上报获取UID确认设备信息
    /// </summary>
    public class WB_NetDeviceLogin : NetBase
    {
        public string Device { get; set; }
        public string UID { get; set; }

        /// <summary>
        /// POST请求字符体
        /// </summary>
        /// <param name="urlEncode"></param>
        /// <returns></returns>
        public override string GetParameterData(bool urlEncode = false)
        {
            try
            {
                List<Extension.Tuple<string, string>> postdata = new List<Extension.Tuple<string, string>>();
                postdata.Add(Extension.Tuple.Create("device", Device));
                return postdata.JointString(true, "&", "=");
            }
            catch(Exception error)
            {
                // Any failure is logged as a warning and the body becomes empty.
                ErrorHelper.ErrorPutting(error, error?.TargetSite?.Name, GlobalErrorType.warning);
                return string.Empty;
            }
        }

        protected override void ProcessData(JToken token)
        {
            try
            {
                //返回值判断
                if (Code.Value == NetCodeValue.Ok)
                {
                    // A missing device_uid key makes this read throw; the catch logs it and UID
                    // keeps its old value.
                    UID = token["device_uid"].Value<string>();
                }
            }
            catch(Exception error)
            {
                ErrorHelper.ErrorPutting(error, error.TargetSite?.Name, GlobalErrorType.warning);
            }
        }

        public WB_NetDeviceLogin(string devid)
        {
            Device = devid;
            Path = "/jsAPI/user/device_login";
            Method = "POST";
        }
    }
}
