/*
 * Shared-room message control whose JoinRoomCommand enters the room carried as its DataContext,
 * through the current room view model.
 */
using norlelio.ViewModel;
using briredor.Model;
using System.Windows.Controls;

namespace norlelio.UI.CustomControl
{
    /// <summary>
    /// UserShareRoom.xaml 的交互逻辑
    /// </summary>
    public partial class UserShareRoom : UserControl
    {
        /// <summary>
        /// 加入房间按钮命令
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand JoinRoomCommand { get; set; }
        public UserShareRoom()
        {
            JoinRoomCommand = new GalaSoft.MvvmLight.Command.RelayCommand(JoinRoom);
            InitializeComponent();
        }

        /// <summary>
        /// 进入房间
        /// </summary>
        private void JoinRoom()
        {
            // The as-cast yields null for a DataContext that is not an IMRoom, and that null is
            // passed on to EnterIntoRoom.
            IMRoom room = this.DataContext as IMRoom;
            ViewModelLocator.CurrentRoom.EnterIntoRoom(room);
        }
    }
}
