using briredor.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace briredor.BLL.NetService
{
    using briredor.Extension;

    /// <summary>
    /// 账号密码登录. The request is signed with the client token, which the server then holds for
    /// this user, so Token is the user's token afterwards (as with NetSignup and NetWeChatLogin).
    /// </summary>
    public class NetLogin : NetBase
    {
        public string Account { get; set; }
        public string Password { get; set; }
        public string UID { get; set; }

        protected override void ProcessData(JToken token)
        {
            try
            {
                if (Code.Value == NetCodeValue.Ok && token != null)
                {
                    UID = token.GetJSONValue<string>("uid");
                }
            }
            catch (JsonReaderException jex) { ErrorHelper.ErrorPutting(jex, jex.TargetSite?.Name, GlobalErrorType.warning, true); }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning, true);
            }
        }

        /// <summary>
        /// Form body in fixed order: mobile, password. Values are always URL-encoded, so the
        /// signature is made over the form as sent.
        /// </summary>
        public override string GetParameterData(bool urlEncode = false)
        {
            List<Tuple<string, string>> jointList = new List<Tuple<string, string>>();
            jointList.Add(Tuple.Create("mobile", Account));
            jointList.Add(Tuple.Create("password", Password));
            return jointList.JointString(true, "&", "=");
        }

        public NetLogin(string account, string password)
            : base()
        {
            Account = account;
            Password = password;
            Path = "/jsAPI/user/login";
            Method = "POST";
        }
    }
}
