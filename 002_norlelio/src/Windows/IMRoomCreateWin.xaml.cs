/*
 * Code-behind for a room creation window. It creates its own IMCreateRoomViewModel as data context
 * and grows the window from 440 to 488 units while a grid is visible. It also toggles whether a
 * password box shows its text when the box's side button is clicked.
 */
using norlelio.UI.Windows;
using norlelio.ViewModel;
using System.Windows;

namespace norlelio.Windows
{
    /// <summary>
    /// IMRoomCreateWin.xaml 的交互逻辑
    /// </summary>
    public partial class IMRoomCreateWin : WindowBase
    {
        public IMRoomCreateWin()
        {
            InitializeComponent();
            this.DataContext = new IMCreateRoomViewModel();
        }

        private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The extra 48 units make room for the grid while it is visible.
            if ((bool)e.NewValue)
                this.Height = 488;
            else
                this.Height = 440;

        }

        private void MarkPasswordBox_SubButtonClick(object sender, RoutedEventArgs e)
        {
            if (pass_text.PasswordTextVisibility == Visibility.Visible)
            {
                pass_text.PasswordTextVisibility = Visibility.Collapsed;
            }
            else
            {
                pass_text.PasswordTextVisibility = Visibility.Visible;
            }
        }
    }
}
