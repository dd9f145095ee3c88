/*
 * Drives a dialog that either creates a chat room in the current hall or sets the password of an
 * existing room, depending on RoomEnum. The bound properties raise change notifications through
 * Set. The create command sends one network request and reads its result code right after Fire
 * returns. On success it closes the dialog (and, when creating, refreshes the hall and enters the
 * new room). On failure it shows the server message in a message window over the dialog.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using briredor.Model;
using briredor.NetService;
using briredor.Tools;
using norlelio.BLL.NetService;
using norlelio.Windows;

namespace norlelio.ViewModel
{
    public class IMCreateRoomViewModel : ViewModelBase
    {
        // Title
        private string _IMRoomName;
        // Announcement
        private string _IMRoomAnnouncement;
        // 房间密码是否开启 
        private bool _IMRoomPasswordOpen = false;
        // RoomPassword
        private string _IMRoomPassword;

        /// <summary>
        /// Set raises PropertyChanged only when the new value differs from the stored one.
        /// </summary>
        public string IMRoomName { get => _IMRoomName; set { Set(() => IMRoomName, ref _IMRoomName, value); } }
        // 最大房间人数，缺省：10;
        private int _IMRoomMembersNum = 10;
        /// <summary>
        /// Sent as the member limit only when creating; the set-password request does not carry it.
        /// </summary>
        public int IMRoomMembersNum { get => _IMRoomMembersNum; set { Set(() => IMRoomMembersNum, ref _IMRoomMembersNum, value); } }
        public string IMRoomAnnouncement { get => _IMRoomAnnouncement; set { Set(() => IMRoomAnnouncement, ref _IMRoomAnnouncement, value); } }
        public bool IMRoomPasswordOpen { get => _IMRoomPasswordOpen; set { Set(() => IMRoomPasswordOpen, ref _IMRoomPasswordOpen, value); } }
        public string IMRoomPassword { get => _IMRoomPassword; set { Set(() => IMRoomPassword, ref _IMRoomPassword, value); } }
        // 创建房间/设置房间密码
        public CreateRoomEnum RoomEnum { get; set; }
        /// <summary>
        /// Read only by the set-password branch, so it must hold the target room's id before the
        /// command runs.
        /// </summary>
        public string Display_Id { get; set; }

        public RelayCommand CreateRoomCommand { get; set; }
        public RelayCommand CancelCreateRoomCommand { get; set; }

        public IMCreateRoomViewModel()
        {
            // The false argument makes the command keep only a weak reference to this view model
            // as the execute target.
            CreateRoomCommand = new RelayCommand(CreateRoom, false);
            CancelCreateRoomCommand = new RelayCommand(CancelCreateRoom, false);
        }

        /// <summary>
        /// 创建房间
        /// </summary>
        private void CreateRoom()
        {
            // The name is required only to create a room; setting a password on an existing room
            // does not send it.
            if (RoomEnum == CreateRoomEnum.create && string.IsNullOrWhiteSpace(IMRoomName))
            {
                ShowMessage("房间名不能为空，请填写您要创建的房间名。");
                return;
            }
            // Every RoomEnum value other than create takes the set-password branch.
            if (RoomEnum == CreateRoomEnum.create)
            {
                IMHall hall = ViewModelLocator.CurrentHall.CurrentHallInfo;
                // The password is sent only while IMRoomPasswordOpen is true; otherwise an empty
                // string goes out, so text typed with the switch off is dropped.
                NetIMRoomCreate netRoomCreate = new NetIMRoomCreate(ViewModelLocator.UserLogInfo.UserInfo.Token, hall.ID, IMRoomMembersNum, IMRoomName, IMRoomAnnouncement, IMRoomPasswordOpen ? IMRoomPassword : string.Empty);
                netRoomCreate.Fire();
                if (netRoomCreate.Code.Value == EnumHttpCode.OK)
                {
                    // The hall is refreshed before entering the room, and the room is entered with
                    // the room info returned by the create response.
                    WindowManagementHelper.WinClose(WindowsResources.IMRoomCreateWin);
                    ViewModelLocator.CurrentHall.CurrentHallChanged();
                    ViewModelLocator.CurrentRoom.EnterIntoRoom(netRoomCreate.IMRommInfo);
                }
                else ShowMessage(netRoomCreate.Message);
            }
            else
            {
                NetIMSetPass netSetPass = new NetIMSetPass(ViewModelLocator.UserLogInfo.UserInfo.Token, Display_Id, IMRoomPasswordOpen ? IMRoomPassword : string.Empty);
                netSetPass.Fire();
                if (netSetPass.Code.Value == EnumHttpCode.OK)
                    WindowManagementHelper.WinClose(WindowsResources.IMRoomCreateWin);
                else ShowMessage(netSetPass.Message);
            }
        }

        private void ShowMessage(string msg)
        {
            // Runs the action directly on the UI thread or posts it there, so ShowMessage can be
            // called from any thread.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                WindowManagementHelper.WinShow<MessageWin>(WindowsResources.MessageWin, WindowsResources.IMRoomCreateWin, true, new MessageWinViewModel() { Message = msg, IsCancel = false });
            });
        }
        /// <summary>
        /// 取消创建房间
        /// </summary>
        private void CancelCreateRoom()
        {
            // Sends no request; values already entered stay in this view model.
            WindowManagementHelper.WinClose(WindowsResources.IMRoomCreateWin);
        }
    }
}
