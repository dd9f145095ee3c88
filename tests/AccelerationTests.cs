using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using briredor.BLL.Mode;
using briredor.BLL.Model;
using briredor.BLL.NetService;
using briredor.Log;
using briredor.Model;
using GalaSoft.MvvmLight.Messaging;
using NamedPipeWrapper;
using norlelio.BLL.AcceleService;
using norlelio.BLL.Model;
using norlelio.ViewModel;
using Xunit;

namespace tests
{
    /// <summary>
    /// Acceleration start and stop and the network monitor, through the rules, the engine and the
    /// controller the acceleration page and its view models call.
    /// </summary>
    public class AccelerationTests
    {
        private static List<AccelerateEventArgs> Listen(GameInfo card, object recipient)
        {
            List<AccelerateEventArgs> seen = new List<AccelerateEventArgs>();
            // Kept alive: the Messenger holds a lambda's target only weakly.
            Messenger.Default.Register<AccelerateEventArgs>(recipient, AccelerateServer.CardToken(card), e =>
            {
                lock (seen)
                    seen.Add(e);
            }, true);
            return seen;
        }

        [Fact]
        public void NotSignedInSendsStopToTheCard()
        {
            GameInfo card = new GameInfo { ID = "1", Name = "Legends", Area = NetworkArea.Inland };
            object recipient = new object();
            List<AccelerateEventArgs> seen = Listen(card, recipient);
            try
            {
                // AccelerateStart's check and CheckErrorStop's send; AccelerateStart itself opens the
                // log-in window and reads LocalNodeViewModel, which Mono can't load.
                UserLoginInfoViewModel user = new UserLoginInfoViewModel();
                Assert.False(user.CheckUserInfo(false));
                AccelerateHeleper.SendStop(card, card);

                AccelerateEventArgs stop = Assert.Single(seen);
                Assert.Equal(AccelerateEvent.Stop, stop.Event);
                Assert.Equal("1", stop.GameInfo.ID);
            }
            finally
            {
                Messenger.Default.Unregister<AccelerateEventArgs>(recipient);
            }
        }

        [Fact]
        public void EachModeStartsItsControllersAndAFailureIsReportedLeavingTheStatusStopped()
        {
            GameInfo card = new GameInfo { ID = "9", Name = "Dungeon", Area = NetworkArea.Inland };
            object recipient = new object();
            List<AccelerateEventArgs> seen = Listen(card, recipient);
            try
            {
                // The redirector, shadowsocks and the WFP helper are not here, so no mode starts.
                AccelerateServer server = new AccelerateServer();
                NetGameDetail detail = new NetGameDetail(null, "9", "0", "0", NetModeType.Auto);
                detail.GameNodeList = new GameNodeList { List = { new GameNodeInfo { Name = "A", IP = "127.0.0.2", Udp_Port = "7000", Tcp_Port = "7001" } } };
                var modes = new[]
                {
                    (NetModeType.KKWFP, AccelerateEvent.AccelerateTryFailed, "SSController"),
                    (NetModeType.WFPNoLocal, AccelerateEvent.AccelerateTryFailed, "NFController"),
                    (NetModeType.WFP, AccelerateEvent.WPFAddCallOutsFailed, "WFPServer"),
                    (NetModeType.TAP, AccelerateEvent.AccelerateNetCardError, "模式三"),
                };
                foreach (var (mode, failure, controller) in modes)
                {
                    seen.Clear();
                    LocalGameInfo game = new LocalGameInfo { ID = "9", Name = "Dungeon", Area = NetworkArea.Inland, IP = "127.0.0.2", NodeName = "A", ModeType = mode };
                    server.Accelerate(null, null, game, card, detail, false);

                    AccelerateEvent[] events = seen.Select(x => x.Event).ToArray();
                    Assert.Equal(AccelerateEvent.Checking, events.First());
                    Assert.Contains(AccelerateEvent.Starting, events);
                    Assert.DoesNotContain(AccelerateEvent.Running, events);
                    Assert.Equal(failure, events.Last());
                    Assert.Equal(controller, seen.Last().Message);
                    Assert.Equal(AccelerateStatus.NORMAL, server.Status);
                }

                seen.Clear();
                server.Accelerate(null, null, new LocalGameInfo { ID = "9", Name = "Dungeon", Area = NetworkArea.Inland }, card, null, false);
                Assert.Equal(AccelerateEvent.GameDetailNoneError, seen.Last().Event);
                Assert.Equal(AccelerateStatus.NORMAL, server.Status);

                // Stopping what never ran reports nothing.
                seen.Clear();
                server.Stop();
                Assert.Empty(seen);
            }
            finally
            {
                Messenger.Default.Unregister<AccelerateEventArgs>(recipient);
            }
        }

