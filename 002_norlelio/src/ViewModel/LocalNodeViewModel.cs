/*
 * Holds the node-selection state for the game being accelerated and exposes it as bindable
 * properties for the UI. The constructor builds the site list from the SiteType enum through
 * SiteEnumToList and selects its first entry. Initialization resets the state between games,
 * Refresh swaps in a blank node that keeps the previous game and area, and InitCurrentGameInfoMode
 * fills the acceleration modes for the selected node's game. GetRelevanceGames builds the
 * related-game list, from a server request for foreign games or as fixed go-back and domestic
 * entries for inland ones, and can replace the selected node's GameInfo. SiteTypeChanged and the
 * tray commands act on shared state through ViewModelLocator and the main window.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using norlelio.BLL.AcceleService;
using norlelio.BLL.Model;
using norlelio.LocalModel;
using norlelio.UI.Command;
using norlelio.UI.CustomControl;
using briredor.BLL.Mode;
using briredor.BLL.Model;
using briredor.Model;
using briredor.NetService;
using briredor.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using briredor.BLL.NetService;

namespace norlelio.ViewModel
{
    /// <summary>
    /// Bindable properties go through ViewModelBase.Set, which stores the value and raises
    /// PropertyChanged only when it differs; the plain auto-properties (Detail, IsOpenSelectNode,
    /// SelectNodeChanged, CurrentGameCard, SelectModeType) raise no notification, so the UI does
    /// not see their changes.
    /// </summary>
    public class LocalNodeViewModel : ViewModelBase
    {
        /// <summary>
        ///  线路列表当前选中
        /// </summary>
        private LocalGameNode _SelectGamenNodeSource = new LocalGameNode();

        /// <summary>
        /// 本地线路组
        /// </summary>
        private ObservableCollection<LocalGameNode> _GamenNodeSource;

        /// <summary>
        /// 海内海外地区集合数据源
        /// </summary>
        private ObservableCollection<GameAreaInfo> _GameAreaSource;

        /// <summary>
        /// 当前加速界面选中的本地线路
        /// </summary>
        private LocalGameNode _CurrentAccelerGamenNodeSource = new LocalGameNode();

        /// <summary>
        /// 选中的相关游戏
        /// </summary>
        private LocalAggregateGameInfo _SelectRelevanceGame;

        /// <summary>
        /// 本地线路加速模式
        /// </summary>
        private ObservableCollection<LocalAccelerModel> _LocalAccelerModelSource = new ObservableCollection<LocalAccelerModel>();

        /// <summary>
        /// 本地节点类型
        /// </summary>
        private ObservableCollection<SiteEntity> _LocalSiteModelSource = new ObservableCollection<SiteEntity>();

        /// <summary>
        /// 相关游戏
        /// </summary>
        private ObservableCollection<LocalAggregateGameInfo> _RelevanceGames = new ObservableCollection<LocalAggregateGameInfo>();

        /// <summary>
        /// 游戏详情
        /// </summary>
        public NetGameDetail Detail { get; set; }

        /// <summary>
        ///游戏线路界面显示
        /// </summary>
        public ObservableCollection<LocalGameNode> GamenNodeSource
        {
            get { return _GamenNodeSource; }
            set { Set(() => GamenNodeSource, ref _GamenNodeSource, value); }
        }

        public ObservableCollection<GameAreaInfo> GameAreaSource
        {
            get { return _GameAreaSource; }
            set { Set(() => GameAreaSource, ref _GameAreaSource, value); }
        }

        /// <summary>
        /// 线路列表当前选中
        /// </summary>
        public LocalGameNode SelectGamenNodeSource
        {
            get => _SelectGamenNodeSource;
            set => Set(() => SelectGamenNodeSource, ref _SelectGamenNodeSource, value);
        }

        /// <summary>
        /// 当前游戏
        /// </summary>
        public LocalGameNode CurrentAccelerGamenNodeSource
        {
            get => _CurrentAccelerGamenNodeSource;
            set => Set(() => CurrentAccelerGamenNodeSource, ref _CurrentAccelerGamenNodeSource, value);
        }

        /// <summary>
        /// 加速模式
        /// </summary>
        public ObservableCollection<LocalAccelerModel> LocalAccelerModelSource
        {
            get => _LocalAccelerModelSource;
            set => Set(() => LocalAccelerModelSource, ref _LocalAccelerModelSource, value);
        }

        /// <summary>
        /// 节点
        /// </summary>
        public ObservableCollection<SiteEntity> LocalSiteModelSource
        {
            get => _LocalSiteModelSource;
            set => Set(() => LocalSiteModelSource, ref _LocalSiteModelSource, value);
        }

        /// <summary>
        /// 相关游戏
        /// </summary>
        public ObservableCollection<LocalAggregateGameInfo> RelevanceGames
        {
            get => _RelevanceGames;
            set => Set(() => RelevanceGames, ref _RelevanceGames, value);
        }

        /// <summary>
        /// 选中的相关游戏
        /// </summary>
        public LocalAggregateGameInfo SelectRelevanceGame
        {
            get => _SelectRelevanceGame;
            set => Set(() => SelectRelevanceGame, ref _SelectRelevanceGame, value);
        }

        /// <summary>
        /// Default text for an empty node list; a later assignment through the setter updates the
        /// bound text.
        /// </summary>
        private string _NoNodeDescription = "未发现任何节点,请检查网络";

        /// <summary>
        /// 线路无数据时显示
        /// </summary>
        public string NoNodeDescription
        {
            get => _NoNodeDescription;
            set => Set(() => NoNodeDescription, ref _NoNodeDescription, value);
        }

        /// <summary>
        /// 已经打开选择线路窗口
        /// </summary>
        public bool IsOpenSelectNode { get; set; }

        /// <summary>
        /// 地编号有改到
        /// </summary>
        public bool SelectNodeChanged { get; set; } = false;

        /// <summary>
        /// 当前游戏卡片，在选择线路关闭后需要刷新上面的DELAY
        /// </summary>
        public GameCard CurrentGameCard { get; set; }

        private AccelerateStatus _AccelerateState;

        /// <summary>
        /// 加速状态
        /// </summary>
        public AccelerateStatus AccelerateState
        {
            get { return _AccelerateState; }
            set { Set(() => AccelerateState, ref _AccelerateState, value); }
        }

        private int _InlandAreaTabIndex;

        /// <summary>
        /// 2.4.5 2021.5.12国内地区选项卡临时切换
        /// </summary>
        public int InlandAreaTabIndex
        {
            get => _InlandAreaTabIndex;
            set => Set(() => InlandAreaTabIndex, ref _InlandAreaTabIndex, value);
        }

        /// <summary>
        /// 网络模式
        /// </summary>
        public NetModeType SelectModeType { get; set; }

        /// <summary>
        /// SiteTypeChanged uses this only as a null guard; the site type and port it applies are
        /// read from AccSelectSiteType.
        /// </summary>
        private SiteEntity _SelectSiteType;

        /// <summary>
        /// 线路站点（目前是切换SS节点实现的）
        /// </summary>
        public SiteEntity SelectSiteType
        {
            get => _SelectSiteType;
            set => Set(() => SelectSiteType, ref _SelectSiteType, value);
        }

        private SiteEntity _AccSelectSiteType;

        public SiteEntity AccSelectSiteType
        {
            get => _AccSelectSiteType;
            set => Set(() => AccSelectSiteType, ref _AccSelectSiteType, value);
        }

        /// <summary>
        /// InitCurrentGameInfoMode and Initialization both reset this to false.
        /// </summary>
        private bool _IsEnbleSiteSelect;

        /// <summary>
        /// 2.2.6.10 增加设备锁定,加速锁定禁用站点切换
        /// </summary>
        public bool IsEnbleSiteSelect
        {
            get => _IsEnbleSiteSelect;
            set => Set(() => IsEnbleSiteSelect, ref _IsEnbleSiteSelect, value);
        }

        /// <summary>
        /// InitCurrentGameInfoMode sets this to true for node-usage games outside the inland area;
        /// Initialization clears it.
        /// </summary>
        private bool _IsEnbleSelectNodeSiteSelect;

        /// <summary>
        /// 2.4.4 在选择线路界面切换时会导致获取不到边缘服务器质导致无法加速的问题
        /// </summary>
        public bool IsEnbleSelectNodeSiteSelect
        {
            get => _IsEnbleSelectNodeSiteSelect;
            set => Set(() => IsEnbleSelectNodeSiteSelect, ref _IsEnbleSelectNodeSiteSelect, value);
        }

        /// <summary>
        /// Written by GetRelevanceGames for non-SVIP users on the inland path, as the position of
        /// the selected game within RelevanceGames.
        /// </summary>
        private int _SelectRelevanceIndex;

        /// <summary>
        /// 2.2.9.2修复正在加速，选择某个线路后，selectindex变化导致AccelerGame获取不到游戏信息的问题
        /// </summary>
        public int SelectRelevanceIndex
        {
            get => _SelectRelevanceIndex;
            set => Set(() => SelectRelevanceIndex, ref _SelectRelevanceIndex, value);
        }
        /// <summary>
        /// 使用节点切换
        /// </summary>
        public RelayCommand SiteTypeChangedCommand { get; set; }

        /// <summary>
        /// The site list must be filled before its first entry is selected, so the order of these
        /// statements matters; the collection built by the field initializer is replaced here.
        /// </summary>
        public LocalNodeViewModel()
        {
            SiteTypeChangedCommand = new RelayCommand(SiteTypeChanged);
            LocalSiteModelSource = new ObservableCollection<SiteEntity>(SiteEnumToList());
            IconMenuShowWinCommand = new RelayCommand(IconMenuShowWin);
            IconMenuCloseWinCommand = new RelayCommand(IconMenuCloseWin);
            IconStopAccGameCommand = new RelayCommand(IconStopAccGame);
            // Enum.GetValues returns values sorted by their underlying number, so index 0 is the
            // SiteType member with the smallest value; Initialization and InitCurrentGameInfoMode
            // reset the selection to this same entry.
            SelectSiteType = LocalSiteModelSource[0];
        }
        public ICommand IconMenuShowWinCommand { get; set; }

        public ICommand IconMenuCloseWinCommand { get; set; }

        public ICommand IconStopAccGameCommand { get; set; }
        /// <summary>
        /// 打开主界面
        /// </summary>
        private void IconMenuShowWin()
        {
            // Each tray command looks up the same main window by its resource key at call time, so
            // it acts on whichever instance the helper holds then.
            var awin = WindowManagementHelper.GetWin<AccelerMainWin>(Windows.WindowsResources.AccelerMain);
            awin.WinShow();
        }

        /// <summary>
        /// 关闭主程序
        /// </summary>
        private void IconMenuCloseWin()
        {
            var awin = WindowManagementHelper.GetWin<AccelerMainWin>(Windows.WindowsResources.AccelerMain);
            awin.notifyIcon_Exit();
        }

        /// <summary>
        /// 停止加速 （在悬浮窗中使用）
        /// </summary>
        private void IconStopAccGame()
        {
            var awin = WindowManagementHelper.GetWin<AccelerMainWin>(Windows.WindowsResources.AccelerMain);
            // Stops acceleration on the main window with a null argument.
            awin.GameAccelerStop(null);
        }

        /// <summary>
        /// 线路类型切换
        /// </summary>
        private void SiteTypeChanged()
        {
            // 2.4.20
            if (SelectSiteType == null) return;
            // Reads the shared instance from ViewModelLocator rather than this one, so the node
            // changed is the shared one even if the command runs on another instance.
            var accelerNode = ViewModelLocator.LocalNode.CurrentAccelerGamenNodeSource;
            // With no accelerated node or game there is nothing to switch, so the proxy is left
            // untouched.
            if (accelerNode?.GameInfo == null) return;
            // Closed turns the site off: node-usage games stop acceleration entirely through the
            // shared command (skipped if it is unset), others only close the proxy. The usage
            // check reads the selected node's game, not the accelerated one.
            if (AccSelectSiteType.SiteType == SiteType.Closed)
            {
                if (ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo.GetUsage_Type() == Usage_Type.By_Node)
                {
                    // 2024.1.19 增加节点占用
                    CustomCommands.GameAccelerStopCommand?.Execute(null);
                }
                else ShadowsockServiceHelper.ClosedProxy();
                // Returning here keeps the port change below from running after the proxy has been
                // closed.
                return;
            }
            // Default takes the TCP port of the first configured site node, parsed from text, so a
            // non-numeric Tcp_Port throws here. Other site types use their own Port, which
            // SiteEnumToList sets to the enum's numeric value.
            var port = AccSelectSiteType.SiteType == SiteType.Default ? int.Parse(AccelerateHeleper.Instance.SitConfig.SiteNodes[0].Tcp_Port) : AccSelectSiteType.Port;
            SiteEntity site;
            // The Default port comes from configuration and may match no enum-derived entry; in
            // that case a Default entry is built from the first configured site node with a fixed
            // substring removed from its name. For example, if no listed site has the configured
            // port, the new entry carries that port and the trimmed name.
            if (!LocalSiteModelSource.Any(x => x.Port == port))
            {
                site = new SiteEntity { SiteType = SiteType.Default, Name = AccelerateHeleper.Instance.SitConfig.SiteNodes[0].Name.Replace("国际", ""), Port = int.Parse(AccelerateHeleper.Instance.SitConfig.SiteNodes[0].Tcp_Port) };
            }
            else site = LocalSiteModelSource.First(x => x.Port == port);
            // The same fixed suffix removed when the fallback entry was built is appended again
            // when the node name is derived.
            var game = accelerNode.GameInfo;

            // The node name is recomputed only for node-usage games and for common-PC games that
            // are not console games; any other game keeps its existing NodeName.
            if (game.GetUsage_Type() == Usage_Type.By_Node
                 ||
                 (game.GetUsage_Type() == Usage_Type.Common_Pc && !game.IsConsoleGame))
            {

                /// 2.2.6.55 + 修复未加速界面切换节点容易导致服务器繁忙的问题,节点占用,回国加速节点不修改
                accelerNode.NodeName = (ShadowsockServiceHelper.SSname ?? "").GetSitName(site.Name + "国际");
            }
            // The port switch runs for every non-Closed site type, whether or not the node name
            // was changed above.
            ShadowsockServiceHelper.ChangePort(port);
        }

        /// <summary>
        /// 取出相关的游戏
        /// </summary>
        /// <param name="game_id">当前的游戏</param>
        /// <param name="networkArea">区域</param>
        public void GetRelevanceGames(string game_id, NetworkArea networkArea, bool isconsole)
        {
            // Only the foreign area honours isconsole; any other area reads the inland list with
            // console set to false.
            List<GameInfo> gamelist = networkArea == NetworkArea.Foreign ? ViewModelLocator.GameListInfo.SelectGame(NetworkArea.Foreign, isconsole) : ViewModelLocator.GameListInfo.SelectGame(NetworkArea.Inland, false);

            var local_list = new List<LocalAggregateGameInfo>();
            // The current game's own entry in the chosen list, used for names, the fallback entry
            // and the reordering below.
            var owner_gameinfo = gamelist.FirstOrDefault(g => g.ID == game_id);
            if (networkArea == NetworkArea.Foreign)
            {
                // The aggregate request runs synchronously on the calling thread with the
                // logged-in user's token.
                var game_agg = new NetGameAggregate(ViewModelLocator.UserLogInfo.UserInfo.Token, game_id);
                game_agg.Fire();
                // The server list is used only on an OK code with at least one entry; otherwise
                // the else branch adds a single entry for the current game.
                if (game_agg.Code.Value == NetCodeValue.Ok && game_agg.Game_Aggregates.Any())
                {
                    try
                    {
                        // Each aggregate entry gets its GameInfo from the same local list by ID,
                        // or null when the local list has no such game.
                        var localaggregate = game_agg.Game_Aggregates.Select(x => new LocalAggregateGameInfo()
                        {
                            ID = x.Game_ID,
                            Name = x.Game_Name,
                            Server = x.Server,
                            GameInfo = gamelist.FirstOrDefault(g => g.ID == x.Game_ID)
                        }).ToList();
                        // Only entries whose game has Show_Nodes explicitly false are dropped;
                        // entries with a null GameInfo compare as not false and stay.
                        var hiddenGames = localaggregate?.FindAll(x => x.GameInfo?.Show_Nodes == false);
                        hiddenGames?.ForEach(g => localaggregate.Remove(g));
                        local_list.AddRange(localaggregate);
                        // 2.2.3 全平台专用加速器，对应的游戏如果没有线路信息，将显示第一组游戏的信息
                        // 2.4.13.7 增加游戏专线为空时，存在ID不一致的问题 
                        var idx = local_list.FindIndex(x => x.ID == owner_gameinfo.ID);
                        if (idx >= 0)
                        {
                            var item = local_list[idx];
                            local_list.RemoveAt(idx);
                            local_list.Insert(0, item);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged, and local_list keeps whatever entries were
                        // added before the throw.
                        ErrorHelper.ErrorPutting(ex, nameof(GetRelevanceGames));
                    }
                }
                else
                {
                    // The server label comes from the text in parentheses in the game's name (see
                    // GetGameTag).
                    local_list.Add(new LocalAggregateGameInfo
                    {
                        ID = game_id,
                        Name = owner_gameinfo.Name,
                        Server = GetGameTag(owner_gameinfo.Name),
                        GameInfo = owner_gameinfo
                    });
                }
            }
            else
            {
                // 2.4.13.4 如果不是VIP，强按国服线路进行加速，加速器显示回国加速，但使用的是国服线路
                try
                {
                    // The go-back entry carries the object returned by Clone with IsGoBack set,
                    // while the domestic entry below uses owner_gameinfo itself; the later index
                    // lookup compares GameInfo by reference, which tells the two entries apart.
                    var goBackGame = (GameInfo)owner_gameinfo.Clone();
                    goBackGame.IsGoBack = true;
                    var goBackEntry = new LocalAggregateGameInfo
                    {
                        ID = game_id,
                        Name = owner_gameinfo.Name,
                        Server = "海外回国加速",
                        GameInfo = goBackGame,
                        Tag = true
                    };
                    // The go-back entry is always first on this path and the only one with Tag
                    // set.
                    local_list.Add(goBackEntry);
                    // The detail is queried for the currently selected node's game in Auto mode.
                    // The second entry is added only when that game is not node-usage.
                    var info = new NetGameDetail(ViewModelLocator.UserLogInfo.UserInfo.Token, ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo.ID, "0", "0", NetModeType.Auto);
                    // The detail request also replaces GameAreaSource with its area list as a side
                    // effect of building the related games.
                    info.Fire();
                    GameAreaSource = new ObservableCollection<GameAreaInfo>(info.GameAreaList);
                    // 2.4.13.5修复节点占用
                    if (info.GetUsage_Type() != Usage_Type.By_Node)
                        local_list.Add(new LocalAggregateGameInfo
                        {
                            ID = game_id,
                            Name = owner_gameinfo.Name,
                            Server = "国服加速",
                            GameInfo = owner_gameinfo
                        });
                    // SVIP users get the go-back entry and others the last entry: the domestic
                    // one, or the go-back one when a node-usage game has no domestic entry.
                    ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo =
                        ViewModelLocator.UserLogInfo.UserInfo.Is_Svip ?
                        local_list[0].GameInfo : local_list.Last().GameInfo;
                }
                catch (Exception)
                {
                }
                // This index, of the entry selected above (-1 when the block failed before), is
                // set for every non-SVIP user.
                if (!ViewModelLocator.UserLogInfo.UserInfo.Is_Svip)
                {
                    /// 2.2.6.58 本地选择线路没有切换问题
                    SelectRelevanceIndex = local_list.FindIndex(x => x.GameInfo == ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo);
                }
            }

            // RelevanceGames is replaced once at the end on every path, including after a caught
            // exception, so the UI gets one change notification.
            RelevanceGames = new ObservableCollection<LocalAggregateGameInfo>(local_list);
        }

        /// <summary>
        /// Returns the text inside the first ASCII parentheses in the name, e.g. "Game(Asia)" gives
        /// "Asia"; a name without parentheses gives the fixed global label, and "Game()" matches
        /// and gives an empty string.
        /// </summary>
        private string GetGameTag(string name)
        {
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(@"(?<=[(]).*?(?=[)])", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (!reg.IsMatch(name)) return "全球服";
            return reg.Match(name).Value;
        }

        /// <summary>
        /// 站点切换
        /// </summary>
        /// <returns></returns>
        public static List<SiteEntity> SiteEnumToList()
        {
            // Builds one entry per SiteType member, in ascending numeric order as returned by
            // Enum.GetValues.
            List<SiteEntity> sites = new List<SiteEntity>();

            foreach (var siteField in Enum.GetValues(typeof(SiteType)))
            {
                SiteEntity site = new SiteEntity();

                // Looks up the enum field by its member name to read its DescriptionAttribute.
                object[] objAttrs = siteField.GetType().GetField(siteField.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), true);
                // A member without a Description keeps the entity's default Name.
                if (objAttrs != null && objAttrs.Length > 0)
                {
                    DescriptionAttribute objAttr = objAttrs[0] as DescriptionAttribute;
                    site.Name = objAttr.Description;
                }
                // The port is the member's numeric value, which is why SiteTypeChanged can use
                // Port directly for non-Default types.
                site.Port = Convert.ToInt32(siteField);
                site.SiteType = (SiteType)siteField;
                sites.Add(site);
            }
            return sites;
        }

        /// <summary>
        /// 区分当前的游戏是否是手游
        /// </summary>
        public void InitCurrentGameInfoMode()
        {
            // Site switching is disabled and a fresh mode list created on every call, so modes
            // from the previous game never remain.
            IsEnbleSiteSelect = false;

            LocalAccelerModelSource = new ObservableCollection<LocalAccelerModel>();
            // With no game selected the mode list stays empty.
            if (SelectGamenNodeSource.GameInfo == null) { return; }
            // The auto entry reuses the first acceleration type, so that type appears twice: e.g.
            // types [X, Y] give auto(X), X, Y.
            LocalAccelerModelSource.Add(new LocalAccelerModel { ModeName = "自动", ModeType = SelectGamenNodeSource.GameInfo.GameAccType().First() });
            foreach (var item in ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo.GameAccType())
            {
                var modename = EnumHelper.GetDescription(item);
                LocalAccelerModelSource.Add(new LocalAccelerModel { ModeName = modename, ModeType = item });
            }
            // Node-usage games outside the inland area get the first site selected and the
            // node-selection site switch enabled.
            if (SelectGamenNodeSource.GameInfo.GetUsage_Type() == Usage_Type.By_Node && SelectGamenNodeSource.GameInfo.Area != NetworkArea.Inland)
            {
                /// 2.4.20指向第一个
                SelectSiteType = LocalSiteModelSource[0];
                IsEnbleSelectNodeSiteSelect = true;
            }
        }

        /// <summary>
        /// 初始化当前所有线路
        /// </summary>
        public void Refresh(string mode)
        {
            // A new node object replaces the old one so bindings see the change; only the game,
            // the selected area and the given mode carry over, and all other fields start empty.
            var previous = SelectGamenNodeSource;
            SelectGamenNodeSource = new LocalGameNode
            {
                Delay = "",
                GameInfo = previous.GameInfo,
                IP = "",
                LossRate = "",
                Mode = mode,
                Domain = "",
                NodeName = "",
                User_Connected = 0,
                SelectGameAreaInfo = previous.SelectGameAreaInfo,
                Port = "",
            };
        }
        /// <summary>
        /// 初始化当前所有线路
        /// <para>onlystatue为true的时候只初始化状态</para>
        /// </summary>
        public void Initialization(bool onlystatue = false)
        {
            // With onlystatue true only the two flags at the end are reset and all selection data
            // is kept.
            if (!onlystatue)
            {
                // 2.2.6.62 +独享专线从自动切换到独享以后会变成全模式，导致线路加载错误，切换游戏进入独享
                GameAreaSource = new ObservableCollection<GameAreaInfo>();
                SelectGamenNodeSource = new LocalGameNode();
                CurrentAccelerGamenNodeSource = new LocalGameNode();
                CurrentGameCard = null;
                GamenNodeSource = new ObservableCollection<LocalGameNode>();
                RelevanceGames = new ObservableCollection<LocalAggregateGameInfo>();
                Detail = null;
                IsEnbleSiteSelect = false;
                IsEnbleSelectNodeSiteSelect = false;
                InlandAreaTabIndex = 0;
                // The site selection returns to the same first entry the constructor selects.
                SelectSiteType = LocalSiteModelSource[0];
            }
            IsOpenSelectNode = false;
            SelectNodeChanged = false;
        }

    }
}
