/*
 * Supplies a Unix-seconds timestamp without contacting the server on every call. Fire reuses the
 * calling thread's last value plus the seconds its stopwatch has counted, and calls resetTimestamp
 * only once more than the threshold has elapsed. resetTimestamp queries the server until one
 * response supplies a timestamp through ProcessData, then keeps the server-minus-local offset for
 * all later local computations. Fire always ends with an Ok code.
 */
using briredor.Extension;
using briredor.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.Threading;

namespace briredor.BLL.NetService
{
    public class NetTimestamp : NetBase
    {
        /// <summary>
        /// Seconds a cached value may be extended by the stopwatch before it is recomputed.
        /// </summary>
        private const long threshold = 50;
        private static ThreadLocal<Stopwatch> stopWatch = new ThreadLocal<Stopwatch>(() => { return new Stopwatch(); });

        /// <summary>
        /// Per-thread, like the stopwatch, while the offset and the flag below are shared by every
        /// thread.
        /// </summary>
        private static ThreadLocal<long> lastTimestamp = new ThreadLocal<long>(() => { return 0; });
        private static long offsetSeconds = 0;
        private static bool hasServerTime = false;

        public string Timestamp { get; protected set; }
        protected override void ProcessData(JToken token)
        {
            try
            {
                if (Code.Value == NetCodeValue.Ok && token != null)
                {
                    Timestamp = token.GetJSONValue<string>("timestamp");
                }
            }
            catch (JsonReaderException jex) { ErrorHelper.ErrorPutting(jex, jex.TargetSite?.Name, GlobalErrorType.warning, true); }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning, true);
            }
        }
        private void resetTimestamp()
        {
            Timestamp = null;

            if (!hasServerTime)
            {
                base.Fire();
            }

            if (string.IsNullOrEmpty(Timestamp))
            {
                // Fallback when no server value arrived: local UTC seconds since 1970 plus the
                // stored offset, which stays zero until a server time has been seen.
                lastTimestamp.Value = (long)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds + offsetSeconds;
                Timestamp = lastTimestamp.Value.ToString();
            }
            else
            {
                hasServerTime = true;
                lastTimestamp.Value = Convert.ToInt64(Timestamp);
                // Example: a server value of 1000100 against a local 1000000 gives an offset of
                // 100, so a later local reading of 1000060 becomes 1000160.
                offsetSeconds = lastTimestamp.Value - (long)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
                Timestamp = lastTimestamp.Value.ToString();
            }

            stopWatch.Value.Reset();
            stopWatch.Value.Start();
        }

        public override void Fire()
        {
            if (!stopWatch.Value.IsRunning) { resetTimestamp(); }
            else
            {
                // Integer division truncates. 50999 ms counts as 50 s and keeps the cached value,
                // while 51000 ms gives 51 and forces a reset.
                long elapsedseconds = stopWatch.Value.ElapsedMilliseconds / 1000;
                if (elapsedseconds > threshold)
                {
                    resetTimestamp();
                }
                else
                {
                    Timestamp = (elapsedseconds + lastTimestamp.Value).ToString();
                }
            }
            Code = new NetCode(NetCodeValue.Ok, false, string.Empty);
        }

        public NetTimestamp()
            : base()
        {
            Path = "/site/time";
            IsWithHeader = false;
            IsPutUIMessage = false;
        }
    }
}