        [Fact]
        public void TheMonitorTurnsEachProbeResultIntoAnEvent()
        {
            string dir = Path.Combine(Path.GetTempPath(), "accel_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string cwd = Environment.CurrentDirectory;
            ConcurrentQueue<KKeyesData> events = new ConcurrentQueue<KKeyesData>();
            ConcurrentQueue<KKEyesOptions> options = new ConcurrentQueue<KKEyesOptions>();
            EventHandler<KKEventArs> handler = (s, e) => events.Enqueue(e.Data);
            KKEyeController.KKEyesDataChanged += handler;
            TestServer logs = new TestServer(r => TestServer.Answer(200, "ok", null));
            try
            {
                // No kk_eyes program in this folder: the test stands for it on the pipe.
                Environment.CurrentDirectory = dir;
                LocalGameInfo game = new LocalGameInfo { ID = "3", Name = "Dungeon", IP = "127.0.0.2" };
                KKEyeController.StartKKEyes(game, "127.0.0.1", "7000", 60000);
                Process started = (Process)typeof(KKEyeController).GetField("Instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                string pipe = Regex.Match(started.StartInfo.Arguments, "-e \"([^\"]+)\"").Groups[1].Value;

                NamedPipeClient<object> probe = new NamedPipeClient<object>(pipe);
                probe.ServerMessage += (c, m) => options.Enqueue((KKEyesOptions)m);
                probe.Start(TimeSpan.FromSeconds(5));
                Assert.True(SpinWait.SpinUntil(() => options.Count > 0, 10000));
                Assert.True(options.TryDequeue(out KKEyesOptions first));
                Assert.Equal("3", first.gameid);
                Assert.Equal("127.0.0.2", first.game_node);
                Assert.Equal("127.0.0.1", first.server);
                Assert.Equal(7000, first.server_port);
                Assert.Equal(60000, first.time_space);

                foreach (int delay in new[] { 40, 60, -1 })
                    probe.PushMessage(new KKeyesData { avg_delay = delay, loss = delay < 0 ? 100 : 0 });
                Assert.True(SpinWait.SpinUntil(() => events.Count == 3, 10000));
                Assert.Equal(new[] { 40, 60, -1 }, events.Select(x => x.avg_delay).ToArray());
                Assert.Equal(new[] { 0, 0, 100 }, events.Select(x => x.loss).ToArray());

                // The monitor window asks for a round every second.
                KKEyeController.SetKKeyesTimes(1000);
                Assert.True(SpinWait.SpinUntil(() => options.Count > 0, 10000));
                Assert.True(options.TryDequeue(out KKEyesOptions changed));
                Assert.Equal(OptionStatus.TimeChanged, changed.optionStatus);
                Assert.Equal(1000, changed.time_space);
            }
            finally
            {
                KKEyeController.KKEyesDataChanged -= handler;
                KKEyeController.Stop();
                Environment.CurrentDirectory = cwd;
                logs.Dispose();
                Directory.Delete(dir, true);
            }
        }
    }
}
