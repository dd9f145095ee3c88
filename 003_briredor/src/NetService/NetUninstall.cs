/*
 * Requests an uninstall link for a user ID, with IsWithHeader set and a RequestTimeOut of 5000.
 * ProcessData copies "link" and "expire" from the response into Link and Expire, but only when
 * those keys are present.
 */
using briredor.BLL.NetService;
using briredor.Tools;
using Newtonsoft.Json.Linq;

namespace briredor.NetService
{
    using Newtonsoft.Json;
    using System;

    /// <summary>
    /// 获取卸载链接
    /// </summary>
    public class NetUninstall : NetBase
    {
        public string Link { get; set; }
        public DateTime Expire { get; set; }
        #region construction
        /// <summary>
        /// 获取卸载链接构造函数
        /// </summary>
        /// <param name="uid">用户ID</param>
        public NetUninstall(string uid)
        {
            // The uid is concatenated directly after "uid=", so it enters the path exactly as
            // passed.
            Path = "/site/uninstall?uid=" + uid;
            IsWithHeader = true;
            RequestTimeOut = 5000;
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
                if (Code.Value == NetCodeValue.Ok)
                {
                    if (token != null)
                    {
                        var jobj = JObject.Parse(token.ToString());
                        // A missing link key leaves Link null.
                        if (jobj.ContainsKey("link"))
                        {
                            Link = jobj["link"].ToString();
                        }
                        if (jobj.ContainsKey("expire"))
                        {
                            DateTime d;
                            // TryParse uses the current culture. An expire value that does not
                            // parse, or a missing one, leaves Expire at its default DateTime
                            // value.
                            if (DateTime.TryParse(jobj["expire"].ToString(), out d))
                            {
                                Expire = d;
                            }

                        }
                    }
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
