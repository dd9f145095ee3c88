using CommandLine;
using Newtonsoft.Json;
using NamedPipeWrapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Timers;
using briredor.Log;
using briredor.Model;
using briredor.Tools;

namespace kk_eyes
{
    internal class Program
    {
        static System.Timers.Timer pingTimer = new System.Timers.Timer(500);
        // The one probe handler; each start-value message replaces it.
        static ElapsedEventHandler pingHandler;
        // 1 while a probe round runs. Setting Interval on the stopped timer arms it, so a tick can
        // come while a round still runs; that tick is let pass.
        static int probing;

        private static NamedPipeClient<object> pipclinet { get; set; }

        private static void Main(string[] args)
        {
            var ct = new ErrorHelper(true, true);
            Parser.Default.ParseArguments<Options>(args)
                .WithNotParsed(errorlist =>
                {
                    foreach (var error in errorlist)
                    {
                        Console.WriteLine(error.Tag);
                    }
                })
                .WithParsed(x =>
                {
                    if (!string.IsNullOrWhiteSpace(x.pipname))
                    {
                        pipclinet = new NamedPipeClient<object>(x.pipname);
                        pipclinet.AutoReconnect = true;
                        pipclinet.Disconnected += Pipclinet_Disconnected;
                        pipclinet.Error += Pipclinet_Error;
                        pipclinet.ServerMessage += (NamedPipeWrapper.NamedPipeConnection<object, object> o, object s) =>
                        {
                            KKEyesOptions t = (KKEyesOptions)s;
                            if (t.optionStatus == OptionStatus.StartValue)
                            {
                                LogHepler.SetLogLevel((LogLevel)t.log_mode);
                                LogHepler.WriteLog(string.Format("get start values s: {0} p:{1} t:{2} n:{3} dg:{4} gn:{5} gp:{6}"
                                    , t.server,
                                    t.server_port,
                                    t.time_space,
                                    t.kk_count,
                                    t.defaultgateway
                                    , t.game_node
                                    , t.game_detection_port
                                    )
                                    , @"log\kk_eyes.log");
                                PutData(t);
                            }
                            else
                            {
                                if (pingTimer.Interval != t.time_space)
                                {
                                    pingTimer.Interval = t.time_space;
                                    LogHepler.WriteLog(string.Format("time_space changed :{0}", t.time_space), @"log\kk_eyes.log");
                                }
                            }
                        };
                        pipclinet.Start(new TimeSpan(0, 1, 0));
                        LogHepler.WriteLog("kkeyes pip start name is" + x.pipname, @"log\kk_eyes.log");
                    }
                    else
                    {
                        LogHepler.SetLogLevel((LogLevel)x.log_mode);
                        LogHepler.WriteLog("kkeyes debug mode", @"log\kk_eyes.log");
                        PutData(new KKEyesOptions
                        {
                            kk_count = x.count
                   ,
                            log_mode = x.log_mode
                   ,
                            server = x.server
                   ,
                            server_port = x.server_port
                   ,
                            time_space = x.time_space,
                            timeout = x.timeout,
                            localudp = x.localudp,
                            defaultgateway = x.defaultgateway
                        });
                    }
                    Console.Read();
                });
        }

        private static void Pipclinet_Error(Exception exception)
        {
            if (LogHepler.OutLogLevel == LogLevel.ERROR)
            {
                LogHepler.WriteLog("error:" + exception.Message, @"log\kk_eyes.log", LogLevel.ERROR);
            }
        }

