/*
 * Room member entry that lets the local user mute or unmute one user's audio and remove that user
 * from the room's group. UserLocalSound flips the bound model's CurrentSound flag and mirrors the
 * new state to the RTC manager. Removal uses the current room's ID.
 */
using norlelio.LocalModel;
using norlelio.ViewModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace norlelio.UI.CustomControl
{
    /// <summary>
    /// RoomUserInfo.xaml 的交互逻辑
    /// </summary>
    public partial class RoomUserInfo : UserControl
    {
        /// <summary>
        /// 本地静音
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand UserLocalSoundChangedCommand { get; set; }
        public RoomUserInfo()
        {
            InitializeComponent();
            UserLocalSoundChangedCommand = new GalaSoft.MvvmLight.Command.RelayCommand(UserLocalSound);
        }
        /// <summary>
        /// 本地静音
        /// </summary>
        private void UserLocalSound()
        {
            var model = this.DataContext as IMLocalUserInfo;
            // CurrentSound true means the user is heard. For example, true becomes false and
            // MuteUserAudio gets true; false becomes true and MuteUserAudio gets false.
            if (model.CurrentSound)
            {
                model.CurrentSound = false;

                ViewModelLocator.IMAudio.tRTCManger.MuteUserAudio(model.User_ID, true);
            }
            else
            {
                model.CurrentSound = true;
                ViewModelLocator.IMAudio.tRTCManger.MuteUserAudio(model.User_ID, false);
            }
        }

        private void Handle_button_Click(object sender, RoutedEventArgs e)
        {
            // Opening the menu in code lets a left click on the button show it.
            handle_button.ContextMenu.IsOpen = true;
        }

        private void MenuItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var userinfo = DataContext as IMLocalUserInfo;
            // The callback is empty, so nothing is shown whether removal succeeds or fails.
            ViewModelLocator.IMAudio.GroupDeleteMember(new List<string>() { userinfo.User_ID },
                ViewModelLocator.CurrentRoom.CurrentIMRoom.IM_RoomId, false, delegate (TIMSDK.Model.IMGroupDeleteMemberResult dm)
                {
                }
            );
        }
    }
}
