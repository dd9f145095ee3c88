/*
 * Sends a logout request with the current token and, once a response is processed, drops the token
 * held by this request object.
 */
using briredor.BLL.NetService;
using briredor.Tools;
using Newtonsoft.Json.Linq;

namespace briredor.NetService
{
    using Newtonsoft.Json;
    using System;

    /// <summary>
    /// 登出
    /// </summary>
    public class NetLogout : NetBase
    {
        /// <summary>
        /// 登出
        /// </summary>
        /// <param name="token">登录user key</param>
        public NetLogout(TokenInfo token)
        {
            Path = "/jsAPI/user/logout";
            Token = token;
        }
        #region 公开方法
        /// <summary>
        /// 处理网络数据
        /// </summary>
        /// <param name="token">json token</param>
        protected override void ProcessData(JToken token)
        {
            try
            {
                // The token is cleared without checking Code or the JSON token, so it is dropped
                // even when the server reports an error.
                Token = null;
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
