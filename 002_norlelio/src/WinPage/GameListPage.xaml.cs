/*
 * Hosts three game-list pages (foreign, console and inland) and exposes them as dependency
 * properties for the markup to bind. Each time the page loads, it empties the three shared game
 * lists in ViewModelLocator.UserGamesInfo. It then creates each child page only on the first load
 * and reuses the cached instance after that. Clicking the page moves keyboard focus onto it.
 */
namespace norlelio.WinPage
{
    using System.Windows.Controls;
    using System.Windows;
    using System.Collections.Generic;
    using norlelio.ViewModel;
    using System.Windows.Input;

    /// <summary>
    /// GameListPage.xaml 的交互逻辑
    /// </summary>
    public partial class GameListPage : Page
    {
        /* 加速器游戏列表页面 */

        private readonly Dictionary<string, Page> AccelerGameListPages = new Dictionary<string, Page>();

        /// <summary>
        /// 国外游戏
        /// </summary>
        public Page ForeignGamePage
        {
            get { return (Page)GetValue(ForeignGamePageProperty); }
            set { SetValue(ForeignGamePageProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ForeignGamePage.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ForeignGamePageProperty =
            DependencyProperty.Register("ForeignGamePage", typeof(Page), typeof(GameListPage), new PropertyMetadata());

        /// <summary>
        /// 端游游戏
        /// </summary>
        public Page ConsoleGamePage
        {
            get { return (Page)GetValue(ConsoleGamePageProperty); }
            set { SetValue(ConsoleGamePageProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ConsoleGamePage.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ConsoleGamePageProperty =
            DependencyProperty.Register("ConsoleGamePage", typeof(Page), typeof(GameListPage), new PropertyMetadata());

        /// <summary>
        /// 国内游戏
        /// </summary>
        public Page InlandGamePage
        {
            get { return (Page)GetValue(InlandGamePageProperty); }
            set { SetValue(InlandGamePageProperty, value); }
        }

        // Using a DependencyProperty as the backing store for InlandGamePage.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty InlandGamePageProperty =
            DependencyProperty.Register("InlandGamePage", typeof(Page), typeof(GameListPage), new PropertyMetadata());

        public GameListPage()
        {
            this.InitializeComponent();
            Loaded += GameList_Loaded;
        }

        /// <summary>
        /// Loaded can run again when the page is shown again. The lists are emptied on every load,
        /// but the child pages are built only once per GameListPage instance.
        /// </summary>
        private void GameList_Loaded(object sender, RoutedEventArgs e)
        {
            // Emptying the lists here means each child page starts from nothing. The inland page,
            // for example, refills its own list in its Loaded handler.
            ViewModelLocator.UserGamesInfo.ForeignGameList.Clear(); 
            ViewModelLocator.UserGamesInfo.InlandGameList.Clear(); 
            ViewModelLocator.UserGamesInfo.ConsoleGameList.Clear(); 
            // The ContainsKey guards are needed because Dictionary.Add throws ArgumentException on
            // a duplicate key, which would happen on the second load.
            if (!this.AccelerGameListPages.ContainsKey("ForeignGamePage"))
            {
                this.AccelerGameListPages.Add("ForeignGamePage", new ForeignGameList());
            }
            if (!this.AccelerGameListPages.ContainsKey("ConsoleGamePage"))
            {
                this.AccelerGameListPages.Add("ConsoleGamePage", new ConsoleGameList());
            }
            if (!this.AccelerGameListPages.ContainsKey("InlandGamePage"))
            {
                this.AccelerGameListPages.Add("InlandGamePage", new InlandGameList());
            }
            // The same cached instances are reassigned on every load, so the bound frames keep the
            // pages they already show.
            this.ForeignGamePage = this.AccelerGameListPages["ForeignGamePage"];
            this.InlandGamePage = this.AccelerGameListPages["InlandGamePage"];
            this.ConsoleGamePage = this.AccelerGameListPages["ConsoleGamePage"];
        }

        private void Page_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking empty space on the page moves focus to the page itself, which takes it away
            // from any input control. This works only if the page can take focus.
            Focus();
        }
    }
}
