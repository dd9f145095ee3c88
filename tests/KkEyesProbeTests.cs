using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using briredor.Log;
using briredor.Model;
using briredor.Tools;
using Newtonsoft.Json.Linq;
using Xunit;

namespace tests
{
    /// <summary>
    /// A UDP echo on 127.0.0.1: it sends back each packet whose number (from 1) answer allows,
    /// after delay ms.
    /// </summary>
    public class UdpEcho : IDisposable
    {
        private readonly UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        public int Port => ((IPEndPoint)udp.Client.LocalEndPoint).Port;

        public UdpEcho(int delay, Func<int, bool> answer = null)
        {
            new Thread(() =>
            {
                try
                {
                    for (int n = 1; ; n++)
                    {
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        var data = udp.Receive(ref from);
                        if (answer == null || answer(n))
                        {
                            Thread.Sleep(delay);
                            udp.Send(data, data.Length, from);
                        }
                    }
                }
                catch (ObjectDisposedException) { }
                catch (SocketException) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// A loopback UDP port that nothing listens on.
        /// </summary>
        public static int DeadPort()
        {
            using (var u = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                return ((IPEndPoint)u.Client.LocalEndPoint).Port;
            }
        }

        public void Dispose()
        {
            udp.Close();
        }
    }

    /// <summary>
    /// Stands for Console.Out and hands over every line written to it.
    /// </summary>
    public class LineWriter : TextWriter
    {
        private readonly StringBuilder line = new StringBuilder();
        private readonly BlockingCollection<Tuple<DateTime, string>> lines = new BlockingCollection<Tuple<DateTime, string>>();
        public override Encoding Encoding => Encoding.UTF8;

        /// <summary>
        /// When the line that NextJson last gave was written.
        /// </summary>
        public DateTime Written { get; private set; }

        public override void Write(char value)
        {
            if (value == '\n')
            {
                lines.Add(Tuple.Create(DateTime.UtcNow, line.ToString().TrimEnd('\r')));
                line.Clear();
            }
            else
            {
                line.Append(value);
            }
        }

        /// <summary>
        /// The next line that is a JSON object.
        /// </summary>
        public JObject NextJson()
        {
            while (lines.TryTake(out var next, 30000))
            {
                if (next.Item2.StartsWith("{"))
                {
                    Written = next.Item1;
                    return JObject.Parse(next.Item2);
                }
            }
            throw new TimeoutException("no JSON line printed");
        }
    }

    public class KkEyesProbeTests
    {
        /// <summary>
        /// Start values for a probe of the UDP echo on port, with the gateway and node on this
        /// machine.
        /// </summary>
        private static KKEyesOptions Options(int port)
        {
            return new KKEyesOptions
            {
                server = "127.0.0.1",
                server_port = port,
                timeout = 500,
                kk_count = 4,
                time_space = 200,
                defaultgateway = "127.0.0.1",
                game_node = "127.0.0.1"
            };
        }

        [Fact]
        public void Probe_prints_the_udp_echo_results_and_counts_a_dead_port_as_lost()
        {
            var output = new LineWriter();
            var console = Console.Out;
            var timer = (System.Timers.Timer)typeof(kk_eyes.Program).GetField("pingTimer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            using (var echo = new UdpEcho(20))
            {
                var options = Options(echo.Port);
                Console.SetOut(output);
                try
                {
                    kk_eyes.Program.PutData(options);
                    var line = output.NextJson();
                    Assert.Equal(0, (int)line["loss"]);
                    Assert.InRange((int)line["avg_delay"], 15, 499);

                    // Each round reads the options again; the round after the next one is sure to
                    // see the new port.
                    options.server_port = UdpEcho.DeadPort();
                    output.NextJson();
                    line = output.NextJson();
                    Assert.Equal(100, (int)line["loss"]);
                    Assert.Equal(-1, (int)line["avg_delay"]);

                    // A second start-value message replaces the probe: after the round that may
                    // still run, each line is of the new options alone. Its echo answers after
                    // 150 ms, so a round lasts over 600 ms, and rounds do not overlap.
                    using (var slow = new UdpEcho(150))
                    {
                        options = Options(slow.Port);
                        kk_eyes.Program.PutData(options);
                        output.NextJson();
                        DateTime last = output.Written;
                        for (int i = 0; i < 3; i++)
                        {
                            line = output.NextJson();
                            Assert.Equal(0, (int)line["loss"]);
                            Assert.InRange((output.Written - last).TotalMilliseconds, 550, 30000);
                            last = output.Written;
                        }
                    }
                }
                finally
                {
                    // The probe runs until its process ends; here its timer is parked instead.
                    timer.Interval = int.MaxValue;
                    Console.SetOut(console);
                }
            }
        }

        [Fact]
        public void Udp_speed_counts_timeouts_as_loss_and_averages_only_the_replies()
        {
            // Packets 1 and 3 come back after 30 ms; 2 and 4 get no reply within the timeout.
            using (var echo = new UdpEcho(30, n => n % 2 == 1))
            {
                var speed = new UdpNetworkSpeed("127.0.0.1", echo.Port, 400);
                speed.PostData(new byte[32], 4);

                Assert.Equal(50, speed.GetLoss());
                Assert.InRange(speed.GetAverageValidPing(), 25, 150);
                var received = speed.GetRecSockStatus();
                Assert.Equal(SocketError.Success, received[0]);
                Assert.NotEqual(SocketError.Success, received[1]);
                Assert.Equal(SocketError.Success, received[2]);
                Assert.NotEqual(SocketError.Success, received[3]);
                Assert.Equal(new[] { SocketError.Success, SocketError.Success, SocketError.Success, SocketError.Success }, speed.GetSendSockStatus());
            }
        }
    }
}
