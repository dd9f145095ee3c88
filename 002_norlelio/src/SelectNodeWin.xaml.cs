/*
 * Drives a WPF window where the user picks a node to accelerate a game through. Setting the
 * DataContext builds the mode list from the selected game's acceleration types, shows the Foreign
 * or Inland page by the game's area and starts a fetch. Mode changes, refreshes and area changes
 * start further fetches through SelectNodes. Each fetch asks the service for the game's node list
 * on a worker thread, pings the real nodes, ranks them and publishes the result to
 * ViewModelLocator.LocalNode.GamenNodeSource on the UI thread. A counter shared by the UI thread
 * and the worker lets only the latest fetch set Detail, the node list and NodeSelectRunning.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using briredor.BLL.Mode;
using briredor.BLL.Model;
using briredor.BLL.NetService;
using briredor.Tools;
using norlelio.BLL.AcceleService;
using norlelio.UI.Command;
using norlelio.ViewModel;
using norlelio.WinPage;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;

namespace norlelio
{
    using briredor.Extension;

    /// <summary>
    /// SelectNodeWin.xaml 的交互逻辑
    /// </summary>
    public partial class SelectNodeWin : UI.Windows.WindowBase
    {
        /// <summary>
        /// The page shown in the window; InitializeSource sets it to one of the two cached pages,
        /// and the fetch continuation sets its DataContext.
        /// </summary>
        public static readonly DependencyProperty SelectNodeCurrentPageProperty = DependencyProperty.Register("SelectNodeCurrentPage", typeof(Page), typeof(SelectNodeWin), new PropertyMetadata());

        public Page SelectNodeCurrentPage
        {
            get { return (Page)GetValue(SelectNodeCurrentPageProperty); }
            set { SetValue(SelectNodeCurrentPageProperty, value); }
        }

        public static readonly DependencyProperty WinTitleProperty = DependencyProperty.Register("WinTitle", typeof(string), typeof(SelectNodeWin), new PropertyMetadata("选择节点"));

        public string WinTitle
        {
            get { return (string)GetValue(WinTitleProperty); }
            set { SetValue(WinTitleProperty, value); }
        }

        /// <summary>
        /// Registered with no CLR wrapper, so it is reached only through GetValue, SetValue or
        /// bindings.
        /// </summary>
        public static readonly DependencyProperty AccTypeSelectIndexProperty = DependencyProperty.Register("AccTypeSelectIndex", typeof(int), typeof(SelectNodeWin), new PropertyMetadata(0));

        /// <summary>
        /// The default is one shared instance of Auto type; InitializeSource replaces it with the
        /// first entry of the mode list.
        /// </summary>
        public static readonly DependencyProperty SelectModeTypeProperty = DependencyProperty.Register("SelectModeType", typeof(LocalAccelerModel), typeof(SelectNodeWin), new PropertyMetadata(new LocalAccelerModel() { ModeName = "自动", ModeType = NetModeType.Auto }));

        public LocalAccelerModel SelectModeType
        {
            get { return (LocalAccelerModel)GetValue(SelectModeTypeProperty); }
            set { SetValue(SelectModeTypeProperty, value); }
        }

        /// <summary>
        /// Set on the UI thread when SelectNodes starts a fetch, and cleared only by the
        /// continuation of the latest fetch.
        /// </summary>
        public static readonly DependencyProperty NodeSelectRunningProperty = DependencyProperty.Register("NodeSelectRunning", typeof(bool), typeof(SelectNodeWin), new PropertyMetadata(false));

        public bool NodeSelectRunning
        {
            get { return (bool)GetValue(NodeSelectRunningProperty); }
            set { SetValue(NodeSelectRunningProperty, value); }
        }

        /// <summary>
        /// Holds the Foreign and Inland pages, created once and reused on every DataContext change.
        /// </summary>
        readonly Dictionary<string, Page> SelectNodePages = new Dictionary<string, Page>();

        /// <summary>
        /// Counts the node fetches; only the latest one may set the list and Detail.
        /// </summary>
        int nodesFetch;

        public RelayCommand<object> RefreshCommand { get; set; }
        public RelayCommand ModeSelectionChangedCommand { get; set; }

        public RelayCommand GameAccelerStartCommand { get; set; }

        public SelectNodeWin()
        {
            // The commands are created before InitializeComponent so they already exist when the
            // XAML binds to these properties, which raise no change notification.
            CommandBindings.Add(new CommandBinding(ModeSelectionChangedCommand = new RelayCommand(ModeSelectionChanged)));

            CommandBindings.Add(new CommandBinding(RefreshCommand = new RelayCommand<object>(RefreshNodes)));

            // AreaPageChangedCommand is static on CustomCommands, so each new window replaces the
            // instance that earlier windows registered.
            CommandBindings.Add(new CommandBinding(CustomCommands.AreaPageChangedCommand = new RelayCommand<object>(AreaPageChanged)));

            // Not added to CommandBindings; it is reached only through the property.
            GameAccelerStartCommand = new RelayCommand(GameAccelerStart);

            InitializeComponent();

            Loaded += SelectNodeWin_Loaded;

            Closing += SelectNodeWin_Closing;

            DataContextChanged += SelectNodeWin_DataContextChanged;
        }

        void GameAccelerStart()
        {
            // Flags the node choice before the shared start command runs with the current game
            // card.
            ViewModelLocator.LocalNode.SelectNodeChanged = true;
            CustomCommands.GameAccelerStartCommand.Execute(ViewModelLocator.LocalNode.CurrentGameCard);
        }

        void AreaPageChanged(object args)
        {
            // Nodes are reloaded only when an area is selected, for Foreign and Inland games
            // alike.
            if (ViewModelLocator.LocalNode.SelectGamenNodeSource.SelectGameAreaInfo != null)
            {
                SelectNodes();
            }
        }


        void RefreshNodes(object o)
        {
            // Any exception from starting the fetch or from the view-model refresh is swallowed
            // here.
            try
            {
                SelectNodes();

                // Refresh runs after the fetch has started; ModeSelectionChanged uses the opposite
                // order.
                ViewModelLocator.LocalNode.Refresh(SelectModeType.ModeName);
            }
            catch (Exception)
            {

            }
        }

        void ModeSelectionChanged()
        {
            // An empty mode list makes the selection change a no-op.
            if (ViewModelLocator.LocalNode.LocalAccelerModelSource.Count == 0)
            { return; }

            ViewModelLocator.LocalNode.Refresh(SelectModeType.ModeName);
            SelectNodes();
        }

        void SelectNodeWin_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            InitializeSource();
        }

        void InitializeSource()
        {
            if (!SelectNodePages.ContainsKey("Foreign"))
            {
                SelectNodePages.Add("Foreign", new NodeSelectPage());
            }

            if (!SelectNodePages.ContainsKey("Inland"))
            {
                SelectNodePages.Add("Inland", new NodeSelectPage());
            }

            // The mode list is rebuilt on every DataContext change. For example, if GameAccType()
            // returns [X, Y], the list becomes the auto entry with type X, then X and Y each under
            // its description; GameAccType() must return at least one type.
            ViewModelLocator.LocalNode.LocalAccelerModelSource = new System.Collections.ObjectModel.ObservableCollection<LocalAccelerModel>();

            ViewModelLocator.LocalNode.LocalAccelerModelSource.Add(new LocalAccelerModel() { ModeName = "自动", ModeType = ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo.GameAccType()[0] });

            foreach (var item in ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo.GameAccType())
            {
                ViewModelLocator.LocalNode.LocalAccelerModelSource.Add(new LocalAccelerModel() { ModeName = item.GetDescription(), ModeType = item });
            }

            // Selecting the auto entry starts each window in auto mode.
            SelectModeType = ViewModelLocator.LocalNode.LocalAccelerModelSource.First();

            // Both branches set the same title; only the cached page differs.
            if (ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo.Area == NetworkArea.Foreign)
            {
                WinTitle = "选择节点";
                SelectNodeCurrentPage = SelectNodePages["Foreign"];
                SelectNodes();
            }
            else
            {
                WinTitle = "选择节点";
                SelectNodeCurrentPage = SelectNodePages["Inland"];
                SelectNodes();
            }
        }

        void SelectNodes()
        {
            // With no selection, the mode is taken from the first node of the current list, by
            // matching its Mode text to a mode name.
            if (SelectModeType == null)
            {
                SelectModeType = ViewModelLocator.LocalNode.LocalAccelerModelSource.First(x => x.ModeName == ViewModelLocator.LocalNode.GamenNodeSource.First().Mode);
            }

            // The type is read back from the list by name, so a SelectModeType that is not one of
            // the list's own items still resolves to it.
            NetModeType type = ViewModelLocator.LocalNode.LocalAccelerModelSource.First(x => x.ModeName == SelectModeType.ModeName).ModeType;

            // Auto stands for the first real mode, at index 1 right after the auto entry.
            if (type == NetModeType.Auto)
            {
                type = ViewModelLocator.LocalNode.LocalAccelerModelSource[1].ModeType;
            }

            string serverid = ViewModelLocator.LocalNode.SelectGamenNodeSource?.SelectGameAreaInfo?.ServerID;

            // Inland games need a server ID; without one, no fetch starts and the current list and
            // NodeSelectRunning stay as they are.
            if (ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo.Area == NetworkArea.Inland && string.IsNullOrWhiteSpace(serverid))
            {
                return;
            }

            // Clearing the list first leaves it empty while the fetch runs.
            ViewModelLocator.LocalNode.GamenNodeSource = new ObservableCollection<LocalGameNode>();

            NodeSelectRunning = true;
            // The counter is bumped on the UI thread; the captured value identifies this fetch in
            // the worker and the continuation.
            int fetch = ++nodesFetch;

            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Foreign games are queried with the operator type, Inland games with the
                    // selected server ID.
                    NetGameDetail net_servicedetail = ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo.Area == NetworkArea.Foreign ? new NetGameDetail(ViewModelLocator.UserLogInfo.UserInfo.Token, ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo.ID, type, (int)AccelerateServer.OperatorType) : new NetGameDetail(ViewModelLocator.UserLogInfo.UserInfo.Token, ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo.ID, serverid, "0", type);

                    net_servicedetail.Fire();

                    List<LocalGameNode> localGameNode = new List<LocalGameNode>();

                    // A failed call or an empty node list falls through to return an empty list,
                    // leaving Detail unchanged.
                    if (net_servicedetail.Code.Value == NetCodeValue.Ok && net_servicedetail.GameNodeList.List.Count() > 0)
                    {
                        // A fetch that a newer one has replaced leaves Detail to it.
                        if (fetch == nodesFetch)
                            ViewModelLocator.LocalNode.Detail = net_servicedetail;

                        List<Tuple<GameNodeInfo, Int64>> localnodes = new List<Tuple<GameNodeInfo, long>>();

                        foreach (var item in net_servicedetail.GameNodeList.List)
                        {
                            // Only nodes whose Is_Real is "real" are pinged; each starts at
                            // Int64.MaxValue, which nodes without an IP keep.
                            if (item.Is_Real.Equals("real"))
                            {
                                localnodes.Add(new Tuple<GameNodeInfo, Int64>(item, Int64.MaxValue));
                            }
                        }

                        for (int i = 0; i < localnodes.Count(); i++)
                        {
                            if (!String.IsNullOrEmpty(localnodes[i].Item1.IP))
                            {
                                PingHelper pingHelper = new PingHelper(localnodes[i].Item1.IP);
                                pingHelper.Fire();
                                localnodes[i].Item2 = pingHelper.GetAveragePing(50);
                                // A negative average counts as a timeout.
                                if (localnodes[i].Item2 < 0)
                                {
                                    LogHepler.WriteLog($"ip:{localnodes[i].Item1.IP} name:{localnodes[i].Item1.Name} node timeout", "log\\linelog.log", LogLevel.DEBUG,   5242880);
                                }
                            }
                        }

                        if (localnodes.Any(x => x.Item2 < 0))
                        {
                            int count = localnodes.RemoveAll(x => x.Item2 < 0);
                            LogHepler.WriteLog($" remove :{count} timeout nodes", "log\\linelog.log", LogLevel.DEBUG,   5242880);
                        }

                        // Each non-real node takes the delay of the real node with the same IP,
                        // plus 1, so it ranks just behind that node. For example, a real node at
                        // 30 ms gives its non-real twin 31, and an unpinged one (Int64.MaxValue)
                        // gives it Int64.MaxValue. A non-real node whose real node timed out and
                        // was removed is dropped with it.
                        var remoteNodes = net_servicedetail.GameNodeList.List.Where(x => !x.Is_Real.Equals("real") && localnodes.Any(rn => rn.Item1.IP == x.IP)).Select(n => new Tuple<GameNodeInfo, long>(n, Math.Min(localnodes.First(rn => rn.Item1.IP == n.IP).Item2, Int64.MaxValue - 1) + 1)).ToList();

                        // Union drops tuples that compare equal; the weighting then returns each
                        // node tuple paired with a score.
                        foreach (var item in Snippets.SelectNodeGetWeightedIP(localnodes.Union(remoteNodes).ToArray(), EntryPoint.IsSuperMode))
                        {
                            // Delay shows "..." for an unpinged node, and LossRate shows 100% when
                            // the score is Int64.MaxValue, otherwise 0%.
                            localGameNode.Add(new LocalGameNode() { NodeName = item.Item1.Item1.Name, Mode = type.GetDescription(), IP = item.Item1.Item1.IP, Delay = (item.Item1.Item2 == Int64.MaxValue) ? "..." : item.Item1.Item2.ToString(), LossRate = (item.Item2 == Int64.MaxValue) ? "100%" : "0%", User_Connected = item.Item1.Item1.User_Connected, Score = item.Item2, Is_Last_Conn = item.Item1.Item1.Is_Last_Conn, Port = item.Item1.Item1.Udp_Port });
                        }

                        // OrderBy is stable, so nodes with equal User_Connected keep the weighted
                        // order; the first node after sorting is the recommended one.
                        localGameNode = localGameNode.OrderBy(x => x.User_Connected).ToList();
                        localGameNode.FirstOrDefault().Recommend = true;

                        // The last-used node moves to second place, right after the recommended
                        // one; at index 0 it stays put. For example, [A, B, C, D] with D last used
                        // becomes [A, D, B, C].
                        int lastUsedIndex = localGameNode.FindIndex(x => x.Is_Last_Conn);

                        int keptIndex = 0;

                        if (lastUsedIndex > 0)
                        {
                            var last = localGameNode[lastUsedIndex];
                            localGameNode.RemoveAt(lastUsedIndex);
                            localGameNode.Insert(1, last);
                        }

                        // Only the first last-used node keeps its flag and every other flag is
                        // cleared; with none found the index is -1 and all stay false.
                        keptIndex = localGameNode.FindIndex(x => x.Is_Last_Conn);

                        for (int i = 0; i < localGameNode.Count; i++)
                        {
                            if (i != keptIndex)
                            {
                                localGameNode[i].Is_Last_Conn = false;
                            }
                        }
                    }

                    return localGameNode;
                }
                catch (Exception)
                {
                    // Any failure in the fetch or ranking yields an empty list rather than a
                    // faulted task.
                    return new List<LocalGameNode>();
                }

               
            }).ContinueWith(task =>
               {
                   // The continuation runs on the captured UI context and is also marshalled
                   // through the dispatcher, so its check against nodesFetch happens on the UI
                   // thread.
                   DispatcherHelper.CheckBeginInvokeOnUI(() =>
                   {
                       // A newer fetch has started since; its result is the one shown.
                       if (fetch != nodesFetch)
                           return;
                       try
                       {
                           NodeSelectRunning = false;

                           ViewModelLocator.LocalNode.GamenNodeSource = new System.Collections.ObjectModel.ObservableCollection<LocalGameNode>(task.Result);
                           // The page gets the view model as its DataContext after the new list is
                           // set.
                           SelectNodeCurrentPage.DataContext = ViewModelLocator.LocalNode;

                       }
                       catch (Exception ex)
                       {
                           ErrorHelper.ErrorPutting(ex, "selectnode_uifill");
                       }
                   });
               }, new System.Threading.CancellationToken() , TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }



        void SelectNodeWin_Closing(object sender, CancelEventArgs e)
        {
            // The window's command bindings are dropped before it is removed from
            // WindowManagementHelper's tracking.
            CommandBindings.Clear();
            briredor.Tools.WindowManagementHelper.RemoveWin<SelectNodeWin>(this);
        }

        /// <summary>
        /// Does nothing; setup happens when the DataContext changes.
        /// </summary>
        void SelectNodeWin_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
