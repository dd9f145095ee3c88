/*
 * Room card whose JoinRoomCommand enters the room bound as its DataContext through the current
 * room view model.
 */
using norlelio.ViewModel;
using briredor.Model;
using System.Windows.Controls;

namespace norlelio.UI.CustomControl
{
    /// <summary>
    /// RoomCard.xaml 的交互逻辑
    /// </summary>
    public partial class RoomCard : UserControl
    {
        /// <summary>
        /// 加入房间按钮命令
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand JoinRoomCommand { get; set; }
        public RoomCard()
        {
            JoinRoomCommand = new GalaSoft.MvvmLight.Command.RelayCommand(JoinRoom);
            InitializeComponent();
        }
        /// <summary>
        /// 进入房间
        /// </summary>
        private void JoinRoom()
        {
            // Direct cast: a DataContext of another type throws here instead of reaching
            // EnterIntoRoom.
            ViewModelLocator.CurrentRoom.EnterIntoRoom((IMRoom)DataContext);
        }
    }
}
