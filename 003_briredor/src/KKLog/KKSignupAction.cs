using briredor.BLL.NetService;
using briredor.NetLog;

namespace briredor.KKLog
{
    /// <summary>
    /// 注册成功 → NetLog.Signup (the client posts it only after a successful sign-up).
    /// </summary>
    public class KKSignupAction : KKAction
    {
        public string Account { get; set; }
        public string Invite { get; set; }

        /// <summary>
        /// Signup carries no UID, so uid is not sent.
        /// </summary>
        public override ILog ToLog(string uid)
        {
            return new Signup((int)NetCodeValue.Ok, null, Account, Invite);
        }
    }

    /// <summary>
    /// 绑定微信账号 → NetLog.BindAccount. Posted before the bind result is known, so Code is 0
    /// and Message null; BindAccount carries no UID.
    /// </summary>
    public class KKWeCatBindingAction : KKAction
    {
        public string Account { get; set; }

        public override ILog ToLog(string uid)
        {
            return new BindAccount(0, null, Account);
        }
    }
}
