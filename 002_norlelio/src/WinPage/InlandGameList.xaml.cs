/*
 * Lists inland games with keyword search and a feedback action. On load it clears the keyword and
 * fills the shared inland list from GameListInfo.SelectGame with an empty keyword. The keyword
 * command reruns the same query with the current keyword. Each result is wrapped in a new
 * ObservableCollection and assigned to UserGamesInfo.InlandGameList, replacing the collection
 * rather than editing it.
 */
namespace norlelio.WinPage
{
    using System.Windows.Controls;
    using System.Windows;
    using GalaSoft.MvvmLight.Command;
    using System.Windows.Input;

    using norlelio.ViewModel;
    using briredor.BLL.Mode;
    using briredor.Tools;

    /// <summary>
    /// InlandGameList.xaml 的交互逻辑
    /// </summary>
    public partial class InlandGameList : Page
    {
        public static readonly DependencyProperty GameKeywordProperty = DependencyProperty.Register("GameKeyword", typeof(string), typeof(InlandGameList), new PropertyMetadata(""));
        /// <summary>
        /// 搜索游戏关键字
        /// </summary>
        public string GameKeyword
        {
            get { return (string)GetValue(GameKeywordProperty); }
            set { SetValue(GameKeywordProperty, value); }
        }
        public InlandGameList()
        {
            // The command is set before InitializeComponent so the markup binding finds it already
            // in place.
            this.CommandBindings.Add(new CommandBinding((GameKeywordChangedCommand = new RelayCommand<object>(this.KeywordChanged))));
            // This overwrites the static CustomCommands.FeedBackGameCommand, so the most recently
            // constructed page's handler is the one that runs.
            this.CommandBindings.Add(new CommandBinding((norlelio.UI.Command.CustomCommands.FeedBackGameCommand = new RelayCommand<object>(this.FeedBackGameAdd))));
            this.InitializeComponent();
            Loaded += this.InlandGameList_Loaded;
            Unloaded += this.InlandGameList_Unloaded;
        }

        /// <summary>
        /// 游戏反馈
        /// </summary>
        /// <param name="target">目标游戏</param>
        private void FeedBackGameAdd(object target)
        {
            // Each call gets a new UserFeedBackViewModel, so no earlier feedback input carries
            // over.
            WindowManagementHelper.WinShow<FeedbackWin>(Windows.WindowsResources.FeedbackWin, Windows.WindowsResources.AccelerMain, false, new UserFeedBackViewModel { GameFeedBack = true });
        }

        private void InlandGameList_Unloaded(object sender, RoutedEventArgs e)
        {
            // Each time the page leaves the tree, MemoryHepler.FlushMemory is asked to flush
            // memory.
            briredor.Tools.MemoryHepler.FlushMemory();
        }

        private void InlandGameList_Loaded(object sender, RoutedEventArgs e)
        {
            // The keyword is reset on every load, so a revisit starts with an empty search.
            GameKeyword = string.Empty;
            // This is the same query as KeywordChanged, but with an empty keyword.
            var list = ViewModelLocator.GameListInfo.SelectGame(NetworkArea.Inland, false, null, null, "");
            ViewModelLocator.UserGamesInfo.InlandGameList = new System.Collections.ObjectModel.ObservableCollection<briredor.BLL.Mode.GameInfo>(list);
        }

        /// <summary>
        /// 搜索条件变化
        /// </summary>
        /// <param name="item">源</param>
        private void KeywordChanged(object item)
        {
            // The keyword comes from the GameKeyword property; the command parameter item is not
            // used.
            var list = ViewModelLocator.GameListInfo.SelectGame(NetworkArea.Inland, false, null, null, GameKeyword);
            ViewModelLocator.UserGamesInfo.InlandGameList = new System.Collections.ObjectModel.ObservableCollection<briredor.BLL.Mode.GameInfo>(list);
        }

        /// <summary>
        /// 游戏关键字变化
        /// </summary>
        public RelayCommand<object> GameKeywordChangedCommand { get; set; }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
