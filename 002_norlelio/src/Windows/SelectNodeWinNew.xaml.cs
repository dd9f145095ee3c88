/*
 * Drives a WPF window where the user picks an acceleration node for the current game, exposing the
 * shown page, title, chosen network mode and a busy flag as dependency properties for binding.
 * When the DataContext is set, InitializeSource caches one page per network area, resets the mode
 * to the first entry, loads related games and calls SelectNodes. Mode changes, refresh and the
 * area-page command also lead back to SelectNodes. SelectNodes fetches the node list on a worker
 * task, measures each real node's delay, derives the delays of the others, ranks and flags the
 * nodes, then hands the list to ViewModelLocator.LocalNode on the UI thread. A fetch counter lets
 * only the latest of overlapping fetches publish its result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using norlelio.ViewModel;
using norlelio.WinPage;
using briredor.BLL.Mode;
using briredor.Tools;
using briredor.BLL.Model;
using norlelio.LocalModel;
using briredor.BLL.NetService;
using norlelio.BLL.AcceleService;
using norlelio.UI.Command;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Threading;

namespace norlelio.Windows
{
    /// <summary>
    /// SelectNodeWinNew.xaml 的交互逻辑
    /// </summary>
    public partial class SelectNodeWinNew
    {
        /// <summary>
        /// Page shown in the window: InitializeSource switches it between the cached foreign and
        /// inland pages, and the fetch continuation rebinds its DataContext.
        /// </summary>
        public static readonly DependencyProperty SelectNodeCurrentPageProperty = DependencyProperty.Register("SelectNodeCurrentPage", typeof(Page), typeof(SelectNodeWinNew), new PropertyMetadata());
        /// <summary>
        /// 节点选择界面
        /// </summary>
        public Page SelectNodeCurrentPage
        {
            get { return (Page)GetValue(SelectNodeCurrentPageProperty); }
            set
            {
                SetValue(SelectNodeCurrentPageProperty, value);
            }
        }

        /// <summary>
        /// Defaults to a generic title; InitializeSource sets the same text for either area.
        /// </summary>
        public static readonly DependencyProperty WinTitleProperty = DependencyProperty.Register("WinTitle", typeof(string), typeof(SelectNodeWinNew), new PropertyMetadata("选择节点"));
        /// <summary>
        /// 节点标题
        /// </summary>
        public string WinTitle
        {
            get
            {
                return (string)GetValue(WinTitleProperty);
            }
            set
            {
                SetValue(WinTitleProperty, value);
            }
        }

        public static readonly DependencyProperty AccTypeSelectIndexProperty =
            DependencyProperty.Register("AccTypeSelectIndex", typeof(int), typeof(SelectNodeWinNew), new PropertyMetadata(0));

        /// <summary>
        /// Pages are keyed "Foreign" and "Inland", created on the first InitializeSource and reused
        /// on later DataContext changes, so each keeps one instance per window.
        /// </summary>
        private readonly Dictionary<string, Page> SelectNodePages = new Dictionary<string, Page>();

        /// <summary>
        /// The default is an "自动" entry of type Auto, which SelectNodes turns into the type of the
        /// second mode in LocalAccelerModelSource. As a reference-type default in property
        /// metadata, this one object is shared by every window instance that never sets the
        /// property.
        /// </summary>
        public static readonly DependencyProperty SelectModeTypeProperty = DependencyProperty.Register("SelectModeType", typeof(LocalAccelerModel), typeof(SelectNodeWinNew), new PropertyMetadata(new LocalAccelerModel { ModeName = "自动", ModeType = NetModeType.Auto }));


        /// <summary>
        /// 当前选则的网络类型
        /// </summary>
        public LocalAccelerModel SelectModeType
        {
            get { return (LocalAccelerModel)GetValue(SelectModeTypeProperty); }
            set
            {
                SetValue(SelectModeTypeProperty, value); 
            }

        }
        /// <summary>
        /// Set true when a fetch starts and when a related game is picked, and set back to false
        /// only in the fetch continuation.
        /// </summary>
        public static readonly DependencyProperty NodeSelectRunningProperty = DependencyProperty.Register("NodeSelectRunning", typeof(bool), typeof(SelectNodeWinNew), new PropertyMetadata(false));
        /// <summary>
        /// 获取是否正在获取节点
        /// </summary>
        public bool NodeSelectRunning
        {
            get
            {
                return (bool)GetValue(NodeSelectRunningProperty);
            }
            set
            {
                SetValue(NodeSelectRunningProperty, value);
            }
        }
        /// <summary>
        /// Reset at each fetch start, set by the worker task when every measured node timed out,
        /// and read by the UI continuation to choose the no-node message.
        /// </summary>
        private bool NodeTimeOut { get; set; } = false;

        /// <summary>
        /// Counts the node fetches; only the latest one may set the list and Detail.
        /// </summary>
        private int nodesFetch;

        public RelayCommand<object> RefreshCommand { get; set; }

        public RelayCommand<object> SelectRelevanceGameChangedCommand { get; set; }

        public RelayCommand ModeSelectionChangedCommand { get; set; }

        public RelayCommand GameAccelerStartCommand { get; set; }


        /// <summary>
        /// Commands are assigned before InitializeComponent, so XAML bindings to these plain,
        /// non-notifying properties find them already set.
        /// </summary>
        public SelectNodeWinNew()
        {
            CommandBindings.Add(new CommandBinding(ModeSelectionChangedCommand = new RelayCommand(ModeSelectionChanged)));
            CommandBindings.Add(new CommandBinding(RefreshCommand = new RelayCommand<object>(RefreshNodes)));
            // The shared area-page command is reassigned here, so executing it refetches nodes in
            // this window.
            CommandBindings.Add(new CommandBinding(CustomCommands.AreaPageChangedCommand = new RelayCommand<object>(o => SelectNodes())));
            GameAccelerStartCommand = new RelayCommand(GameAccelerStart);
            SelectRelevanceGameChangedCommand = new RelayCommand<object>(SelectRelevanceGameChanged);
            InitializeComponent();
            // A change of mode fetches the nodes of that mode.
            netType.SelectionChanged += (s, e) => ModeSelectionChangedCommand.Execute(null);
            Closing += new CancelEventHandler(SelectNodeWin_Closing);
            DataContextChanged += SelectNodeWinNew_DataContextChanged;
        }

        /// <summary>
        /// Marks the node choice as changed before running the shared start command on the current
        /// game card.
        /// </summary>
        private void GameAccelerStart()
        {
            ViewModelLocator.LocalNode.SelectNodeChanged = true;
            CustomCommands.GameAccelerStartCommand.Execute(ViewModelLocator.LocalNode.CurrentGameCard);
        }

        /// <summary>
        /// Switching to a related game ignores null, raises the busy flag, replaces GameInfo,
        /// rebuilds the modes for that game and picks the first one. It does not fetch nodes
        /// itself.
        /// </summary>
        private void SelectRelevanceGameChanged(object o)
        {
            if (o == null)
            {
                return;
            }
            NodeSelectRunning = true;
            LocalAggregateGameInfo info = o as LocalAggregateGameInfo;
            ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo = info.GameInfo;
            ViewModelLocator.LocalNode.InitCurrentGameInfoMode();
            SelectModeType = ViewModelLocator.LocalNode.LocalAccelerModelSource.First();
        }
        /// <summary>
        /// Fetches first, then asks LocalNode to refresh for the current mode name. Any exception
        /// from either is swallowed, so one thrown by SelectNodes's synchronous part skips the
        /// refresh.
        /// </summary>
        private void RefreshNodes(object o)
        {
            try
            {
                SelectNodes();
                ViewModelLocator.LocalNode.Refresh(SelectModeType?.ModeName);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// With no modes loaded it does nothing; otherwise the refresh runs before the fetch, the
        /// reverse of RefreshNodes.
        /// </summary>
        private void ModeSelectionChanged()
        {
            if (ViewModelLocator.LocalNode.LocalAccelerModelSource.Count == 0)
            {
                return;
            }
            ViewModelLocator.LocalNode.Refresh(SelectModeType?.ModeName);
            SelectNodes();
        }

        /// <summary>
        /// Every DataContext change reinitializes the pages, the mode and the node list.
        /// </summary>
        private void SelectNodeWinNew_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            InitializeSource();
        }

        /// <summary>
        /// Selects the page and related games by the game's area, then starts a fetch. The pages
        /// are only created if missing.
        /// </summary>
        private void InitializeSource()
        {
            if (!SelectNodePages.ContainsKey("Foreign"))
            {
                SelectNodePages.Add("Foreign", new NodeSelectPage());
            }
            if (!SelectNodePages.ContainsKey("Inland"))
            {
                SelectNodePages.Add("Inland", new InlandNodeSelectPage());
            }
            ViewModelLocator.LocalNode.InitCurrentGameInfoMode();
            SelectModeType = ViewModelLocator.LocalNode.LocalAccelerModelSource.First();

            // The foreign page gets its DataContext later, from the fetch continuation, and the
            // console flag is passed on.
            if (ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo.Area == NetworkArea.Foreign)
            {
                WinTitle = "选择区服节点";
                SelectNodeCurrentPage = SelectNodePages["Foreign"];
                ViewModelLocator.LocalNode.GetRelevanceGames(ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo.ID, NetworkArea.Foreign, ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo.IsConsoleGame);
                SelectNodes();
                return;
            }
            WinTitle = "选择区服节点";
            SelectNodeCurrentPage = SelectNodePages["Inland"];
            // The inland branch always passes false for the console flag and binds the page's
            // DataContext at once.
            ViewModelLocator.LocalNode.GetRelevanceGames(ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo.ID, NetworkArea.Inland, false);
            SelectNodeCurrentPage.DataContext = ViewModelLocator.LocalNode;
            SelectNodes();
        }

        /// <summary>
        /// 获取节点
        /// </summary>
        private void SelectNodes()
        {
            // With no mode chosen, the mode named by the first node of the current list is used.
            // First throws if that list is empty or no mode matches.
            if (SelectModeType == null)
            {
                SelectModeType = ViewModelLocator.LocalNode.LocalAccelerModelSource.First(x => x.ModeName == ViewModelLocator.LocalNode.GamenNodeSource.First().Mode);
            }
            // The type is read back from the source by name, so any mode object with a matching
            // name works; no match throws.
            NetModeType netModeType = ViewModelLocator.LocalNode.LocalAccelerModelSource.First(x => x.ModeName == SelectModeType.ModeName).ModeType;
            if (netModeType == NetModeType.Auto)
            {
                // Auto maps to the mode at index 1, e.g. a source of [自动, X, …] fetches with X's
                // type, so at least two modes are needed.
                netModeType = ViewModelLocator.LocalNode.LocalAccelerModelSource[1].ModeType;
            }
            string serverid = ViewModelLocator.LocalNode.SelectGamenNodeSource?.SelectGameAreaInfo?.ServerID;
            // Inland games need a server id; without one this returns before the list or any flag
            // is touched.
            if (ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo.Area == NetworkArea.Inland && string.IsNullOrWhiteSpace(serverid))
            {
                return;
            }
            // Clears the shown list at once, raises the busy flag, resets the timeout flag and
            // numbers the fetch. If two calls get 3 and 4, only fetch 4 publishes.
            ViewModelLocator.LocalNode.GamenNodeSource = new ObservableCollection<LocalGameNode>();
            NodeSelectRunning = true;
            NodeTimeOut = false;
            int fetch = ++nodesFetch;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // A foreign request sends the token, game ID, mode and operator type as an
                    // int. An inland request sends the server ID and "0" in place of the operator
                    // type.
                    NetGameDetail detail = ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo.Area == NetworkArea.Foreign ? new NetGameDetail(ViewModelLocator.UserLogInfo.UserInfo.Token,
                    ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo.ID, netModeType, (int)AccelerateServer.OperatorType) :
                    new NetGameDetail(ViewModelLocator.UserLogInfo.UserInfo.Token, ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo.ID, serverid, "0", netModeType);
                    detail.Fire();
                    List<LocalGameNode> nodes = new List<LocalGameNode>();
                    // Success needs an Ok code and a non-empty main list, even when go-back nodes
                    // will be used.
                    if (detail.Code.Value == NetCodeValue.Ok && detail.GameNodeList.List.Count() > 0)
                    {
                        // When ICMP is unavailable the setting is switched to TCP ping, which then
                        // holds for this and later fetches.
                        if (!Snippets.IsOpenICMP() && !ViewModelLocator.SettingConfig.SystemConfig.IsTcpPing)
                        {
                            ViewModelLocator.SettingConfig.SystemConfig.IsTcpPing = true;
                        }
                        IEnumerable<GameNodeInfo> gamenodes = null;
                        // Go-back games give SVIP users the go-back list. Other users get no nodes
                        // at relevance index 0 and the main list otherwise. Games without go-back
                        // use the main list.
                        if (ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo.IsGoBack)
                        {
                            if (!ViewModelLocator.UserLogInfo.UserInfo.Is_Svip)
                            {
                                gamenodes = ViewModelLocator.LocalNode.SelectRelevanceIndex == 0 ? new List<GameNodeInfo>() : detail.GameNodeList.List;
                            }
                            else
                            {
                                gamenodes = detail.GoBackNodeList.List;
                            }
                        }
                        else
                        {
                            gamenodes = detail.GameNodeList.List;
                        }
                        // A fetch that a newer one has replaced leaves Detail to it.
                        if (fetch == nodesFetch)
                            ViewModelLocator.LocalNode.Detail = detail;
                        // Only nodes whose Is_Real is exactly "real" are measured; long.MaxValue
                        // is their delay until the ping replaces it.
                        List<briredor.Extension.Tuple<GameNodeInfo, long>> localnodes = new List<briredor.Extension.Tuple<GameNodeInfo, long>>();
                        foreach (var item in gamenodes)
                        {
                            if (item.Is_Real.Equals("real"))
                            {
                                localnodes.Add(new briredor.Extension.Tuple<GameNodeInfo, long>(item, long.MaxValue));
                            }
                        }
                        if (ViewModelLocator.SettingConfig.SystemConfig.IsTcpPing)
                        {
                            // Each parallel iteration writes only its own tuple's Item2. The TCP
                            // average is capped at 50, e.g. 80 gives 50 and 30 stays 30, while a
                            // negative result stays negative and marks a timeout.
                            Parallel.ForEach(localnodes, (x) =>
                            {
                                long avg = Snippets.GetTcpPing(x.Item1.IP, x.Item1.Tcp_Port, 2).Average;
                                x.Item2 = avg > 50 ? 50 : avg;
                                if (x.Item2 < 0)
                                {
                                    LogHepler.WriteLog($"ip:{x.Item1.IP.FormatIP()} name:{x.Item1.Name} node timeout", "log\\linelog.log", LogLevel.Error, 5 * 1024 * 1024, true, "nk");
                                }
                            });
                        }
                        else
                        {
                            // The ICMP branch stores what GetAveragePing returns; a negative value
                            // marks a timeout, as in the TCP branch.
                            Parallel.ForEach(localnodes, (x) =>
                            {
                                PingHelper ping = new PingHelper(x.Item1.IP, 2, 4);
                                ping.Fire();
                                x.Item2 = ping.GetAveragePing(50, false);
                                if (x.Item2 < 0)
                                {
                                    LogHepler.WriteLog($"ip:{x.Item1.IP.FormatIP()} name:{x.Item1.Name} node timeout", "log\\linelog.log", LogLevel.Error, 5 * 1024 * 1024, true, "nk");
                                }
                            });
                        }
                        // Timed-out nodes are dropped. NodeTimeOut is set only when none remain,
                        // e.g. losing 3 of 5 leaves it false.
                        if (localnodes.Any(x => x.Item2 < 0))
                        {
                            int removed = localnodes.RemoveAll(x => x.Item2 < 0);
                            if (localnodes.Count <= 0)
                            {
                                NodeTimeOut = true;
                            }
                            LogHepler.WriteLog($" remove :{removed} timeout nodes", "log\\linelog.log", LogLevel.Error, 5 * 1024 * 1024, true, "nk");
                        }
                        // Each non-real node takes the delay of the real node with the same IP
                        // plus one, e.g. a real node at 30 ms gives 31. A non-real node whose real
                        // node timed out and was removed is dropped with it.
                        List<briredor.Extension.Tuple<GameNodeInfo, long>> remoteNodes = gamenodes.Where(x => !x.Is_Real.Equals("real") && localnodes.Any(rn => rn.Item1.IP == x.IP)).Select(n => new briredor.Extension.Tuple<GameNodeInfo, long>(n, localnodes.First(rn => rn.Item1.IP == n.IP).Item2 + 1)).ToList();
                        // SelectNodeGetWeightedIP yields pairs whose first item is the original
                        // node-and-delay pair and whose second is a long kept as Score. A second
                        // item of long.MaxValue is shown as 100% loss.
                        foreach (var item in localnodes.Union(remoteNodes).ToArray().SelectNodeGetWeightedIP(EntryPoint.IsSuperMode))
                        {
                            // With a non-default site type the name is rewritten with the site's
                            // description and "国际" is appended. Port takes Udp_Port, while TCP
                            // ping used Tcp_Port.
                            nodes.Add(new LocalGameNode
                            {
                                NodeName = (ViewModelLocator.LocalNode.SelectSiteType != null && ViewModelLocator.LocalNode.SelectSiteType.SiteType != SiteType.Default) ? $"{item.Item1.Item1.Name.GetSitName(EnumHelper.GetDescription(ViewModelLocator.LocalNode.SelectSiteType?.SiteType))}国际" : item.Item1.Item1.Name,
                                Mode = EnumHelper.GetDescription(netModeType),
                                IP = item.Item1.Item1.IP,
                                Delay = item.Item1.Item2 == long.MaxValue ? "..." : item.Item1.Item2.ToString(),
                                LossRate = item.Item2 == long.MaxValue ? "100%" : "0%",
                                User_Connected = item.Item1.Item1.User_Connected,
                                Score = item.Item2,
                                Is_Last_Conn = item.Item1.Item1.Is_Last_Conn,
                                Port = item.Item1.Item1.Udp_Port
                            });
                        }
                        // Nodes are sorted by ascending User_Connected, and the first is marked
                        // recommended.
                        nodes = nodes.OrderBy(x => x.User_Connected).ToList();
                        nodes.FirstOrDefault().Recommend = true;
                        // A last-used node found past index 0 moves to second place, e.g. index 4
                        // goes to 1 and nodes 1–3 shift down. At index 0 it stays first and
                        // recommended.
                        int lastUsedIndex = nodes.FindIndex(x => x.Is_Last_Conn);
                        int keptIndex = 0;
                        if (lastUsedIndex > 0)
                        {
                            LocalGameNode last = nodes[lastUsedIndex];
                            nodes.RemoveAt(lastUsedIndex);
                            nodes.Insert(1, last);
                        }
                        // Only the first node flagged as last used keeps the flag. With none
                        // found, keptIndex is -1 and every flag is cleared.
                        keptIndex = nodes.FindIndex(x => x.Is_Last_Conn);
                        for (int i = 0; i < nodes.Count; i++)
                        {
                            if (i != keptIndex)
                            {
                                nodes[i].Is_Last_Conn = false;
                            }
                        }
                    }
                    else
                    {
                        // An InvalidRequest shows the server's message in a MessageWin on the UI
                        // thread. Every failure logs its code and returns the still-empty list.
                        if (detail.Code.Value == NetCodeValue.InvalidRequest)
                        {
                            ViewModelLocator.MessageWin.Message = detail.Message ?? "";
                            DispatcherHelper.CheckBeginInvokeOnUI(() => { WindowManagementHelper.WinShow<MessageWin>(WindowsResources.MessageWin, WindowsResources.AccelerMain, true, ViewModelLocator.MessageWin); });
                        }
                        LogHepler.WriteLog($"getnode failed code:{detail.Code.Value}", "log\\linelog.log", LogLevel.Error, 5 * 1024 * 1024, true, "nk");
                    }
                    return nodes;
                }
                catch (Exception)
                {
                    // Any exception in the worker yields an empty list, so the continuation still
                    // runs and clears the busy flag.
                    return new List<LocalGameNode>();
                }
            }).ContinueWith(task => DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // A newer fetch has started since; its result is the one shown.
                if (fetch != nodesFetch)
                    return;
                // Go-back games change the text only for non-SVIP users left with no nodes;
                // otherwise the previous text stays. Other games always set it, with the TCP-ping
                // hint only when all nodes timed out under ICMP.
                if (ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo.IsGoBack)
                {
                    if (!ViewModelLocator.UserLogInfo.UserInfo.Is_Svip && task.Result.Count <= 0)
                    {
                        ViewModelLocator.LocalNode.NoNodeDescription = "该线路为SVIP专线,请升级为SVIP后重试";
                    }
                }
                else
                {
                    ViewModelLocator.LocalNode.NoNodeDescription = NodeTimeOut && !ViewModelLocator.SettingConfig.SystemConfig.IsTcpPing ? "检测协议可能被屏蔽请到设置中启用增强校园网延迟检测选项" : "未发现任何节点,请检查网络";
                }
                // Clears the busy flag, publishes a new collection and rebinds the page, which is
                // how the foreign page gets its DataContext.
                NodeSelectRunning = false;
                ViewModelLocator.LocalNode.GamenNodeSource = new ObservableCollection<LocalGameNode>(task.Result);
                SelectNodeCurrentPage.DataContext = ViewModelLocator.LocalNode;
            }), TaskScheduler.FromCurrentSynchronizationContext());
        }
        /// <summary>
        /// 窗口关闭时清除命令绑定并移除窗口
        /// </summary>
        private void SelectNodeWin_Closing(object sender, CancelEventArgs e)
        {
            // Drops the command bindings and removes the window from the window manager, so a
            // later open builds a fresh one.
            CommandBindings.Clear();
            WindowManagementHelper.RemoveWin<SelectNodeWinNew>(this);
        }
    }
}
