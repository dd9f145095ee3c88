/*
 * Drives the acceleration engine and its helpers directly and checks what they report. Most tests
 * follow one flow: collect the AccelerateEventArgs sent through the MVVM Light Messenger under the
 * game card's token, run one operation, then assert on the event sequence, the server's status or
 * what a started process recorded. Where the code under test launches an executable, the test
 * first writes a shell script under that executable's name and makes it runnable with chmod.
 * Messenger registrations, the user info, the working directory and the written files are put back
 * or deleted in finally blocks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using briredor.BLL.Mode;
using briredor.BLL.Model;
using briredor.BLL.NetService;
using briredor.Log;
using briredor.Model;
using briredor.Tools;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using NamedPipeWrapper;
using norlelio.BLL.AcceleService;
using norlelio.LocalModel;
using norlelio.BLL.Model;
using norlelio.ViewModel;
using Xunit;

namespace tests
{
    /// <summary>
    /// Acceleration start and stop, the site proxy and the network monitor, through the engine and
    /// the controllers the acceleration page and its view models call.
    /// </summary>
    public class AccelerationTests
    {
        /// <summary>
        /// Returns a list that fills with every AccelerateEventArgs sent under this card's token.
        /// Additions are locked so that messages sent from other threads do not corrupt it. The
        /// caller must unregister the same recipient afterwards, or later sends keep filling the
        /// list.
        /// </summary>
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

        /// <summary>
        /// AccelerateHeleper.AccelerateStart stops at once when its log-in check fails. AccelerateStart
        /// and the Stop it then sends (CheckErrorStop) read LocalNodeViewModel, which Mono can't load,
        /// so this goes one level down, to that check (without its log-in window, a WPF type).
        /// </summary>
        [Fact]
        public void NotSignedInTheStartIsRefused()
        {
            UserLoginInfoViewModel user = new UserLoginInfoViewModel();
            // A fresh view model is not logged in, so the check fails.
            Assert.False(user.CheckUserInfo(false));
            // Setting only LoginState makes the check pass; no UserInfo is needed for it.
            user.LoginState = LoginStatus.Login;
            Assert.True(user.CheckUserInfo(false));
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
                // The single node has the same name and IP as each LocalGameInfo below. The test
                // expects every mode to reach Starting with it, so the failure then comes from the
                // mode's controller.
                detail.GameNodeList = new GameNodeList { List = { new GameNodeInfo { Name = "A", IP = "127.0.0.2", Udp_Port = "7000", Tcp_Port = "7001" } } };
                // Each entry gives a mode, the event it must end on and the Message naming the
                // part that failed; for TAP that message is the mode's own label.
                var modes = new[]
                {
                    (NetModeType.KKWFP, AccelerateEvent.AccelerateTryFailed, "SSController"),
                    (NetModeType.WFPNoLocal, AccelerateEvent.AccelerateTryFailed, "NFController"),
                    (NetModeType.WFP, AccelerateEvent.WPFAddCallOutsFailed, "WFPServer"),
                    (NetModeType.TAP, AccelerateEvent.AccelerateNetCardError, "模式三"),
                };
                foreach (var (mode, failure, controller) in modes)
                {
                    // The same server is reused across modes, so each mode's events are checked
                    // alone, and each run must leave the status at NORMAL for the next one.
                    seen.Clear();
                    LocalGameInfo game = new LocalGameInfo { ID = "9", Name = "Dungeon", Area = NetworkArea.Inland, IP = "127.0.0.2", NodeName = "A", ModeType = mode };
                    server.Accelerate(null, null, game, card, detail, false);

                    AccelerateEvent[] events = seen.Select(x => x.Event).ToArray();
                    // The expected sequence is Checking first, Starting somewhere after it, never
                    // Running, and the mode's failure event last.
                    Assert.Equal(AccelerateEvent.Checking, events.First());
                    Assert.Contains(AccelerateEvent.Starting, events);
                    Assert.DoesNotContain(AccelerateEvent.Running, events);
                    Assert.Equal(failure, events.Last());
                    Assert.Equal(controller, seen.Last().Message);
                    Assert.Equal(AccelerateStatus.NORMAL, server.Status);
                }

                seen.Clear();
                // Without a NetGameDetail the start fails with GameDetailNoneError and the status
                // stays NORMAL.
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
        public void AGoBackNodeOfAnSvipUserTakesItsPortsFromTheGoBackList()
        {
            GameInfo card = new GameInfo { ID = "5", Name = "Racer", Area = NetworkArea.Foreign };
            object recipient = new object();
            List<AccelerateEventArgs> seen = Listen(card, recipient);
            // The WFP helper is not here: a script beside the client stands for it and keeps what
            // it is started with.
            string helper = Path.Combine(Path.GetDirectoryName(new Uri(typeof(AccelerateServer).Assembly.CodeBase).LocalPath), "kkwfphelper.exe");
            string started = Path.GetTempFileName();
            // The script appends its first argument to the temp file, prints Started and stays
            // alive for two seconds.
            File.WriteAllText(helper, $"#!/bin/sh\necho \"$1\" >> '{started}'\necho Started\nsleep 2\n");
            // Under Mono a file written this way cannot be started until it has the execute bit.
            Process.Start("chmod", $"+x \"{helper}\"").WaitForExit();
            // ViewModelLocator.UserLogInfo resolves through ServiceLocator. The container is
            // shared by the whole process, so the view model is registered only if no earlier test
            // did so.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            if (!SimpleIoc.Default.IsRegistered<UserLoginInfoViewModel>()) SimpleIoc.Default.Register<UserLoginInfoViewModel>();
            ViewModelLocator.UserLogInfo.UserInfo = new UserInfo { Is_Svip = true };
            try
            {
                NetGameDetail detail = new NetGameDetail(null, "5", "0", "0", NetModeType.Auto);
                detail.GameNodeList = new GameNodeList { List = { new GameNodeInfo { Name = "A", IP = "127.0.0.2", Udp_Port = "7000", Tcp_Port = "7001" } } };
                // The go-back node's ports (8000 and 8001) differ from node A's (7000 and 7001),
                // so the assertion below shows which list supplied them.
                detail.GoBackNodeList = new GameNodeList { List = { new GameNodeInfo { Name = "B", IP = "127.0.0.3", Udp_Port = "8000", Tcp_Port = "8001" } } };
                LocalGameInfo game = new LocalGameInfo { ID = "5", Name = "Racer", Area = NetworkArea.Foreign, IP = "127.0.0.3", NodeName = "B", ModeType = NetModeType.WFP, IsGoBack = true };
                AccelerateServer server = new AccelerateServer();
                server.Accelerate(null, null, game, card, detail, false);

                Assert.Equal(AccelerateEvent.Running, seen.Last().Event);
                Assert.Contains("\"proxyhost\":\"127.0.0.3\",\"tcpport\":8001,\"udpport\":8000", File.ReadAllText(started));
                server.Stop();
            }
            finally
            {
                ViewModelLocator.UserLogInfo.UserInfo = null;
                Messenger.Default.Unregister<AccelerateEventArgs>(recipient);
                File.Delete(helper);
                File.Delete(started);
            }
        }

        [Fact]
        public void AGatewayThatCannotStartIsReportedAsFailed()
        {
            // gwhost.exe is there but is no program, so the gateway can't start.
            string gateway = Path.Combine(Environment.CurrentDirectory, "gwhost.exe");
            // An empty file under the gateway's name exists, but it cannot be run.
            File.WriteAllText(gateway, "");
            NFSController controller = new NFSController();
            try
            {
                Assert.False(controller.PipStart("127.0.0.2", "7000", "127.0.0.3"));
            }
            finally
            {
                // Stop is called even after the failed start, before the file is deleted.
                controller.Stop();
                File.Delete(gateway);
            }
        }

        [Fact]
        public void ASendWithNoPipeServerCompletesAsFailed()
        {
            PipeServer pipe = new PipeServer();
            // The message goes to the server's own id with no pipe server listening. The send must
            // complete within five seconds and report IsSuccess false instead of hanging.
            System.Threading.Tasks.Task<TaskResult> sent = pipe.SendMessage(pipe.ServerId, "{}");
            Assert.True(sent.Wait(5000));
            Assert.False(sent.Result.IsSuccess);
        }

        [Fact]
        public void TheDriverSetupSucceedsOnlyOnItsSuccessCode()
        {
            // The driver setup is not here: a script beside the client stands for it and prints
            // its result code.
            string setup = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gwds.exe");
            try
            {
                // Any printed code other than 0, such as 1060 here, makes InstallDirver return
                // false.
                File.WriteAllText(setup, "#!/bin/sh\necho 1060\n");
                Process.Start("chmod", $"+x \"{setup}\"").WaitForExit();
                Assert.False(NFSrFilter.InstallDirver());
                File.WriteAllText(setup, "#!/bin/sh\necho 0\n");
                Assert.True(NFSrFilter.InstallDirver());
            }
            finally
            {
                File.Delete(setup);
            }
        }

        [Fact]
        public void TheSiteProxyServesItsPacOverHttpUntilStopped()
        {
            // As ShadowsockServiceHelper drives it; Start, which runs the proxy program and sets
            // the system proxy through wininet, can't run here.
            SocksConfig socks = new SocksConfig
            {
                config = new SSConfiguration { configs = new List<Server> { new Server { server = "127.0.0.2", server_port = 8388, method = "m", password = "p" } }, localPort = 29727 },
                pacbuilder = new Pacbuilder(new[] { "@@a.example" }, new[] { "@@a.example", "b.example" }),
            };
            SocksRuntimeDeploy deploy = new SocksRuntimeDeploy();
            deploy.Initialize(socks);
            deploy.TcpRelayChangedRegister();
            // The PAC URL is read only after Initialize and TcpRelayChangedRegister have run. It
            // is kept here because the check after Stop needs it.
            string url = socks.config.pacUrl;
            try
            {
                Assert.StartsWith("http://127.0.0.1:", url);
                string pac = new WebClient().DownloadString(url);
                // The PAC's rules array comes from Pacbuilder's second list:
                // "@@a.example","b.example".
                Assert.Contains("var rules = [\"@@a.example\",\"b.example\"];", pac);
                Assert.Contains("function FindProxyForURL(url, host)", pac);
            }
            finally
            {
                deploy.Stop();
            }
            // After Stop the same URL no longer answers, so the download throws.
            Assert.Throws<WebException>(() => new WebClient().DownloadString(url));
        }

        [Fact]
        public void TheMonitorGivesKkEyesItsOptionsAndItsInterval()
        {
            // A fresh, uniquely named folder that holds no kk_eyes program becomes the working
            // directory below.
            string dir = Path.Combine(Path.GetTempPath(), "accel_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string cwd = Environment.CurrentDirectory;
            ConcurrentQueue<KKEyesOptions> options = new ConcurrentQueue<KKEyesOptions>();
            try
            {
                // No kk_eyes program in this folder: the test stands for it on the pipe. Its results
                // are not followed here: their handler reads LocalNodeViewModel for the server log,
                // which Mono can't load.
                Environment.CurrentDirectory = dir;
                LocalGameInfo game = new LocalGameInfo { ID = "3", Name = "Dungeon", IP = "127.0.0.2" };
                KKEyeController.StartKKEyes(game, "127.0.0.1", "7000", 60000);
                // The started process is held in a private static field, read here by reflection
                // to check its file name and arguments.
                Process started = (Process)typeof(KKEyeController).GetField("Instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                Assert.Equal("kk_eyes.exe", started.StartInfo.FileName);
                // The pipe name is the quoted value that follows -e in the arguments.
                string pipe = Regex.Match(started.StartInfo.Arguments, "-e \"([^\"]+)\"").Groups[1].Value;

                NamedPipeClient<object> probe = new NamedPipeClient<object>(pipe);
                probe.ServerMessage += (c, m) => options.Enqueue((KKEyesOptions)m);
                probe.Start(TimeSpan.FromSeconds(5));
                Assert.True(SpinWait.SpinUntil(() => options.Count > 0, 10000));
                Assert.True(options.TryDequeue(out KKEyesOptions first));
                // The first message carries the start options: the game's ID and IP, the server
                // and its port parsed from "7000" to 7000, and the interval of 60000.
                Assert.Equal("3", first.gameid);
                Assert.Equal("127.0.0.2", first.game_node);
                Assert.Equal("127.0.0.1", first.server);
                Assert.Equal(7000, first.server_port);
                Assert.Equal(60000, first.time_space);

                // The monitor window asks for a round every second.
                KKEyeController.SetKKeyesTimes(1000);
                // Changing the interval sends a second message, marked TimeChanged, with
                // time_space 1000.
                Assert.True(SpinWait.SpinUntil(() => options.Count > 0, 10000));
                Assert.True(options.TryDequeue(out KKEyesOptions changed));
                Assert.Equal(OptionStatus.TimeChanged, changed.optionStatus);
                Assert.Equal(1000, changed.time_space);
            }
            finally
            {
                // The monitor is stopped before the working directory is restored and the folder
                // is deleted.
                KKEyeController.Stop();
                Environment.CurrentDirectory = cwd;
                Directory.Delete(dir, true);
            }
        }
    }
}
