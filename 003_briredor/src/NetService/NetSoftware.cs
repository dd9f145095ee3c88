/*
 * Fetches the software module settings with IsWithHeader turned off, and turns the "im" entry of
 * the response into the IMSwitch flag.
 */
using briredor.BLL.NetService;
using briredor.Model;
using briredor.Tools;
using Newtonsoft.Json.Linq;

namespace briredor.NetService
{
    using Newtonsoft.Json;
    using System;

    /// <summary>
    /// 获取软件信息
    /// </summary>
    public class NetSoftware : NetBase
    {
        #region 公开属性
        public bool IMSwitch { get; set; }
        #endregion
        #region construction
        /// <summary>
        /// 获取软件信息
        /// </summary>
        public NetSoftware()
        {
            Path = "/common/software/modules";
            IsWithHeader = false;
        }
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
                if (Code.Value == NetCodeValue.Ok && token != null)
                    {
                        // The JSON token is turned back into text and parsed as an object. A
                        // missing "im" key makes ToString throw on null; the general catch logs it
                        // and leaves IMSwitch unchanged.
                        JObject jo = JObject.Parse(token.ToString());
                        string im = jo["im"].ToString();
                        // Only the exact lowercase text "on" enables IM. "On", "off" or any other
                        // value gives false.
                        IMSwitch = im == "on" ? true : false;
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
