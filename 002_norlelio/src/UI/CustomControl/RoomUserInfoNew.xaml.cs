/*
 * Room member entry whose commands depend on whether the bound user is the logged-in user. For
 * oneself, the sound and mic commands run the current room view model's LocalSoundChangedCommand
 * and LocalMickChangedCommand. For others, the sound command mutes or unmutes that user through
 * the RTC manager based on CurrentSound, and the mic command does nothing. A context menu toggles
 * a per-user mic flag or removes the user from the room's group, then reports the result.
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
    /// RoomUserInfoNew.xaml 的交互逻辑
    /// </summary>
    public partial class RoomUserInfoNew : UserControl
    {
        /// <summary>
        /// 本地静音
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand UserLocalSoundChangedCommand { get; set; }
        /// <summary>
        /// 本地开启/关闭麦克
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand UserLocalMickChangedCommand { get; set; }
        public RoomUserInfoNew()
        {
            InitializeComponent();
            UserLocalSoundChangedCommand = new GalaSoft.MvvmLight.Command.RelayCommand(UserLocalSound);
            UserLocalMickChangedCommand = new GalaSoft.MvvmLight.Command.RelayCommand(UserLocalMick);
        }
        /// <summary>
        /// 本地开启/关闭麦克
        /// </summary>
        private void UserLocalMick()
        {
            // Only the local user's own mic is toggled here; for anyone else the command does
            // nothing.
            if ((this.DataContext as IMLocalUserInfo).User_ID == ViewModelLocator.IMAudio.IMUserInfo.IM_ID)
            {
                ViewModelLocator.CurrentRoom.LocalMickChangedCommand.Execute(null);
            }
        }
        /// <summary>
        /// 本地静音
        /// </summary>
        private void UserLocalSound()
        {
            var model = this.DataContext as IMLocalUserInfo;
            if (model.User_ID == ViewModelLocator.IMAudio.IMUserInfo.IM_ID)
            {
                ViewModelLocator.CurrentRoom.LocalSoundChangedCommand.Execute(null);
            }
            else
            {
                // CurrentSound is read but not changed here: true sends mute, false sends unmute.
                if (model.CurrentSound)
                {
                    ViewModelLocator.IMAudio.tRTCManger.MuteUserAudio(model.User_ID, true);
                }
                else
                {
                    ViewModelLocator.IMAudio.tRTCManger.MuteUserAudio(model.User_ID, false);
                }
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
            MenuItem menuitem = sender as MenuItem;
            // The menu item's Name picks the action; an item with any other name does nothing.
            switch (menuitem.Name)
            {
                case "mick":
                    // The mick item only flips the model's CurrentMick flag and relabels itself.
                    // For example, true becomes false and the header reads 解除禁言 (lift the mute);
                    // flipping back restores 禁言该用户 (mute this user).
                    userinfo.CurrentMick = !userinfo.CurrentMick;
                    menuitem.Header = userinfo.CurrentMick ? "禁言该用户" : "解除禁言";
                    break;
                case "remove":
                    // Removes the bound user from the current room's group, passing false as the
                    // flag where the hall entry passes true.
                    ViewModelLocator.IMAudio.GroupDeleteMember(new List<string>() { userinfo.User_ID },
                ViewModelLocator.CurrentRoom.CurrentIMRoom.IM_RoomId, false, delegate (TIMSDK.Model.IMGroupDeleteMemberResult dm)
                {
                    // Code 0 means success and names the removed user; otherwise the SDK code and
                    // description are shown.
                    if (dm.code == 0)
                    {
                        ViewModelLocator.IMAudio.ShowMessage("已将用户" + userinfo.User_Nick + "从房间移除。");
                    }
                    else
                    {
                        ViewModelLocator.IMAudio.ShowMessage(string.Format("移除失败code:{0}msg:{1}", dm.code, dm.desc));
                    }
                }
            );
                    break;
            }
        }
    }
}
