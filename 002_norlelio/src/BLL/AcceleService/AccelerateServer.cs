using System;
using System.Linq;
using System.Net;
using GalaSoft.MvvmLight.Messaging;
using briredor.BLL.Mode;
using briredor.BLL.Model;
using briredor.BLL.Model.NetworkOperators;
using briredor.BLL.NetService;
using briredor.Tools;
using Newtonsoft.Json;
using norlelio.BLL.Model;
using norlelio.ViewModel;

namespace norlelio.BLL.AcceleService
{
    /// <summary>
    /// The acceleration engine: for the game's mode it starts the controllers (the local relay
    /// proxy, the redirector, the WFP helper or, for a console, the gateway filter), then the site
    /// proxy and the network monitor. Every step and the result go to the game's card through the
    /// Messenger (token ID+Name+Area of the card). One acceleration runs at a time.
    /// </summary>
    public class AccelerateServer
    {
        private static string acceleratelog = "log\\accelerate.log";

        /// <summary>
        /// The user's network operator (from the settings); games without areas ask for their
        /// nodes with it.
        /// </summary>
        public static NetworkOperatorType OperatorType { get; set; }

        public AccelerateStatus Status { get; private set; } = AccelerateStatus.NORMAL;

        /// <summary>
        /// The game being accelerated, with its node and mode.
        /// </summary>
        private LocalGameInfo GameInfo { get; set; }

        private NetModeType Mode { get; set; }

        /// <summary>
        /// The gateway towards the node, given to the monitor and the console filter.
        /// </summary>
        public IPAddress DefaultGateway { get; private set; }

        /// <summary>
        /// The site proxy configuration of the game's ss_conf; no nodes when it names none.
        /// </summary>
        public SiteConfig SitConfig { get; private set; } = new SiteConfig();

        /// <summary>
        /// The address a console sets as its gateway (console games only).
        /// </summary>
        public string FilterAddress { get; private set; }

        private readonly object sync = new object();
        private string messengerToken;
        private Netfilter netfilter;
        private NFSrFilter nfsrfilter;
        private WFPServer wfpserver;

        /// <summary>
        /// The controllers a mode needs: mode one the local relay proxy and the redirector, mode
        /// two the redirector straight to the node, mode four the WFP helper, a console game the
        /// relay proxy and the gateway filter. Mode three (the network card) has none here.
        /// </summary>
        private static string[] ControllerSet(NetModeType mode, bool console)
        {
            if (console)
                return new[] { nameof(SSController), nameof(NFSController) };
            switch (mode)
            {
                case NetModeType.KKWFP:
                    return new[] { nameof(SSController), nameof(NFController) };
                case NetModeType.WFPNoLocal:
                    return new[] { nameof(NFController) };
                case NetModeType.WFP:
                    return new[] { nameof(WFPServer) };
                default:
                    return new string[0];
            }
        }

        /// <summary>
        /// The Messenger token of a game card.
        /// </summary>
        public static string CardToken(GameInfo card)
        {
            return $"{card.ID}{card.Name}{card.Area}";
        }

