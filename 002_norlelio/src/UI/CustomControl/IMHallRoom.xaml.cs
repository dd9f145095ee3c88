using briredor.Model;
using System.Windows;
using System.Windows.Controls;
using norlelio.ViewModel;
using Microsoft.Win32;
using briredor.Tools;

namespace norlelio.UI.CustomControl
{
    /// <summary>
    /// IMHallRoom.xaml 的交互逻辑
    /// </summary>
    public partial class IMHallRoom : UserControl
    {
        /// <summary>
        /// 加入按钮可见性
        /// </summary>
        public Visibility JoinButton
        {
            // Defaults to Visible.
            get { return (Visibility)GetValue(JoinButtonProperty); }
            set { SetValue(JoinButtonProperty, value); }
        }

        // Using a DependencyProperty as the backing store for JoinButton.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty JoinButtonProperty =
            DependencyProperty.Register("JoinButton", typeof(Visibility), typeof(IMHallRoom), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// 加入房间按钮命令
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand JoinRoomCommand { get; set; }
        public IMHallRoom()
        {
            // Created before InitializeComponent because the property raises no change notice.
            JoinRoomCommand = new GalaSoft.MvvmLight.Command.RelayCommand(JoinRoom);
            InitializeComponent();
        }
        /// <summary>
        /// 进入房间
        /// </summary>
        private void JoinRoom()
        {
            // The as-cast passes null to EnterIntoRoom when DataContext is not an IMRoom.
            ViewModelLocator.CurrentRoom.EnterIntoRoom(DataContext as IMRoom);
        }
    }
}
