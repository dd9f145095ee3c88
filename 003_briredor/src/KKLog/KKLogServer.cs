using briredor.NetLog;
using System;

namespace briredor.KKLog
{
    /// <summary>
    /// An action the client reports; it builds the NetLog record sent for it.
    /// </summary>
    public abstract class KKAction
    {
        public abstract ILog ToLog(string uid);
    }

    /// <summary>
    /// The client's server log: turns each action into its record and queues it on LogServer.
    /// </summary>
    public sealed class KKLogServer
    {
        private static readonly Lazy<KKLogServer> lazy = new Lazy<KKLogServer>(() => { return new KKLogServer(); });
        public static KKLogServer Instance
        {
            get { return lazy.Value; }
        }

        private KKLogServer()
        {

        }

        public void LogPost(KKAction action, string uid)
        {
            LogServer.Instance.Log(action.ToLog(uid));
        }

        public void Stop()
        {
            LogServer.Instance.Stop();
        }

        public bool Wait(int ms)
        {
            return LogServer.Instance.Wait(ms);
        }
    }
}
