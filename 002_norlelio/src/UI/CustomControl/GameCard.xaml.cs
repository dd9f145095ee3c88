using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using briredor.BLL.Mode;
using briredor.Tools;
using norlelio.UI.Command;
using norlelio.ViewModel;
using norlelio.Windows;

namespace norlelio.UI.CustomControl
{
    /// <summary>
    /// A game of the user's own list (its DataContext): opens the node choice for it, its path
    /// setting or, while it is live, its live; or deletes it.
    /// </summary>
    public partial class GameCard : UserControl
    {
        public GameCard()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The game becomes the one of the node choice, and this card the one the choice starts.
        /// </summary>
        private void Acceler_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is GameInfo game))
                return;
            var node = ViewModelLocator.LocalNode;
            node.Initialization();
            node.CurrentGameCard = this;
            node.SelectGamenNodeSource.GameInfo = game;
            WindowManagementHelper.WinShow<SelectNodeWinNew>(WindowsResources.SelectNodeWin, WindowsResources.AccelerMain, true, node);
        }

        private void Path_Click(object sender, RoutedEventArgs e)
        {
            WindowManagementHelper.WinShow<GamePathSetWin>(WindowsResources.GamePathSetWin, WindowsResources.AccelerMain, true, DataContext);
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            CustomCommands.DeleteCardCommand?.Execute(DataContext);
        }

        /// <summary>
        /// The live's link, from the lives GameLiveViewModel fetched, opens in the browser.
        /// </summary>
        private void Live_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is GameInfo game))
                return;
            Process.Start(new ProcessStartInfo(ViewModelLocator.GameLive.GetGameLiveInfo(game.ID).Link));
        }
    }
}