        /// <summary>
        /// Accelerates gameinfo through its node. A failure stops what was started, leaves the
        /// status NORMAL and reports the cause.
        /// </summary>
        public void Accelerate(TokenInfo token, string ss_conf, LocalGameInfo gameinfo, GameInfo card, NetGameDetail detail, bool isVip)
        {
            lock (sync)
            {
                if (Status != AccelerateStatus.NORMAL)
                {
                    Messenger.Default.Send(new AccelerateEventArgs(gameinfo, AccelerateEvent.HasOne), CardToken(card));
                    return;
                }
                Status = AccelerateStatus.Checking;
            }
            GameInfo = gameinfo;
            messengerToken = CardToken(card);
            FilterAddress = null;
            try
            {
                Report(AccelerateEvent.Checking);
                if (detail == null)
                {
                    Fail(AccelerateEvent.GameDetailNoneError);
                    return;
                }
                // The node window's list: the go-back nodes for a go-back game of an SVIP user,
                // the game's nodes otherwise.
                GameNodeList nodes = gameinfo.IsGoBack && ViewModelLocator.UserLogInfo.UserInfo.Is_Svip ? detail.GoBackNodeList : detail.GameNodeList;
                if (string.IsNullOrWhiteSpace(gameinfo.IP))
                {
                    // No node chosen: the first node of that list is the advised one.
                    Report(AccelerateEvent.CheckBestNode);
                    GameNodeInfo best = nodes?.List?.FirstOrDefault();
                    if (best == null)
                    {
                        Fail(AccelerateEvent.GameNodeNoneError);
                        return;
                    }
                    gameinfo.IP = best.IP;
                    gameinfo.NodeName = best.Name;
                    gameinfo.Domain = best.Domain;
                }
                GameNodeInfo node = nodes?.List?.FirstOrDefault(x => x.IP == gameinfo.IP);
                string udpport = !string.IsNullOrWhiteSpace(gameinfo.Port) ? gameinfo.Port : node?.Udp_Port;
                string tcpport = node?.Tcp_Port ?? udpport;
                Report(AccelerateEvent.GameNodeInfo, $"{gameinfo.NodeName} {gameinfo.IP}");

                Mode = gameinfo.ModeType != NetModeType.Auto ? gameinfo.ModeType
                    : detail.Mode != NetModeType.Auto ? detail.Mode
                    : gameinfo.GameAccType().FirstOrDefault(x => x != NetModeType.Auto);
                gameinfo.ModeType = Mode;

                SSconfig ss = ParseConf<SSconfig>(ss_conf);
                if (string.IsNullOrWhiteSpace(ss.Proxy))
                {
                    // Without a relay of its own the local proxy connects to the node.
                    ss.Proxy = gameinfo.IP;
                    int.TryParse(tcpport, out int port);
                    ss.Port = port;
                }
                SitConfig = ParseConf<SiteConfig>(ss_conf);
                DefaultGateway = Snippets.GetGatewayForDestination(IPAddress.TryParse(gameinfo.IP, out IPAddress destination) ? destination : IPAddress.Any);

                Status = AccelerateStatus.STARTING;
                Report(AccelerateEvent.Clearing);
                StopControllers();
                Report(AccelerateEvent.AccelerateInit, Mode.GetDescription());
                Report(AccelerateEvent.Starting);
                if (!StartControllers(gameinfo, ss, udpport, tcpport, out AccelerateEvent failure, out string failed))
                {
                    Fail(failure, failed);
                    return;
                }
                if (SitConfig.SiteNodes.Count > 0)
                {
                    ShadowsockServiceHelper.Shadowsocksstart(SitConfig, gameinfo.Name, gameinfo.IsGoBack);
                }
                Status = AccelerateStatus.RUNNING;
                Report(AccelerateEvent.Running, FilterAddress);

                if (gameinfo.KK_Eyes_Open && int.TryParse(udpport, out _))
                {
                    KKEyeController.StartKKEyes(gameinfo, string.IsNullOrWhiteSpace(gameinfo.Domain) ? gameinfo.IP : gameinfo.Domain, udpport);
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, "Accelerate");
                Fail(AccelerateEvent.ExceptionExitError, ex.Message);
            }
        }

        /// <summary>
        /// Stops the monitor, the site proxy and every controller, then reports Stop.
        /// </summary>
        public void Stop()
        {
            lock (sync)
            {
                KKEyeController.Stop();
                if (ShadowsockServiceHelper.IsOpen)
                {
                    ShadowsockServiceHelper.Shadowsocksstop();
                }
                StopControllers();
                bool wasRunning = Status != AccelerateStatus.NORMAL;
                Status = AccelerateStatus.NORMAL;
                if (wasRunning && GameInfo != null)
                {
                    Report(AccelerateEvent.Stop);
                }
            }
        }

