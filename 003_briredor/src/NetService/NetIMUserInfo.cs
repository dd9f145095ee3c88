/*
 * Fetches the IM account of the signed-in user and copies three string fields of the response into
 * a new IMUserInfo. MUserInfo is built only on an Ok code with a non-null JSON token; otherwise it
 * keeps its previous value, which is null on a fresh instance.
 */
using briredor.BLL.NetService;
using briredor.Extension;
using briredor.Model;
using briredor.Tools;
using Newtonsoft.Json.Linq;

namespace briredor.NetService
{
    using Newtonsoft.Json;
    using System;

    /// <summary>
    /// 获取IM用户信息
    /// </summary>
    public class NetIMUserInfo : NetBase
    {
        #region 公开属性
        public IMUserInfo MUserInfo { get; set; }
        #endregion
        #region construction
        /// <summary>
        /// 获取IM用户信息构造函数
        /// </summary>
        /// <param name="token">登录tokey</param>
        public NetIMUserInfo(TokenInfo token)
        {
            Token = token;
            Path = "/im/user/info";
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
                        // A fresh object replaces any earlier one. Each field below is read with a
                        // null fallback, so a missing key can leave a single field null while
                        // MUserInfo itself is non-null.
                        MUserInfo = new IMUserInfo();
                        MUserInfo.UID = token.GetJSONValue<string>("uid", null);
                        MUserInfo.IM_ID = token.GetJSONValue<string>("im_id", null);
                        MUserInfo.IM_Token = token.GetJSONValue<string>("im_token", null);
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
