/*
 * Builds the form body for the registration POST from five values set in the constructor.
 * GetParameterData emits mobile, password, verify_code, inviter and from in that order, optionally
 * URL-encoding each value. Any exception is reported as a warning and yields an empty string.
 */
using briredor.Tools;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Web;

namespace briredor.BLL.NetService
{
    using briredor.Extension;

    public class NetSignup : NetBase
    {
        public string Account { get; set; }
        public string Verify { get; set; }
        public string Password { get; set; }
        public string InviteCode { get; set; }
        public string From { get; set; }

        public override string GetParameterData(bool urlEncode = false)
        {
            try
            {
                List<Tuple<string, string>> jointList = new List<Tuple<string, string>>();
                // When urlEncode is true, each value passes through HttpUtility.UrlEncode before
                // joining. When it is false, the raw values are joined as given.
                jointList.Add(Tuple.Create("mobile", urlEncode ? HttpUtility.UrlEncode(Account) : Account));
                jointList.Add(Tuple.Create("password", urlEncode ? HttpUtility.UrlEncode(Password) : Password));
                jointList.Add(Tuple.Create("verify_code", urlEncode ? HttpUtility.UrlEncode(Verify) : Verify));
                jointList.Add(Tuple.Create("inviter", urlEncode ? HttpUtility.UrlEncode(InviteCode) : InviteCode));
                jointList.Add(Tuple.Create("from", urlEncode ? HttpUtility.UrlEncode(From) : From));
                return jointList.JointString(true, "&", "=");
            }
            catch (JsonReaderException jex) { ErrorHelper.ErrorPutting(jex, jex.TargetSite?.Name, GlobalErrorType.warning, true); }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning, true);
            }
            return string.Empty;
        }

        public NetSignup(string account, string verify, string password, string invitecode, string from)
            : base()
        {
            Account = account;
            Verify = verify;
            Password = password;
            // A null invite code becomes empty, so the inviter value handed to encoding and
            // joining is never null. The other arguments are kept exactly as passed.
            InviteCode = invitecode ?? string.Empty;
            From = from;
            Path = "/jsAPI/user/reg";
            Method = "POST";
        }
    }
}
