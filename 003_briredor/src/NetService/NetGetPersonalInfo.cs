/*
 * Fetches the signed-in user's personal details. The constructor sets the token and the endpoint
 * path, and ProcessData deserializes the response's "detail" member into PersonalInfo.
 * PersonalInfo stays null when the response code is not Ok, when the JSON token is null, or when
 * parsing throws.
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
    /// 获取个人数据
    /// </summary>
    public class NetGetPersonalInfo : NetBase
    {
        public PersonalInfo PersonalInfo { get; set; }
        #region construction
        /// <summary>
        /// 获取个人数据构造函数
        /// </summary>
        /// <param name="token">登录tokey</param>
        public NetGetPersonalInfo(TokenInfo token)
        {
            Token = token;
            Path = "/jsAPI/user/detail";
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
                        // Null is passed as the fallback value, so callers must check PersonalInfo
                        // for null before using it.
                        PersonalInfo = token.GetJSONValue<PersonalInfo>("detail", null);
                    }
                }
            }
            catch (JsonReaderException ex)
            {
                // TargetSite can be null, so the name passed to the error log can be null as well.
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