        /// <summary>
        /// 核心处理
        /// </summary>
        /// <param name="x"></param>
        public static void PutData(KKEyesOptions x)
        {
            LogHepler.WriteLog("kkeyes putdata start", @"log\kk_eyes.log");
            try
            {
                pingTimer.Enabled = true;
                pingTimer.AutoReset = false;

                byte[] testData = new byte[32];
                for (int i = 0; i < testData.Length; ++i)
                {
                    testData[i] = 1;
                }

                bool localudpbind = !string.IsNullOrWhiteSpace(x.localudp);
                if (localudpbind)
                {
                    Console.WriteLine("bind udp ip:" + x.localudp.Split(':')[0] + " port:" + x.localudp.Split(':')[1]);
                }

                pingTimer.Elapsed -= pingHandler;
                pingTimer.Elapsed += pingHandler = (object o, ElapsedEventArgs s) =>
                {
                    if (System.Threading.Interlocked.Exchange(ref probing, 1) == 1)
                    {
                        return;
                    }
                    try
                    {
                        if (pingTimer.Interval <= 500)
                        {
                            pingTimer.Interval = x.time_space;
                        }
                        List<Task> taskimp = new List<Task>();
                        UdpNetworkSpeed udpspeed = localudpbind ? new UdpNetworkSpeed(x.server, x.server_port, x.timeout, x.localudp.Split(':')[0], int.Parse(x.localudp.Split(':')[1])) : new UdpNetworkSpeed(x.server, x.server_port, x.timeout);
                        taskimp.Add(Task.Factory.StartNew(() =>
                        {
                            udpspeed.PostData(testData, x.kk_count);
                        }));
                        long d_gateway_loss = 999;
                        long d_gateway_avg_delay = 999;

                        var gw = x.defaultgateway;
                        if (string.IsNullOrWhiteSpace(gw))
                        {
                            IPAddress destination;
                            if (!IPAddress.TryParse(x.server, out destination))
                            {
                                var hostEntry = Dns.GetHostEntry(x.server);
                                if (!hostEntry.AddressList.Any())
                                {
                                    return;
                                }
                                destination = hostEntry.AddressList[0];
                            }
                            gw = Snippets.GetGatewayForDestination(destination)?.ToString();
                        }
                        PingHelper icmp = new PingHelper(gw, 2, 4);
                        taskimp.Add(Task.Factory.StartNew(() =>
                        {
                            icmp.Fire();
                            d_gateway_loss = icmp.GetLoss();
                            d_gateway_avg_delay = icmp.GetAveragePing();
                            d_gateway_avg_delay = d_gateway_avg_delay == 0 ? 1 : d_gateway_avg_delay;
                        }));
                        PingHelper in_udpspeed = new PingHelper(x.game_node, 2, 4);
                        taskimp.Add(Task.Factory.StartNew(() =>
                        {
                            in_udpspeed.Fire();
                        }));

                        Task.WaitAll(taskimp.ToArray());

                        var data = new
                        {
                            loss = udpspeed.GetLoss(),
                            avg_delay = udpspeed.GetAverageValidPing(),
                            gateway_loss = d_gateway_loss,
                            gateway_avg_delay = d_gateway_avg_delay,
                            sendsockstatus = udpspeed.GetSendSockStatus(),
                            resockstatus = udpspeed.GetRecSockStatus(),
                            in_loss = (int)in_udpspeed.GetLoss(),
                            in_avg_delay = (int)in_udpspeed.GetAverageValidPing(),
                            dns_state = udpspeed.DnsState
                        };
                        string str = JsonConvert.SerializeObject(data);
                        LogHepler.WriteLog(str, @"log\kk_eyes.log");
                        if (pipclinet != null)
                        {
                            pipclinet.PushMessage(new KKeyesData
                            {
                                loss = data.loss,
                                avg_delay = data.avg_delay,
                                gateway_avg_delay = (int)data.gateway_avg_delay,
                                gateway_loss = (int)data.gateway_loss,
                                sendsocksstatus = data.sendsockstatus,
                                resocksstatus = data.resockstatus,
                                ingress_loss = data.in_loss,
                                ingress_delay = data.in_avg_delay,
                                Dns_State = data.dns_state
                            });
                        }
                        else
                        {
                            Console.WriteLine(str);
                        }
                    }
                    catch (Exception exs)
                    {
                        LogHepler.WriteLog(string.Format("error:{0}", exs.InnerException), @"log\kk_eyes.log", LogLevel.ERROR);
                    }
                    finally
                    {
                        probing = 0;
                        pingTimer.Start();
                    }
                };
                pingTimer.Start();
            }
            catch (Exception ex)
            {
                LogHepler.WriteLog("error:" + ex.Message, @"log\kk_eyes.log", LogLevel.ERROR);
            }
        }

        private static void Pipclinet_Disconnected(NamedPipeConnection<object, object> connection)
        {
            Environment.Exit(0);
        }
    }
}
