/*
 * Builds a feedback log record that holds a message and no user ID or machine details; the base
 * sets Action to the class name plus the action value, e.g. "FeedBack" + "uninstall" gives
 * "FeedBackuninstall".
 */
namespace briredor.Log
{
    public sealed class FeedBackAction
    {
        public string Value { get; private set; }
        public FeedBackAction(string value)
        {
            Value = value;
        }
        
        public readonly static FeedBackAction Uninstall = new FeedBackAction("uninstall");
    }

    /// <summary>
    /// 反馈
    /// </summary>
    public class FeedBack : NetLog.Base
    {
        public string FeedBackMessage { get; set; }

        public FeedBack(string msg, FeedBackAction action)
            : base(null, action.Value, false)
        {
            this.FeedBackMessage = msg;
        }
    }
}
