/*
 * Drives the accelerator main window's navigation: it holds the current page, the page shown in
 * the all-games tab, an optional voice page and the selected tab index, each raised through MVVM
 * Light's Set. The constructor subscribes to two messenger tokens. Init builds the cached pages,
 * picks a starting page from login and local-game state, then asks the game list to update. When
 * "usergamesupdate" arrives, a failed load puts failure models on the loading pages, and a
 * successful one swaps in a game list page and, for a logged-in user, moves to the user's games
 * through InitUserGameList. Init has to run before those handlers can find pages in AccelerPages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using norlelio.UI.Windows;
using briredor.Tools;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using norlelio.LocalModel;
using norlelio.Windows;

namespace norlelio.ViewModel
{
    /// <summary>
    /// 加速器WinModel
    /// </summary>
    public class AccelerMainViewModel:ViewModelBase
    {
        #region 属性
        /// <summary>
        /// 游戏列表 应标签 数组下标
        /// </summary>
        private int _TabIndex;
        /// <summary>
        /// Set only raises a change notification when the new index differs from the stored one.
        /// SetTabPage, InitUserGameList and Init all write it.
        /// </summary>
        public int TabIndex
        {
            get
            {
                return _TabIndex;
            }
            set { this.Set(() => TabIndex, ref _TabIndex, value); }
        }

        //游戏列表对应的TabPage索引
        private Dictionary<string, int> TabPageIndex = new Dictionary<string, int> 
        { 
            { "mygame", 0 },
            { "allgame", 1 }
        };

        /// <summary>
        /// 加速器软件当前Page
        /// </summary>
        private Page _AccelerCurrentPage;
        /// <summary>
        /// Every assignment in this class takes an entry from AccelerPages, so switching pages
        /// reuses the same cached Page instances and whatever state they hold.
        /// </summary>
        public Page AccelerCurrentPage
        {
            get
            {
                return _AccelerCurrentPage;
            }
            set
            {
                this.Set(() => AccelerCurrentPage, ref _AccelerCurrentPage, value);
            }
        }

        /// <summary>
        /// 全部游戏列表Page
        /// </summary>
        private Page _AllGamePage;
        /// <summary>
        /// After Init this is the shared GameLoading page. A successful "usergamesupdate" replaces
        /// it with a fresh GameListPage on every such message, and that page is never cached in
        /// AccelerPages.
        /// </summary>
        public Page AllGamePage
        {
            get
            {
                return _AllGamePage;
            }
            set
            {
                this.Set(() => AllGamePage, ref _AllGamePage, value);
            }
        }

        /// <summary>
        /// 加载加速器软件后 只加载一次
        /// </summary>
        public readonly Dictionary<string, Page> AccelerPages = new Dictionary<string, Page>();

        /// <summary>
        /// 语音助手Page
        /// </summary>
        private Page _VoicePage;
        /// <summary>
        /// Created at most once, by Init, which keeps an existing instance on later calls and
        /// otherwise leaves this null.
        /// </summary>
        public Page VoicePage
        {
            get
            { return _VoicePage; }
            set { this.Set(() => VoicePage, ref _VoicePage, value); }
        }
        #endregion

        /// <summary>
        /// Handlers are registered at construction, so update messages sent before Init runs still
        /// reach this instance.
        /// </summary>
        public AccelerMainViewModel()
        {
            RegisterInit();
        }

        #region 注销、添加游戏后的事件
        /// <summary>
        /// 首页标签点击事件
        /// </summary>
        /// <param name="key"></param>
        public void SetTabPage(string key)
        {
            // Unknown keys are ignored and leave TabIndex unchanged; for example "allgame" gives 1
            // and selects the all-games tab.
            if (TabPageIndex.ContainsKey(key))
            {
                this.TabIndex = TabPageIndex.First(x => x.Key.Equals(key)).Value;
            }
        }

        /// <summary>
        /// 注册消息
        /// </summary>
        private void RegisterInit()
        {
            //当用户游戏信息更新 
            Messenger.Default.Register<object>(this, "usergameinfoupdate", (rest) =>
            {
                // Acts only once the game source has finished loading; before that, the
                // "usergamesupdate" handler covers this case when loading ends.
                if (ViewModelLocator.GameListInfo.GameSourceState == GameSourceLoadStatus.Loaded)
                {
                    InitUserGameList();
                }
            });
            //当游戏列表数据更新后
            Messenger.Default.Register<object>(this, "usergamesupdate", (rest) =>
            {
                // The current page gets the failure model only when it is the GameLoading page
                // (AddGame, shown when not logged in, keeps its own). Then both assignments below
                // replace the DataContext of the same Page instance.
                if (ViewModelLocator.GameListInfo.GameSourceState == GameSourceLoadStatus.Failed)
                {
                    //如果加载失败就显示失败消息
                    if (this.AccelerCurrentPage is norlelio.WinPage.GameLoadPage)
                        this.AccelerCurrentPage.DataContext = new LoadGamePageViewModel
                        {
                            IsLoading = false,
                            IsRefresh = true,
                            LoadMessage = "加载失败请重新刷新"
                        };

                    // Relies on AllGamePage already being set, which Init does before it starts
                    // the game list load.
                    this.AllGamePage.DataContext = new LoadGamePageViewModel
                    {
                        IsLoading = false,
                        IsRefresh = true,
                        LoadMessage = "加载失败请重新刷新"
                    };
                }
                else
                {
                    //否则 初始化用户游戏列表
                    this.AllGamePage = new norlelio.WinPage.GameListPage();
                    // A logged-out user stays on the page Init chose, which in that case is
                    // AddGame.
                    if (ViewModelLocator.UserLogInfo.LoginState == LoginStatus.Login)
                    {
                        InitUserGameList();
                    }
                }
            });
        }

        /// <summary>
        /// 初始化用户游戏列表
        /// </summary>
        private void InitUserGameList()
        {
            // Needs both a config and at least one local game. Without them the user is sent to
            // AddGame, even when logged in.
            if (ViewModelLocator.UserGamesInfo.ConfigExists() && ViewModelLocator.UserGamesInfo.LocalGames.Count > 0)
            {
                ViewModelLocator.UserGamesInfo.SynchronizationLoadUserLocalGames();

                // CheckBeginInvokeOnUI switches at once when already on the UI thread and queues
                // the switch otherwise, so TabIndex below may change before the page does.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    this.AccelerCurrentPage = this.AccelerPages["UserGameList"];
                });
                this.TabIndex = 0;
            }
            else
            {
                this.AccelerCurrentPage = this.AccelerPages["AddGame"];
            }
        }
        #endregion

        /// <summary>
        /// 加速器软件Viewmodel初始化加载方法
        /// </summary>
        public virtual void Init()
        {
            try
            {
                // Auto-login only opens the login window here. The pages below are built whether
                // or not that login succeeds.
                if (ViewModelLocator.SettingConfig.SystemConfig.AutoLogin)
                {
                    WindowManagementHelper.WinShow<Login>(WindowsResources.LoginWin, WindowsResources.AccelerMain, true, null);
                }

                // Each page is added only when its key is missing, so a second Init keeps the
                // cached pages and does not throw on duplicate keys.
                if (!AccelerPages.ContainsKey("AddGame"))
                {
                    AccelerPages.Add("AddGame", new WinPage.AddGame());
                }
                if (!AccelerPages.ContainsKey("UserGameList"))
                {
                    AccelerPages.Add("UserGameList", new WinPage.UserGameList());
                }

                if (!AccelerPages.ContainsKey("GameLoading"))
                {
                    // The loading page starts with IsLoading true. The failure handler later
                    // replaces this DataContext with a refresh prompt.
                    AccelerPages.Add("GameLoading", new WinPage.GameLoadPage()
                    {
                        DataContext = new LoadGamePageViewModel
                        {
                            IsLoading = true
                        }
                    });
                }

                // A logged-in user with saved games waits on the loading page until the list
                // arrives. Everyone else gets AddGame and tab 1, which is "allgame" in
                // TabPageIndex.
                if (ViewModelLocator.UserLogInfo.LoginState == LoginStatus.Login 
                    && ViewModelLocator.UserGamesInfo.ConfigExists() 
                    && ViewModelLocator.UserGamesInfo.LocalGames.Count > 0)
                {
                    this.AccelerCurrentPage = AccelerPages["GameLoading"];
                }
                else
                {
                    this.AccelerCurrentPage = AccelerPages["AddGame"];
                    this.TabIndex = 1;
                }

                // In the first branch above, the current page and the all-games tab are then the
                // same GameLoading instance.
                this.AllGamePage = AccelerPages["GameLoading"];
                // The voice tab (and with it the IM session) only where the IM switch allows it.
                if (ViewModelLocator.WinView.KKVoiceEnble && this.VoicePage == null)
                {
                    this.VoicePage = new WinPage.KKVoicePage();
                }
                //加载游戏列表
                ViewModelLocator.GameListInfo.UpdateGameList();
            }
            catch (Exception ex)
            {
                // Any exception is reported and swallowed, and the pages and properties stay as
                // far as they got.
                ErrorHelper.ErrorPutting(ex, nameof(Init));
            }
        }
    }
}
