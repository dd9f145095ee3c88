/*
 * Submits the user's personal details as a POST to the same path that NetGetPersonalInfo reads
 * from. The constructor keeps the given PersonalInfo, and GetParameterData builds four parameters
 * from it. This class has no ProcessData override, so it reads nothing from the response.
 */
using briredor.BLL.NetService;
using briredor.Extension;
using briredor.Model;
using briredor.Tools;
using System.Collections.Generic;
using System.Web;

namespace briredor.NetService
{
    using Newtonsoft.Json;
    using System;

    /// <summary>
    /// 提交个人数据
    /// </summary>
    public class NetSubmitPersonalInfo : NetBase
    {
        #region private
        private PersonalInfo UserInfo { get; set; }
        #endregion
        #region 公开方法
        public override string GetParameterData(bool urlEncode = false)
        {
            try
            {
                List<briredor.Extension.Tuple<string, string>> tupleList = new List<briredor.Extension.Tuple<string, string>>();
                // Each value is URL-encoded only when urlEncode is true, so the same pairs serve
                // both an encoded and a plain form.
                tupleList.Add(briredor.Extension.Tuple.Create("realname", urlEncode ? HttpUtility.UrlEncode(UserInfo.RealName) : UserInfo.RealName));
                tupleList.Add(briredor.Extension.Tuple.Create("gender", urlEncode ? HttpUtility.UrlEncode(UserInfo.Gender) : UserInfo.Gender));
                tupleList.Add(briredor.Extension.Tuple.Create("birthday", urlEncode ? HttpUtility.UrlEncode(UserInfo.Birthday) : UserInfo.Birthday));
                // The address is wrapped in an object with a single address member and serialized
                // to one string. A null Contact_Address gives that member a null value instead of
                // throwing.
                string address = SerializationHelper.GetSerialization(new { address = UserInfo.Contact_Address?.Address });
                tupleList.Add(briredor.Extension.Tuple.Create("contact_address", urlEncode ? HttpUtility.UrlEncode(address) : address));

                string parameter = tupleList.JointString();
                return parameter;
            }
            catch (JsonReaderException ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name);
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name);
            }
            // A null UserInfo throws above. That exception is logged, and an empty parameter
            // string is returned.
            return string.Empty;
        }
        #endregion
        #region construction
        /// <summary>
        /// 提交个人数据
        /// </summary>
        /// <param name="token">登录tokey</param>
        /// <param name="info">个人数据</param>
        public NetSubmitPersonalInfo(TokenInfo token,PersonalInfo info)
        {
            UserInfo = info;
            Token = token;
            Method = "POST"; 
            Path = "/jsAPI/user/detail";
        }
        #endregion
    }
}
