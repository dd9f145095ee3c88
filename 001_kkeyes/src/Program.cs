/*
 * Runs a repeating network probe and reports the results either to a named-pipe server or to the
 * console. Main parses the options. With a pipe name, it waits for a start-value message from the
 * server and passes that message's settings to PutData; without one, it builds the settings from
 * the command line. PutData attaches a single handler to a shared timer, and each tick runs a UDP
 * probe, a gateway ping and a ping to the game node in parallel, then serialises the results.
 * AutoReset is off, so the handler restarts the timer after every round.
 */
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
        /// <summary>
        /// Starts at 500 ms so the first round comes soon after PutData; that first tick then
        /// switches the timer to options.time_space.
        /// </summary>
        static System.Timers.Timer pingTimer = new System.Timers.Timer(500);
        // The one probe handler; each start-value message replaces it.
        static ElapsedEventHandler pingHandler;
        // 1 while a probe round runs. Setting Interval on the stopped timer arms it, so a tick can
        // come while a round still runs; that tick is let pass.
        static int probing;

        /// <summary>
        /// Stays null in debug mode; the probe handler checks it to choose between pushing results
        /// over the pipe and printing JSON.
        /// </summary>
        private static NamedPipeClient<object> pipeClient { get; set; }

        private static void Main(string[] args)
        {
            var errorHelper = new ErrorHelper(true, true);
            // Only one callback runs: WithNotParsed prints each error's tag, and WithParsed starts
            // probing in pipe mode or debug mode.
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
                        pipeClient = new NamedPipeClient<object>(x.pipname);
                        pipeClient.AutoReconnect = true;
                        // Losing the server ends the process; see PipeClient_Disconnected.
                        pipeClient.Disconnected += PipeClient_Disconnected;
                        pipeClient.Error += PipeClient_Error;
                        pipeClient.ServerMessage += (NamedPipeConnection<object, object> connection, object message) =>
                        {
                            // Every server message is expected to be a KKEyesOptions; any other
                            // type makes this cast throw inside the handler.
                            KKEyesOptions received = (KKEyesOptions)message;
                            // A start-value message restarts probing with all of its settings,
                            // while any other message only changes how often rounds run.
                            if (received.optionStatus == OptionStatus.StartValue)
                            {
                                LogHepler.SetLogLevel((LogLevel)received.log_mode);
                                LogHepler.WriteLog(string.Format("get start values s: {0} p:{1} t:{2} n:{3} dg:{4} gn:{5} gp:{6}"
                                    , received.server,
                                    received.server_port,
                                    received.time_space,
                                    received.kk_count,
                                    received.defaultgateway
                                    , received.game_node
                                    , received.game_detection_port
                                    )
                                    , @"log\kk_eyes.log");
                                PutData(received);
                            }
                            else
                            {
                                if (pingTimer.Interval != received.time_space)
                                {
                                    // The running handler keeps the options from the last start
                                    // message, so this changes only the spacing, not the target or
                                    // the packet count.
                                    pingTimer.Interval = received.time_space;
                                    LogHepler.WriteLog(string.Format("time_space changed :{0}", received.time_space), @"log\kk_eyes.log");
                                }
                            }
                        };
                        pipeClient.Start(new TimeSpan(0, 1, 0));
                        LogHepler.WriteLog("kkeyes pip start name is" + x.pipname, @"log\kk_eyes.log");
                    }
                    else
                    {
                        // In debug mode the settings come from the command-line flags, and results
                        // go to the console because pipeClient stays null.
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
                    // Blocks on console input so the process stays alive while the timer raises
                    // rounds on thread-pool threads.
                    Console.Read();
                });
        }

        private static void PipeClient_Error(Exception exception)
        {
            // The error is written only when the configured output level equals ERROR; at any
            // other level it is dropped.
            if (LogHepler.OutLogLevel == LogLevel.ERROR)
            {
                LogHepler.WriteLog("error:" + exception.Message, @"log\kk_eyes.log", LogLevel.ERROR);
            }
        }

        /// <summary>
        /// 核心处理
        /// </summary>
        /// <param name="x"></param>
        public static void PutData(KKEyesOptions options)
        {
            LogHepler.WriteLog("kkeyes putdata start", @"log\kk_eyes.log");
            try
            {
                pingTimer.Enabled = true;
                // With AutoReset false each start fires one tick, and the handler's finally
                // re-arms the timer, so the next round begins one interval after the previous
                // round ends.
                pingTimer.AutoReset = false;

                // A 32-byte payload with every byte set to 1, sent by the UDP probe each round.
                byte[] testData = new byte[32];
                for (int i = 0; i < testData.Length; ++i)
                {
                    testData[i] = 1;
                }

                bool localudpbind = !string.IsNullOrWhiteSpace(options.localudp);
                if (localudpbind)
                {
                    Console.WriteLine("bind udp ip:" + options.localudp.Split(':')[0] + " port:" + options.localudp.Split(':')[1]);
                }

                // Without this removal, each start message would add another handler, and every
                // tick would run extra rounds against older options.
                pingTimer.Elapsed -= pingHandler;
                pingTimer.Elapsed += pingHandler = (object o, ElapsedEventArgs s) =>
                {
                    if (System.Threading.Interlocked.Exchange(ref probing, 1) == 1)
                    {
                        return;
                    }
                    try
                    {
                        // Only the first tick, or an interval set at or below 500 ms, is replaced
                        // by options.time_space. For example, with time_space 3000 the first round
                        // runs after 500 ms and later rounds every 3000 ms.
                        if (pingTimer.Interval <= 500)
                        {
                            pingTimer.Interval = options.time_space;
                        }
                        List<Task> tasks = new List<Task>();
                        // A new probe object is built each round, bound to the local ip:port when
                        // localudp is set.
                        UdpNetworkSpeed udpspeed = localudpbind ? new UdpNetworkSpeed(options.server, options.server_port, options.timeout, options.localudp.Split(':')[0], int.Parse(options.localudp.Split(':')[1])) : new UdpNetworkSpeed(options.server, options.server_port, options.timeout);
                        tasks.Add(Task.Factory.StartNew(() =>
                        {
                            udpspeed.PostData(testData, options.kk_count);
                        }));
                        // These start at 999 and are overwritten by the gateway task before
                        // WaitAll returns.
                        long d_gateway_loss = 999;
                        long d_gateway_avg_delay = 999;

                        var gw = options.defaultgateway;
                        // With no configured gateway, the server is resolved (taking the first DNS
                        // address when it is not an IP literal) and the gateway toward it is
                        // looked up. A name with no addresses ends the round early, and finally
                        // still re-arms the timer.
                        if (string.IsNullOrWhiteSpace(gw))
                        {
                            IPAddress destination;
                            if (!IPAddress.TryParse(options.server, out destination))
                            {
                                var hostEntry = Dns.GetHostEntry(options.server);
                                if (!hostEntry.AddressList.Any())
                                {
                                    return;
                                }
                                destination = hostEntry.AddressList[0];
                            }
                            gw = Snippets.GetGatewayForDestination(destination)?.ToString();
                        }
                        PingHelper gatewayPing = new PingHelper(gw, 2, 4);
                        tasks.Add(Task.Factory.StartNew(() =>
                        {
                            gatewayPing.Fire();
                            d_gateway_loss = gatewayPing.GetLoss();
                            d_gateway_avg_delay = gatewayPing.GetAveragePing();
                            // A zero average delay is reported as 1.
                            d_gateway_avg_delay = d_gateway_avg_delay == 0 ? 1 : d_gateway_avg_delay;
                        }));
                        PingHelper ingressPing = new PingHelper(options.game_node, 2, 4);
                        tasks.Add(Task.Factory.StartNew(() =>
                        {
                            ingressPing.Fire();
                        }));

                        // Joins the three probes; a fault in any of them surfaces as an
                        // AggregateException, which the catch below handles.
                        Task.WaitAll(tasks.ToArray());

                        var data = new
                        {
                            loss = udpspeed.GetLoss(),
                            avg_delay = udpspeed.GetAverageValidPing(),
                            gateway_loss = d_gateway_loss,
                            gateway_avg_delay = d_gateway_avg_delay,
                            sendsockstatus = udpspeed.GetSendSockStatus(),
                            resockstatus = udpspeed.GetRecSockStatus(),
                            in_loss = (int)ingressPing.GetLoss(),
                            in_avg_delay = (int)ingressPing.GetAverageValidPing(),
                            dns_state = udpspeed.DnsState
                        };
                        string json = JsonConvert.SerializeObject(data);
                        LogHepler.WriteLog(json, @"log\kk_eyes.log");
                        if (pipeClient != null)
                        {
                            // The gateway values are narrowed from long to int for the pipe
                            // message.
                            pipeClient.PushMessage(new KKeyesData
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
                            Console.WriteLine(json);
                        }
                    }
                    catch (Exception exs)
                    {
                        // For faults rethrown by WaitAll, the inner exception carries the failing
                        // task's error.
                        LogHepler.WriteLog(string.Format("error:{0}", exs.InnerException), @"log\kk_eyes.log", LogLevel.ERROR);
                    }
                    finally
                    {
                        // Clears the flag before re-arming so that the next tick is not skipped.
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

        private static void PipeClient_Disconnected(NamedPipeConnection<object, object> connection)
        {
            // The process exits with code 0 once the pipe server disconnects, which ends probing.
            Environment.Exit(0);
        }
    }
}
