/*
 * Builds the POST request that asks the server to send a phone verification code. NetSMSCodeType
 * is a closed set of three request kinds, each wrapping the string sent as the type field, and
 * NetSMSCode stores that string for GetParameterData to serialize. One constructor takes a phone
 * number; the other takes a TokenInfo and leaves the account empty.
 */
using briredor.Tools;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace briredor.BLL.NetService
{
    using briredor.Extension;

    /// <summary>
    /// The private constructor and static readonly instances make this a string-backed enum, so
    /// callers can only pick REG, CHANGEPWD or VERIFY.
    /// </summary>
    public sealed class NetSMSCodeType
    {
        private NetSMSCodeType(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }

        public static readonly NetSMSCodeType REG = new NetSMSCodeType("reg");
        public static readonly NetSMSCodeType CHANGEPWD = new NetSMSCodeType("change_pwd");
        public static readonly NetSMSCodeType VERIFY = new NetSMSCodeType("verify");
    }
    /// <summary>
    /// 发送手机验证码
    /// </summary>
    public class NetSMSCode : NetBase
    {
        protected string Account { get; set; }
        protected string Type { get; set; }
        public override string GetParameterData(bool urlEncode = false)
        {
            try
            {
                List<Tuple<string, string>> jointList = new List<Tuple<string, string>>();
                // String equality compares contents, so mobile is sent only for registration. The
                // other kinds send type alone.
                if (Type == NetSMSCodeType.REG.Value) { jointList.Add(Tuple.Create("mobile", Account)); }
                jointList.Add(Tuple.Create("type", Type));
                return jointList.JointString(true, "&", "=");
            }
            catch (JsonReaderException jex) { ErrorHelper.ErrorPutting(jex, jex.TargetSite?.Name, GlobalErrorType.warning, true); }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning, true);
            }
            // Reached only after an exception was reported above, so callers get an empty body
            // instead of an exception.
            return string.Empty;
        }
        public NetSMSCode(string account, NetSMSCodeType type)
            : base()
        {
            Account = account;
            Type = type.Value;
            Path = "/jsAPI/user/send_verify";
            Method = "POST";
        }

        public NetSMSCode(TokenInfo token, NetSMSCodeType type)
            : base()
        {
            Token = token;
            Account = string.Empty;
            Type = type.Value;
            Path = "/jsAPI/user/send_verify";
            Method = "POST";
        }
    }
}
