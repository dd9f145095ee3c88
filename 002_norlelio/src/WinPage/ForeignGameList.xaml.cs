/*
 * Shows foreign-area games and switches the list by keyword search, by category tag, or by a
 * platform picked from a context menu. Every path calls ViewModelLocator.GameListInfo.SelectGame
 * with NetworkArea.Foreign, wraps the result in a new ObservableCollection and assigns it to
 * ViewModelLocator.UserGamesInfo.ForeignGameList, which lives in the shared view model rather than
 * in the page. SelectedGames is reset to false before a query and set true only when the new list
 * is non-empty. On Loaded the keyword is cleared, and the selected category is queried again only
 * when the shared list is empty.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using norlelio.ViewModel;
using GalaSoft.MvvmLight.Command;
using System.Collections.ObjectModel;
using norlelio.Windows;
using norlelio.UI.ListBox;
using norlelio.UI.Command;
using norlelio.UI.RadioButton;

namespace norlelio.WinPage
{
    /// <summary>
    /// ForeignGameList.xaml 的交互逻辑
    /// </summary>
    public partial class ForeignGameList : Page
    {
        public static readonly DependencyProperty GameKeywordProperty = DependencyProperty.Register(
              "GameKeyword", typeof(string), typeof(ForeignGameList), new PropertyMetadata("")
           );
        /// <summary>
        /// The initial tag text is 热门游戏 until a category or platform is chosen.
        /// </summary>
        public static readonly DependencyProperty GameTagProperty = DependencyProperty.Register(
              "GameTag", typeof(string), typeof(ForeignGameList), new PropertyMetadata("热门游戏")
           );
        /// <summary>
        /// True only after the latest query returned at least one game. Each query resets it first.
        /// </summary>
        public static readonly DependencyProperty SelectedGamesProperty = DependencyProperty.Register(
             "SelectedGames", typeof(bool), typeof(ForeignGameList), new PropertyMetadata(false)
          );
        public string GameKeyword
        {
            get { return (string)this.GetValue(GameKeywordProperty); }
            set { this.SetValue(GameKeywordProperty, value); }
        }
        public string GameTag
        {
            get { return (string)this.GetValue(GameTagProperty); }
            set { this.SetValue(GameTagProperty, value); }
        }
        public bool SelectedGames
        {
            get { return (bool)this.GetValue(SelectedGamesProperty); }
            set { this.SetValue(SelectedGamesProperty, value); }
        }
        /// <summary>
        /// 游戏搜索关键词发送改变动作
        /// </summary>
        public RelayCommand<object> GameKeywordChangedCommand
        {
            get;
            set;
        }
        /// <summary>
        /// 游戏分类列表框加载完成绑定动作
        /// </summary>
        public RelayCommand<RoutedEventArgs> GameTypeListBoxLoadedCommand
        {
            get;
            set;
        }
        /// <summary>
        /// 游戏分类列表框被选中动作绑定
        /// </summary>
        public RelayCommand<object> SelectGameTagTypeCommand { get; set; }
        public ForeignGameList()
        {

            // The assignment inside each CommandBinding both stores the RelayCommand in its
            // property and registers it. This runs before InitializeComponent, so bindings built
            // from the XAML read non-null commands. The two CustomCommands members are overwritten
            // by every new page instance.
            this.CommandBindings.Add(new System.Windows.Input.CommandBinding(
                 SelectGameTagTypeCommand = new RelayCommand<object>(SelectChanged)
                 ));
            this.CommandBindings.Add(new System.Windows.Input.CommandBinding(
               CustomCommands.PlatformMenuItemCommand = new RelayCommand<object>(PlatformMenuItem)
               ));
            this.CommandBindings.Add(new System.Windows.Input.CommandBinding(
                  GameKeywordChangedCommand = new RelayCommand<object>(KeywordChanged)
                  ));
            this.CommandBindings.Add(new System.Windows.Input.CommandBinding(
                GameTypeListBoxLoadedCommand = new RelayCommand<RoutedEventArgs>(GameTypeListBoxLoaded)
                ));

            this.CommandBindings.Add(new System.Windows.Input.CommandBinding(
                CustomCommands.FeedBackGameCommand = new RelayCommand<object>(FeedBackGameAdd)
                ));
            InitializeComponent();
            this.Loaded += ForeignGameList_Loaded;
            this.Unloaded += ForeignGameList_Unloaded;

        }
        /// <summary>
        /// 添加游戏
        /// </summary>
        /// <param name="target"></param>
        private void FeedBackGameAdd(object target)
        {
            // Opens the feedback window with a view model flagged GameFeedBack = true.
            briredor.Tools.WindowManagementHelper.WinShow<FeedbackWin>(WindowsResources.FeedbackWin, WindowsResources.AccelerMain, false, new ViewModel.UserFeedBackViewModel { GameFeedBack = true });

        }
        #region 游戏分类切换相关
        /// <summary>
        /// 根据关键词检索游戏
        /// </summary>
        /// <param name="item"></param>
        private void KeywordChanged(object item)
        {
            this.SelectedGames = false;
            // A blank or whitespace keyword leaves the current list in place, while SelectedGames
            // stays false.
            if (!string.IsNullOrWhiteSpace(this.GameKeyword))
            {
                ObservableCollection<briredor.BLL.Mode.GameInfo> list = new ObservableCollection<briredor.BLL.Mode.GameInfo>
                        (
                         ViewModelLocator.GameListInfo.SelectGame(briredor.BLL.Mode.NetworkArea.Foreign, false, null, null, this.GameKeyword)
                         );
                if (list.Count > 0)
                {
                    this.SelectedGames = true;
                }
                // Assigned even when empty, so a keyword with no match shows an empty list.
                ViewModelLocator.UserGamesInfo.ForeignGameList = list;
            }
        }
        /// <summary>
        /// Holds the last platform button that opened the menu, so SelectChanged can rebuild that
        /// platform query later.
        /// </summary>
        UnderlineRadioButton platformbutton { get; set; }
        /// <summary>
        /// Handles two senders. An UnderlineRadioButton opens the shared GamePlatform context menu
        /// below itself, and a MenuItem from that menu runs the platform query.
        /// </summary>
        private void PlatformMenuItem(Object item)
        {
            if (item != null)
            {
                if (item is UnderlineRadioButton)
                {
                    UnderlineRadioButton button = item as UnderlineRadioButton;
                    // Reacts only to buttons with content whose RadioBottonListItem ancestor is
                    // named "platform".
                    if (button.Content != null && ElementInquiry.GetParentObject<RadioBottonListItem>(button).Name == "platform")
                    {
                        platformbutton = button;
                        button.IsChecked = true;
                        button.ContextMenu = Application.Current.Resources["GamePlatform"] as ContextMenu;
                        // The menu is 35 units wider than the button.
                        button.ContextMenu.Width = button.ActualWidth + 35;
                        button.ContextMenu.PlacementTarget = button;
                        button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                        button.ContextMenu.IsOpen = true;
                    }
                }
                if (item is MenuItem)
                {
                    MenuItem menu = item as MenuItem;
                    // The header text becomes both the displayed tag and the filter key. For
                    // example, "Battlenet" gives GameTag "Battlenet" and GameType {"blizzard"}.
                    SelectChanged(new RadioBottonListItem() { TypeDes = menu.Header.ToString(), GameType = PlatformNameToKey(menu.Header.ToString()) });
                }

            }
        }
        /// <summary>
        ///  选中平台图标，选择平台游戏列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private string[] PlatformNameToKey(string input)
        {
            // Maps a platform display name to the key array passed to SelectGame. Any unlisted
            // name returns null, and SelectChanged then queries with a null game type.
            switch (input)
            {
                case "Steam":
                    return new string[] { "steam" };
                case "Origin":
                    return new string[] { "origin" };
                case "Ubisoft":
                    return new string[] { "ubisoft" };
                case "Battlenet":
                    return new string[] { "blizzard" };
                case "EpicGames":
                    return new string[] { "epic" };
                case "其它":
                    return new string[] { "other" };
                case "Nexon":
                    return new string[] { "nexon" };
                case "Microsoft":
                    return new string[] { "microsoft" };
                case "Rockstar":
                    return new string[] { "rockstar" };
                default:
                    return null;
            }
        }
        /// <summary>
        /// 切换游戏分类
        /// </summary>
        /// <param name="item"></param>
        private void SelectChanged(object item)
        {
            this.SelectedGames = false;
            if (item != null)
            {
                RadioBottonListItem radioitem = item as RadioBottonListItem;
                // Selecting the "平台" item itself rebuilds a query from the remembered platform
                // button only when the shared list is empty. Otherwise it returns early, keeping
                // the current list while SelectedGames stays false.
                if (radioitem.Content != null && radioitem.Content.ToString() == "平台")
                {
                    if (ViewModelLocator.UserGamesInfo.ForeignGameList.Count == 0)
                    {
                        radioitem = new RadioBottonListItem()
                        {
                            Content = platformbutton.Content,
                            GameType = PlatformNameToKey(platformbutton.Content.ToString())
                        };
                    }
                    else
                    {
                        return;
                    }
                }
                // TypeDes wins when set, as on the menu path. The rebuilt platform item has no
                // TypeDes, so its Content text becomes the tag.
                this.GameTag = radioitem.TypeDes?? radioitem.Content.ToString();
                if (radioitem != null)
                {
                    ObservableCollection<briredor.BLL.Mode.GameInfo> list =
                        new ObservableCollection<briredor.BLL.Mode.GameInfo>
                        (
                         ViewModelLocator.GameListInfo.SelectGame(briredor.BLL.Mode.NetworkArea.Foreign, false, radioitem.GameType as string[], null, "")
                         );
                    // As in KeywordChanged, an empty result is still assigned.
                    if (list?.Count > 0)
                    {
                        this.SelectedGames = true;
                    }
                    ViewModelLocator.UserGamesInfo.ForeignGameList = list;
                }
            }
        }
        private void GameTypeListBoxLoaded(RoutedEventArgs e)
        {
            if ((e.Source as System.Windows.Controls.ListBox).SelectedItem != null)
            {
                // If the shared list is null, ?.Count yields null, which is not equal to 0, so no
                // query runs. An existing non-empty list is kept without re-querying.
                if (ViewModelLocator.UserGamesInfo.ForeignGameList?.Count == 0)
                {
                    SelectChanged((e.Source as System.Windows.Controls.ListBox).SelectedItem);
                }
            }
        }

        private void ForeignGameList_Loaded(object sender, RoutedEventArgs e)
        {
            this.GameKeyword = string.Empty;
            // Reuses the list-box handler by building RoutedEventArgs whose Source is
            // GameSelelctType, so the handler reads that control's SelectedItem.
            GameTypeListBoxLoaded(new RoutedEventArgs(LoadedEvent, GameSelelctType));
        }

        private void ForeignGameList_Unloaded(object sender, RoutedEventArgs e)
        {

        }
        #endregion
    }
}
