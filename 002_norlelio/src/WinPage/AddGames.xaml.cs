/*
 * Code-behind for a page whose default button opens the login window when the user is not logged
 * in, and otherwise switches the main view to the all-games tab.
 */
using System.Windows;
using System.Windows.Controls;

namespace norlelio.WinPage
{
    /// <summary>
    /// AddGame.xaml 的交互逻辑
    /// </summary>
    public partial class AddGame : Page
    {
        public AddGame()
        {

            InitializeComponent();
        }

        private void DefaultButton_Click(object sender, RoutedEventArgs e)
        {
            // The login state is read on each click, so a user who logs in afterwards gets the tab
            // switch on the next click.
            if (ViewModel.ViewModelLocator.UserLogInfo.LoginState== LocalModel.LoginStatus.UnLogin)
            {
                briredor.Tools.WindowManagementHelper.WinShow<UI.Windows.Login>(
               Windows.WindowsResources.LoginWin,
               Windows.WindowsResources.AccelerMain,true);
            }
            else
            {
                ViewModel.ViewModelLocator.AccelerMain.SetTabPage("allgame");
            }

       
        }
    }
}