        private bool StartControllers(LocalGameInfo gameinfo, SSconfig ss, string udpport, string tcpport, out AccelerateEvent failure, out string failed)
        {
            failure = AccelerateEvent.AccelerateTryFailed;
            failed = null;
            string[] set = ControllerSet(Mode, gameinfo.IsConsoleGame);
            if (set.Length == 0)
            {
                failure = AccelerateEvent.AccelerateNetCardError;
                failed = Mode.GetDescription();
                return false;
            }
            LogHepler.WriteLog($"accelerate {gameinfo.Name} node {gameinfo.IP} mode {Mode} with {string.Join(",", set)}", acceleratelog, LogLevel.Info);
            if (gameinfo.IsConsoleGame)
            {
                if (DefaultGateway == null)
                {
                    failure = AccelerateEvent.DefaultGatewayNoneError;
                    return false;
                }
                nfsrfilter = new NFSrFilter();
                if (!NFSrFilter.Init())
                {
                    failure = AccelerateEvent.DirverStatus;
                    failed = nameof(NFSController);
                    return false;
                }
                bool started = nfsrfilter.Start(out string filteraddress, DefaultGateway.ToString(), true, ss, ss.Strategy?.Limit_Speed ?? 0);
                FilterAddress = filteraddress;
                failed = nfsrfilter.pSSController.State == State.Started ? nameof(NFSController) : nameof(SSController);
                return started;
            }
            switch (Mode)
            {
                case NetModeType.KKWFP:
                    netfilter = new Netfilter();
                        if (ss.Strategy != null ? netfilter.Start(ss, ss.Strategy, true, gameinfo.IP) : netfilter.Start(ss.Processes, ss, true, ingress_address: gameinfo.IP))
                        return true;
                    failed = netfilter.pSSController.State == State.Started ? nameof(NFController) : nameof(SSController);
                    return false;
                case NetModeType.WFPNoLocal:
                    netfilter = new Netfilter();
                        if (netfilter.Start(ss.Processes, gameinfo.IP, tcpport, ss.Strategy?.Limit_Processes, ss.Strategy?.Limit_Speed ?? 0, ss.Strategy?.BypassDns ?? false, ss.Strategy?.DNS_Server ?? "", gameinfo.IP))
                        return true;
                    failed = nameof(NFController);
                    return false;
                default:
                    int.TryParse(udpport, out int udp);
                    int.TryParse(tcpport, out int tcp);
                    wfpserver = new WFPServer("127.0.0.1", Snippets.GetPort(19729), gameinfo.IP, udp, tcp);
                        failed = nameof(WFPServer);
                    if (!wfpserver.Addcallouts())
                    {
                        failure = AccelerateEvent.WPFAddCallOutsFailed;
                        return false;
                    }
                    if (!wfpserver.Monitor(ss.Processes))
                    {
                        failure = AccelerateEvent.WPFMonitorFailed;
                        return false;
                    }
                    return true;
            }
        }

        private void StopControllers()
        {
            nfsrfilter?.Stop();
            nfsrfilter = null;
            netfilter?.Stop();
            netfilter = null;
            if (wfpserver != null)
            {
                if (Status == AccelerateStatus.RUNNING && !wfpserver.Delcallouts())
                {
                    Report(AccelerateEvent.WPFDelCallOutsFailed);
                }
                wfpserver.Dispose();
                wfpserver = null;
            }
        }

        private void Fail(AccelerateEvent failure, string message = null)
        {
            StopControllers();
            Status = AccelerateStatus.NORMAL;
            LogHepler.WriteLog($"accelerate failed {failure} {message}", acceleratelog, LogLevel.Warn);
            Report(failure, message);
        }

        private void Report(AccelerateEvent accelerateEvent, string message = null)
        {
            Messenger.Default.Send(new AccelerateEventArgs(GameInfo, accelerateEvent, message), messengerToken);
        }

        /// <summary>
        /// ss_conf read as T: the relay part (SSconfig) or the site part (SiteConfig, with its
        /// site_nodes, method, password and PAC rules); an empty T when it is empty or not such an
        /// object.
        /// </summary>
        private static T ParseConf<T>(string ss_conf) where T : class, new()
        {
            try
            {
                return (string.IsNullOrWhiteSpace(ss_conf) ? null : JsonConvert.DeserializeObject<T>(ss_conf)) ?? new T();
            }
            catch (JsonException)
            {
                return new T();
            }
        }
    }
}
