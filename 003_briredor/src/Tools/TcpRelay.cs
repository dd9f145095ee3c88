/*
 * Measures TCP reachability and connect latency to a host and port by timing repeated connection
 * attempts. Ping resolves the address once and caches it. For each attempt it starts a connect on
 * a task and waits up to the timeout. It records a RelayPackage with the elapsed milliseconds, or
 * -1 and a loss flag, queues it and raises Event_TcpRelayCallBack. The Get methods then summarise
 * everything queued so far: average and minimum over connected attempts, loss percentage and
 * maximum over all of them.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace briredor.Tools
{
    public class RelayPackage
    {
        public double Delay { get; set; }
        public bool IsLoss { get; set; }
    }
    public class TcpRelay : IDisposable
    {
        public delegate void TcpRelayDelegate(object s,RelayPackage package);
        /// <summary>
        /// 回应时触发
        /// </summary>
        public event TcpRelayDelegate Event_TcpRelayCallBack;
        private string IP { get; set; }
        private int Port { get; set; }
        private int TimeOut { get; set; } = 1000;
        private IPAddress ServerAddress { get; set; }
        /// <summary>
        /// Results from every Ping call accumulate here, so the summaries span all calls made so
        /// far.
        /// </summary>
        private ConcurrentQueue<RelayPackage> RelayPackages = new ConcurrentQueue<RelayPackage>();
        /// <summary>
        /// Becomes false when name resolution fails; that Ping call then returns without any
        /// attempts or events.
        /// </summary>
        public bool DnsState { get; private set; } = true;

        public TcpRelay(string ip, int port, int timeout = 1000)
        {
            IP = ip;
            Port = port;
            TimeOut = timeout;
        }

        ~TcpRelay()
        {
            Dispose();
        }

        public void Ping(int counts = 4, int interval = 200)
        {
            // Resolution happens only on the first Ping; later calls reuse the cached address.
            if (ServerAddress == null)
            {
                if (!IPAddress.TryParse(IP, out var ipaddress))
                {
                    //这里认定非IP，做域名解析。
                    try
                    {
                        var hostent = Dns.GetHostAddresses(IP);
                        // An empty result throws here and is handled like any other resolution
                        // failure below.
                        ServerAddress = hostent[0];
                    }
                    catch
                    {
                        DnsState = false;
                        return;
                    }
                }
                else
                {
                    ServerAddress = ipaddress;
                }
            }
            var TempRemoteEP = new IPEndPoint(ServerAddress, Port);
            for (int i = 0; i < counts; i++)
            {
                try
                {
                    // A new client per attempt, so each measurement times a fresh connection.
                    var Client = new TcpClient();
                    var sw = new Stopwatch();
                    // Wait(TimeOut) only bounds how long the loop waits. With a 1000 ms timeout
                    // and a connect that needs 1500 ms, Connected is still false when read below,
                    // so the attempt counts as lost.
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            sw.Start();
                            Client.Connect(TempRemoteEP);
                            sw.Stop();
                        }
                        catch
                        {
                        }
                    }).Wait(TimeOut);
                    var timeSpan = sw.Elapsed;
                    // Delay is the elapsed milliseconds only when connected, otherwise -1. IsLoss
                    // is set from the same Connected check.
                    var package = new RelayPackage()
                    {
                        Delay = Client.Client.Connected ? timeSpan.TotalMilliseconds : -1,
                        IsLoss = !Client.Client.Connected,
                    };
                    Client.Close();
                    RelayPackages.Enqueue(package);
                    // Raised synchronously on the calling thread, once per attempt, after the
                    // package is queued.
                    Event_TcpRelayCallBack?.Invoke(this,package);
                }
                catch (Exception ex)
                {
                    // The error is logged as a warning and no package is queued for this attempt;
                    // the loop continues.
                    ErrorHelper.ErrorPutting(ex, "tcp ping", GlobalErrorType.warning, true);
                }
                // The sleep also follows the last attempt, so Ping takes at least counts times
                // interval.
                Thread.Sleep(interval);    //时间间隔
            }
        }

        public int GetAverageValidPing()
        {
            int counts = 0;
            double ping = 0;
            if (RelayPackages.Count > 0)
            {
                foreach (var package in RelayPackages)
                {
                    if (!package.IsLoss)
                    {
                        //排除丢失的数据包
                        counts++;
                        ping += package.Delay;
                    }
                }
            }
            if (counts != 0)
            {
                // Truncates. Delays 10.4 and 20.9 plus one loss give 31.3 / 2 = 15.65, returned as
                // 15.
                return (int)(ping / counts);
            }
            else
            {
                // Returns -1 when no attempt connected or nothing has been queued.
                return -1;
            }
        }

        /// <summary>
        /// 获取丢包情况
        /// </summary>
        /// <returns></returns>
        public int GetLoss()
        {
            int received = 0;
            if (RelayPackages.Count > 0)
            {
                foreach (var package in RelayPackages)
                {
                    if (!package.IsLoss)
                    {
                        received++;
                    }
                }
            }
            else
            {
                // With no attempts recorded, loss is reported as 100 percent.
                return 100;
            }
            // Truncated percentage: 3 attempts with 1 received gives 2 / 3 * 100 = 66.67, returned
            // as 66.
            return (int)((float)(RelayPackages.Count - received) / (float)RelayPackages.Count * 100);
        }

        /// <summary>
        /// 获取最大值
        /// </summary>
        /// <returns></returns>
        public int GetMaximum()
        {
            // Lost attempts take part here with Delay -1; with no attempts the result is -1.
            return (int)RelayPackages.Select(x => x.Delay).DefaultIfEmpty(-1).Max();
        }

        /// <summary>
        /// 获取最小值
        /// </summary>
        /// <returns></returns>
        public int GetMinimun()
        {
            // Only attempts that connected count; with none the result is -1.
            return (int)RelayPackages.Where(x => !x.IsLoss).Select(x => x.Delay).DefaultIfEmpty(-1).Min();
        }

        /// <summary>
        /// Returns the string given to the constructor, which may be a host name rather than the
        /// resolved address.
        /// </summary>
        public string GetRealIP()
        {
            return IP;
        }

        public void Dispose()
        {
            // The queue is set to null only when it holds results; this also runs from the
            // finalizer.
            if (RelayPackages != null && RelayPackages.Count > 0)
            {
                RelayPackages = null;
            }
        }
    }
}
