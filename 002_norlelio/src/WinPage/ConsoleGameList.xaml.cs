/*
 * Fills the shared UserGamesInfo.ConsoleGameList from GameListInfo.SelectGame for the foreign
 * area, filtered by GameKeyword. It runs once when the page loads and again each time
 * GameKeywordChangedCommand runs.
 */
namespace norlelio.WinPage
{
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using GalaSoft.MvvmLight.Command;
    using briredor.BLL.Mode;
    using norlelio.ViewModel;

    /// <summary>
    /// The console games of the foreign catalogue, searched by name.
    /// </summary>
    public partial class ConsoleGameList : Page
    {
        public static readonly DependencyProperty GameKeywordProperty = DependencyProperty.Register("GameKeyword", typeof(string), typeof(ConsoleGameList), new PropertyMetadata(""));

        public string GameKeyword
        {
            get { return (string)GetValue(GameKeywordProperty); }
            set { SetValue(GameKeywordProperty, value); }
        }

        public RelayCommand<object> GameKeywordChangedCommand { get; set; }

        public ConsoleGameList()
        {
            // The command is created and stored in GameKeywordChangedCommand before
            // InitializeComponent runs, so it already exists while the markup is built. It is also
            // added to the page's command bindings.
            this.CommandBindings.Add(new CommandBinding(GameKeywordChangedCommand = new RelayCommand<object>(KeywordChanged)));
            InitializeComponent();
            Loaded += ConsoleGameList_Loaded;
        }

        private void ConsoleGameList_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires each time the page enters the tree, so showing the page again clears
            // any earlier search and reloads the full console list.
            GameKeyword = string.Empty;
            KeywordChanged(null);
        }

        private void KeywordChanged(object item)
        {
            // The command's argument is ignored. Every call builds a new collection and replaces
            // the old one instead of editing it.
            ViewModelLocator.UserGamesInfo.ConsoleGameList = new ObservableCollection<GameInfo>(ViewModelLocator.GameListInfo.SelectGame(NetworkArea.Foreign, true, null, null, GameKeyword));
        }
    }
}
