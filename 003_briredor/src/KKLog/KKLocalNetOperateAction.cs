/*
 * Maps the result of a network tool operation onto a LocalNetOperate record for the given uid.
 */
using briredor.NetLog;

namespace briredor.KKLog
{
    /// <summary>
    /// InstallSuccess is the first member, so it is what an unset NetOperateStatus holds.
    /// </summary>
    public enum LocalNetOperater
    {
        InstallSuccess,
        InstallFailed,
        UninstallSuccess,
        NetRest,
        NetRestFailed
    }

    /// <summary>
    /// 网络工具操作 → NetLog.LocalNetOperate with the matching LocalNetOperateAction.
    /// </summary>
    public class KKLocalNetOperateAction : KKAction
    {
        public LocalNetOperater NetOperateStatus { get; set; }

        public override ILog ToLog(string uid)
        {
            // NetRestFailed has no arm of its own. It and any value outside the enum fall to the
            // discard arm, giving ResetNetFail.
            LocalNetOperateAction action = NetOperateStatus switch
            {
                LocalNetOperater.InstallSuccess => LocalNetOperateAction.InstallVirtualNetSucceed,
                LocalNetOperater.InstallFailed => LocalNetOperateAction.InstallVirtualNetFail,
                LocalNetOperater.UninstallSuccess => LocalNetOperateAction.RemoveVirtualNetSucceed,
                LocalNetOperater.NetRest => LocalNetOperateAction.ResetNetSucceed,
                _ => LocalNetOperateAction.ResetNetFail
            };
            return new LocalNetOperate(action, uid);
        }
    }
}
