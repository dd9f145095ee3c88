/*
 * Code-behind for a room thumbnail view; it only loads its XAML and adds no behavior of its own.
 */
using norlelio.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace norlelio.UI.CustomControl
{
    /// <summary>
    /// UserImRoomThumbnail.xaml 的交互逻辑
    /// </summary>
    public partial class UserImRoomThumbnail : UserControl
    {
        public UserImRoomThumbnail()
        {
            InitializeComponent();
        }
    }
}
