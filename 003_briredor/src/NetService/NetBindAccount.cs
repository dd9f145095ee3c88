/*
 * Posts mobile, verify_code and password to the weixin_mobile endpoint with the caller's token.
 * GetParameterData has no try/catch, so any exception reaches the caller.
 */
using briredor.BLL.NetService;
using System.Collections.Generic;
using System.Web;

namespace briredor.NetService
{
    using briredor.Extension;

    public class NetBindAccount : NetBase
    {

        public string Account { get; set; }
        public string Verify { get; set; }
        public string Password { get; set; }
        
        public override string GetParameterData(bool urlEncode = false)
        {
            List<Tuple<string, string>> jointList = new List<Tuple<string, string>>();
            // Mobile and password are always URL-encoded, regardless of the urlEncode flag, while
            // the verify code is sent as passed.
            jointList.Add(Tuple.Create("mobile", HttpUtility.UrlEncode(Account)));
            jointList.Add(Tuple.Create("verify_code",Verify));
            jointList.Add(Tuple.Create("password", HttpUtility.UrlEncode(Password)));            
            return jointList.JointString(true, "&", "=");
        }      
        public NetBindAccount(TokenInfo token, string account, string verify, string password)
            : base()
        {
            Token = token;
            Account = account;
            Verify = verify;
            Password = password;
            Path = "/jsAPI/user/weixin_mobile";
            Method = "POST";
        }
    }
}
