/*
 * Logout log record: NetBase supplies the result code, message and UID, and this type adds the
 * account name.
 */
using briredor.NetLog;

namespace briredor.Log
{
    /// <summary>
    /// 退出登录
    /// </summary>
    public class LoginOut : NetBase
    {
        public string Account { get; protected set; }

        public LoginOut(int Code, string Message, string Account, string UID = null)
            : base(Code, Message, UID)
        {
            this.Account = Account;
        }
    }
}
