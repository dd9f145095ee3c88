/*
 * Displays the user's game list from a shared view model, pages it with the mouse wheel and resets
 * the tab page index to 0 on each load. Commands are added as command bindings before
 * InitializeComponent, so they exist when the XAML is built. Wheel paging is ignored while
 * acceleration is starting, checking or running. It is also wrapped in a helper keyed on
 * "PageCommand".
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using norlelio.BLL.Model;
using norlelio.ViewModel;
using briredor.Tools;

namespace norlelio.WinPage
{
    /// <summary>
    /// UserGameList.xaml 的交互逻辑
    /// </summary>
    public partial class UserGameList : Page
    {
        public UserGameList()
        {
            this.CommandBindings.Add(new CommandBinding(this.SelectedCommand = new RelayCommand<object>(Selected)));
            this.CommandBindings.Add(new CommandBinding(this.MouseWheelCommand = new RelayCommand<MouseWheelEventArgs>(UserGameListMouseWheel)));

            this.InitializeComponent();
            this.Unloaded += new RoutedEventHandler(this.UserGameList_Unloaded);
            this.Loaded += UserGameList_Loaded;
        }

        private void UserGameListMouseWheel(MouseWheelEventArgs e)
        {
            if (ViewModelLocator.LocalNode.AccelerateState == AccelerateStatus.STARTING
                  || ViewModelLocator.LocalNode.AccelerateState == AccelerateStatus.Checking
                  || ViewModelLocator.LocalNode.AccelerateState == AccelerateStatus.RUNNING)
            {
                return;
            }

            // If the helper returns true for the "PageCommand" key, this scroll is dropped;
            // otherwise the same key is released after paging below.
            if (MutexHelper.SingletonPattern("PageCommand"))
                return;
            // A positive Delta (wheel turned away from the user) pages up; zero or a negative
            // Delta pages down.
            if (e.Delta > 0)
            {
                ViewModelLocator.UserGamesInfo.PageUpCommand.Execute(null);
            }
            else
            {
                ViewModelLocator.UserGamesInfo.PageDownCommand.Execute(null);
            }
            MutexHelper.UnloadSingletonPattern("PageCommand");
        }

        public RelayCommand<object> SelectedCommand { get; set; }
        public RelayCommand<MouseWheelEventArgs> MouseWheelCommand { get; set; }


        private void Selected(object sender)
        {
            var tabControl = sender as TabControl;
            // A SelectedIndex of -1 (nothing selected) is forced back to 0, the first tab;
            // positive indexes are left alone.
            if (tabControl.SelectedIndex <= 0)
                tabControl.SelectedIndex = 0;
        }

        private void UserGameList_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = ViewModelLocator.UserGamesInfo;
            ViewModelLocator.UserGamesInfo.TabPageIndex = 0;
        }

        private void UserGameList_Unloaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
