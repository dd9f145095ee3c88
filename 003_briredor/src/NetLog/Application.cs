/*
 * Defines the fixed start and stop actions and a log entry that passes the chosen action's text
 * and the UID to Base.
 */
namespace briredor.NetLog
{
    public sealed class ApplicationAction
    {
        public string Value { get; private set; }
        /// <summary>
        /// Private, so START and STOP are the only ApplicationAction values.
        /// </summary>
        private ApplicationAction(string value)
        {
            this.Value = value;
        }

        /// <summary>
        /// 开始
        /// </summary>
        public static readonly ApplicationAction START = new ApplicationAction("start");
        /// <summary>
        /// 结束
        /// </summary>
        public static readonly ApplicationAction STOP = new ApplicationAction("stop");
    }

    public class Application : Base
    {
        public Application(ApplicationAction action, string UID, bool computerinfo = true):base(UID, action.Value, computerinfo)
        {

        }
    }
}
