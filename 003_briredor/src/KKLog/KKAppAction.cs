/*
 * Records the client's start or quit as an Application log entry.
 */
using briredor.NetLog;

namespace briredor.KKLog
{
    public enum AppStatus
    {
        Start,
        Quit
    }

    /// <summary>
    /// 程序启动、退出 → NetLog.Application (start / stop)
    /// </summary>
    public class KKAppAction : KKAction
    {
        public AppStatus Status { get; set; }

        public override ILog ToLog(string uid)
        {
            // Quit maps to STOP. An unset Status is Start, the enum's first member.
            return new Application(Status == AppStatus.Start ? ApplicationAction.START : ApplicationAction.STOP, uid);
        }
    }
}
