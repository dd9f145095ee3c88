/*
 * Member entry in a hall's user list whose context-menu item removes that user from the current
 * hall's group. The handle button opens the menu. The removal result arrives in a callback that
 * shows success or the error code and description.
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
    /// HallUserInfo.xaml 的交互逻辑
    /// </summary>
    public partial class HallUserInfo : UserControl
    {

        public HallUserInfo()
        {
            InitializeComponent();
        }

        private void MenuItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IMLocalUserInfo userinfo = DataContext as IMLocalUserInfo;
            // Sends a one-element list holding the bound user's ID and the current hall's room ID,
            // with true as the flag where the room entries pass false.
            ViewModelLocator.IMAudio.GroupDeleteMember(new List<string>() { userinfo.User_ID },
                ViewModelLocator.CurrentHall.CurrentHallInfo.Im_Roomid, true, delegate (TIMSDK.Model.IMGroupDeleteMemberResult dm)
                {
                    // Code 0 counts as success; any other code is shown with the SDK's
                    // description.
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
        }

        private void Handle_button_Click(object sender, RoutedEventArgs e)
        {
            // Setting IsOpen in code lets a left click show the menu, which otherwise opens on
            // right click.
            handle_button.ContextMenu.IsOpen = true;
        }
    }
}
