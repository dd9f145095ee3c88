using briredor.BLL.NetService;
using briredor.NetLog;
using System;

namespace briredor.KKLog
{
    /// <summary>
    /// 登录 → NetLog.Login. StatusCode is the text of the result code (a number or a NetCodeValue name).
    /// </summary>
    public class KKLoginAction : KKAction
    {
        public string Account { get; set; }
        public string Msg { get; set; }
        public string StatusCode { get; set; }

        /// <summary>
        /// 客户端类型 (the cybercafe client sets "wb")
        /// </summary>
        public string client { get; set; }

        public override ILog ToLog(string uid)
        {
            int code = Enum.TryParse(StatusCode, true, out NetCodeValue value) ? (int)value : (int)NetCodeValue.Unknown;
            return new ClientLogin(code, Msg, Account, uid, client);
        }
    }

    /// <summary>
    /// A Login record that also names the client; Action stays "Login" and no client field is
    /// written when none is set.
    /// </summary>
    public class ClientLogin : Login
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "client", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Client { get; protected set; }

        public ClientLogin(int Code, string Message, string Account, string UID, string client)
            : base(Code, Message, Account, UID)
        {
            this.Action = nameof(Login);
            this.Client = client;
        }
    }
}
