/*
 * Holds a signed-in user's saved game list, the board pages built from it, a selected page index,
 * and three catalog lists. The saved list lives in games.config under the config folder and the
 * user's UID. LoadLocalGames reads it into LocalGames. SynchronizationLoadUserLocalGames then
 * matches those entries against the catalog from ViewModelLocator.GameListInfo and fills
 * LocalGameInfoSource in saved order. Adding, inserting, moving and deleting edit
 * LocalGameInfoSource, save it through SaveLocalGames when it changed, and rebuild LocalPageSource
 * with Paging. PageUp and PageDown step TabPageIndex within the current page count.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using norlelio.Config;
using norlelio.LocalModel;
using briredor.BLL.Mode;
using briredor.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace norlelio.ViewModel
{
    /// <summary>
    /// 用户游戏模型
    /// </summary>
    public class UserGamesInfo : GalaSoft.MvvmLight.ViewModelBase
    {
        #region 本地游戏
        /// <summary>
        /// 本地游戏列表
        /// </summary>
        private ObservableCollection<GameInfo> _LocalGameInfoSource = new ObservableCollection<GameInfo>();
        public ObservableCollection<GameInfo> LocalGameInfoSource
        {
            get
            {
                return _LocalGameInfoSource;
            }
            set
            {
                Set(() => LocalGameInfoSource, ref _LocalGameInfoSource, value);
            }
        }
        #endregion

        #region 棋盘页面
        /// <summary>
        /// 本地游戏棋盘页面
        /// </summary>
        private ObservableCollection<LocalPageMode> _LocalPageSource = new ObservableCollection<LocalPageMode>();
        public ObservableCollection<LocalPageMode> LocalPageSource
        {
            get
            {
                return _LocalPageSource;
            }
            set
            {
                Set(() => LocalPageSource, ref _LocalPageSource, value);
            }
        }
        #endregion

        #region 静态游戏列表
        /// <summary>
        /// 国外静态游戏列表
        /// </summary>
        private ObservableCollection<GameInfo> _ForeignGameList = new ObservableCollection<GameInfo>();
        public ObservableCollection<GameInfo> ForeignGameList
        {
            get
            {
                return _ForeignGameList;
            }
            set
            {
                Set(() => ForeignGameList, ref _ForeignGameList, value);
            }
        }

        /// <summary>
        /// 国服端游静态游戏列表
        /// </summary>
        private ObservableCollection<GameInfo> _ConsoleGameList = new ObservableCollection<GameInfo>();
        public ObservableCollection<GameInfo> ConsoleGameList
        {
            get
            {
                return _ConsoleGameList;
            }
            set
            {
                Set(() => ConsoleGameList, ref _ConsoleGameList, value);
            }
        }

        /// <summary>
        /// 国服页游静态游戏列表
        /// </summary>
        private ObservableCollection<GameInfo> _InlandGameList = new ObservableCollection<GameInfo>();
        public ObservableCollection<GameInfo> InlandGameList
        {
            get
            {
                return _InlandGameList;
            }
            set
            {
                Set(() => InlandGameList, ref _InlandGameList, value);
            }
        }
        #endregion

        #region 游戏页面
        /// <summary>
        /// 页面单项选项卡序号
        /// </summary>
        private int _TabPageIndex = 0;
        public int TabPageIndex
        {
            get
            {
                return _TabPageIndex;
            }
            set
            {
                Set(() => TabPageIndex, ref _TabPageIndex, value);
            }
        }
        #endregion

        #region 本地游戏列表
        /// <summary>
        /// Saved entries as read from or written to games.config; their order is the display order,
        /// and each save carries LocalPath over from here.
        /// </summary>
        public List<LocalGames> LocalGames = new List<LocalGames>();
        #endregion
        #region 构造函数
        public UserGamesInfo()
        {
            // Both commands ignore their parameter and only step TabPageIndex.
            this.PageUpCommand = new RelayCommand<object>(PageUp);
            this.PageDownCommand = new RelayCommand<object>(PageDown);
        }
        #endregion

        #region 发布命令
        /// <summary>
        /// 棋盘页面往上跳一页命令
        /// </summary>
        public RelayCommand<object> PageUpCommand { get; set; }

        /// <summary>
        /// 棋盘页面往下跳一页命令
        /// </summary>
        public RelayCommand<object> PageDownCommand { get; set; }
        #endregion

        #region 单项选项卡向上跳转
        /// <summary>
        /// 单项选项卡向上跳转
        /// </summary>
        private void PageUp(object o)
        {
            // Stops at the first page: from index 0 nothing changes.
            if ((TabPageIndex - 1) < 0)
            {
                return;
            }
            else
            {
                TabPageIndex = TabPageIndex - 1;
            }
        }
        #endregion
        #region 单项选项卡向下跳转
        /// <summary>
        /// 单项选项卡向下跳转
        /// </summary>
        private void PageDown(object o)
        {
            // Stops at the last page: with 3 pages, index 2 + 1 = 3 is not below Count, so the
            // index stays 2.
            if (TabPageIndex + 1 >= LocalPageSource.Count)
            {
                return;
            }
            else
            {
                TabPageIndex = TabPageIndex + 1;
            }
        }
        #endregion
        #region 配置文件是否存在
        /// <summary>
        /// 配置文件是否存在
        /// </summary>
        public bool ConfigExists()
        {
            // The path is the config folder, then the current user's UID, then games.config, so
            // each user has a separate file; the UID is read from ViewModelLocator.UserLogInfo at
            // call time.
            return System.IO.File.Exists($"{ConfigHelper.GetConfigPath()}\\{ViewModelLocator.UserLogInfo.UserInfo.UID}\\games.config");
        }
        #endregion 
        #region 加载本地游戏列表
        /// <summary>
        /// 加载本地游戏列表
        /// </summary>
        public void LoadLocalGames()
        {
            try
            {
                // When the file is missing, LocalGames keeps whatever it held before.
                if (ConfigExists())
                {
                    string filepath = $"{ConfigHelper.GetConfigPath()}\\{ViewModelLocator.UserLogInfo.UserInfo.UID}\\games.config";
                    var games = SerializationHelper.DeserializeFileToData<List<LocalGames>>(filepath);
                    if (games != null)
                    {
                        LocalGames = games;
                    }
                    else
                    {
                        // A file that deserializes to null is deleted and LocalGames is left
                        // unchanged; any exception, including one from Delete, goes to
                        // ErrorHelper.ErrorPutting instead of being thrown.
                        System.IO.File.Delete(filepath);
                    }
                }
            }
            catch (Exception e)
            {
                ErrorHelper.ErrorPutting(e, nameof(LoadLocalGames));
            }
        } 
        #endregion
        #region 同步加载本地游戏信息
        /// <summary>
        /// 同步加载本地游戏信息
        /// </summary>
        public UserGamesInfo SynchronizationLoadUserLocalGames()
        {
            //如果需要重新登录，清除以前的游戏列表
            LocalGameInfoSource = new ObservableCollection<GameInfo>();
            // With no saved games, the list stays empty, Paging empties the pages and UpdataLive
            // does not run.
            if (LocalGames.Count > 0)
            {
                // Only catalog games whose ID and Area both match a saved entry are kept; saved
                // entries with no catalog match do not appear.
                var foreignGames = ViewModelLocator.GameListInfo.SelectGame(NetworkArea.Foreign, false).FindAll(x => LocalGames.Exists(l => l.ID == x.ID && l.Area == x.Area));
                var inlandGames = ViewModelLocator.GameListInfo.SelectGame(NetworkArea.Inland, false).FindAll(x => LocalGames.Exists(l => l.ID == x.ID && l.Area == x.Area));
                List<GameInfo> games = new List<GameInfo>();
                // Union also drops any game equal to one already added, by GameInfo's equality.
                games = games.Union(foreignGames).ToList();
                games = games.Union(inlandGames).ToList();
                // Foreign console games (selected with true) are only looked up on Windows
                // 10.
                if (ViewModelLocator.WinView.IsWin10)
                {
                    var foreignConsoleGames = ViewModelLocator.GameListInfo.SelectGame(NetworkArea.Foreign, true).FindAll(x => LocalGames.Exists(l => l.ID == x.ID && l.Area == x.Area));
                    games = games.Union(foreignConsoleGames).ToList();
                }

                //根据顺序进行排列
                games = games.OrderBy(x => LocalGames.FindIndex(l => l.Area == x.Area && l.ID == x.ID)).ToList();

                // The games arrive here in saved-file order: if LocalGames is [B, A] and the union
                // is [A, B], FindIndex gives A 1 and B 0, so the list becomes [B, A].
                LocalGameInfoSource = new ObservableCollection<GameInfo>(games);

                Paging();

                // The live update runs after the pages are rebuilt, and only when there are saved
                // games.
                ViewModelLocator.GameLive.UpdataLive();
            }
            else
            {
                Paging();
            }
            // Returns itself so the call can be chained or assigned.
            return this;
        }
        #endregion
        #region 保存本地游戏列表
        /// <summary>
        /// 保存本地游戏列表
        /// </summary>
        public void SaveLocalGames()
        {
            string filepath = $"{ConfigHelper.GetConfigPath()}\\{ViewModelLocator.UserLogInfo.UserInfo.UID}\\games.config";
            // Rebuilds the saved entries from the displayed list in its current order, copying
            // LocalPath from the old entry with the same ID and Area, or null for a game not saved
            // before; the whole list is then serialized to the user's file.
            this.LocalGames = LocalGameInfoSource.Select(x => new LocalGames { Area = x.Area, ID = x.ID, Name = x.Name, LocalPath = LocalGames?.FirstOrDefault(l => l.ID == x.ID && l.Area == x.Area)?.LocalPath, IsConsoleGame = x.IsConsoleGame }).ToList();
            SerializationHelper.SerializationDataToFile(this.LocalGames, filepath);
        }
        #endregion
        #region 游戏的操作
        #region 添加本地游戏
        /// <summary>
        /// 添加本地游戏
        /// </summary>
        /// <param name="game"></param>
        public void AddLocalGameInfo(GameInfo game)
        {
            game.IsExists = true;
            // A game that is already listed is removed first, so InsertLocalGameInfo puts it back
            // at index 0, the front of the list.
            if (LocalGameInfoSource.Any(x => x.ID == game.ID && x.Area == game.Area))
            {
                //如果存在，那么先移除
                LocalGameInfoSource.Remove(game);
            }
            InsertLocalGameInfo(game);
            // Only the game's ID goes to GameLive.AddLive, not its Area.
            ViewModelLocator.GameLive.AddLive(new List<string> { game.ID });
        }
        #endregion
        #region 插入本地游戏
        /// <summary>
        /// 插入本地游戏
        /// </summary>
        /// <param name="game"></param>
        /// <param name="index"></param>
        public void InsertLocalGameInfo(GameInfo game, int index = 0)
        {
            // The index defaults to 0, so inserted games go to the front; the list is saved and
            // re-paged after each insert.
            LocalGameInfoSource.Insert(index, game);
            SaveLocalGames();
            Paging();
        }
        #endregion
        #region 移动本位置
        /// <summary>
        /// 移动本位置
        /// </summary>
        /// <param name="game"></param>
        /// <param name="newindex"></param>
        public void MoveLocalGameInfo(GameInfo game, int newindex = 0)
        {
            // The game is found by IndexOf on the displayed list and then shifted by Move; saving
            // afterwards makes this the order that SynchronizationLoadUserLocalGames restores.
            int gameindex = LocalGameInfoSource.IndexOf(game);
            LocalGameInfoSource.Move(gameindex, newindex);
            SaveLocalGames();
            Paging();
        }
        #endregion
        #region 删除本地游戏
        /// <summary>
        /// 删除本地游戏
        /// </summary>
        /// <param name="game"></param>
        public void DeleteLocalGameInfo(GameInfo game)
        {
            // IsExists is cleared even when the game was not listed. The file is rewritten only
            // when a matching entry existed, but the pages are always rebuilt.
            game.IsExists = false;
            if (LocalGameInfoSource.Any(x => x.ID == game.ID && x.Area == game.Area))
            {
                LocalGameInfoSource.Remove(game);
                SaveLocalGames();
            }
            Paging();
        }
        #endregion
        #endregion
        #region 计算本地游戏分页
        private void Paging()
        {
            if (LocalGameInfoSource.Any())
            {
                ObservableCollection<LocalPageMode> TempLocalPageSource = new ObservableCollection<LocalPageMode>();
                // Pages are built into a new collection and then swapped in whole, so the bound
                // pages change in one assignment.
                PageHelper<GameInfo> pageHelper = new PageHelper<GameInfo>(4, LocalGameInfoSource.ToList(), 0);
                // Adds one LocalPageMode per page, each with its own collection of that page's
                // games from PageGo(i).
                for (int i = 0; i < pageHelper.Pagecount; i++)
                {
                    TempLocalPageSource.Add(new LocalPageMode { CurrentPageSource = new ObservableCollection<GameInfo>(pageHelper.PageGo(i)) });
                }
                //DispatcherHelper.CheckBeginInvokeOnUI执行主线程任务
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    // On the UI thread this assignment runs at once; from another thread it is
                    // queued to the dispatcher.
                    this.LocalPageSource = TempLocalPageSource;
                });

                // Moves the selection to the last page when it points past the end or is -1: with
                // 2 pages and TabPageIndex 4, it becomes 1.
                if (LocalPageSource.Count - 1 < this.TabPageIndex || this.TabPageIndex == -1)
                {
                    this.TabPageIndex = LocalPageSource.Count - 1;
                }
            }
            else
            {
                // With no games, the page list is replaced by an empty one and TabPageIndex is
                // left as it is.
                LocalPageSource = new ObservableCollection<LocalPageMode>();
            }
        }
        #endregion
    }
}
