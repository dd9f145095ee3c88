/*
 * Code-behind for a page that, once loaded, initializes the shared personal-info view model on a
 * background task and then binds it as the page's data context on the UI thread. Its command
 * navigates to the user info page.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;

namespace norlelio.WinPage
{
    /// <summary>
    /// AddUserInfoPage.xaml 的交互逻辑
    /// </summary>
    public partial class AddUserInfoPage : Page
    {
        public RelayCommand UserInfoClickCommand { get; set; }
        public AddUserInfoPage()
        {
            // The command is stored in the public property and also registered as a command
            // binding on the page.
            this.CommandBindings.Add(new CommandBinding(UserInfoClickCommand = new RelayCommand(UserInfoClick,false)));
            InitializeComponent();
            this.Loaded += AddUserInfoPage_Loaded;
        }

        private void AddUserInfoPage_Loaded(object sender, RoutedEventArgs e)
        {
            Task.Factory.StartNew(() =>
            {
                ViewModel.ViewModelLocator.UserPersonalInfo.Init();
            }).ContinueWith(r =>
            {
                // The continuation runs on a pool thread, so DataContext is set through the UI
                // dispatcher; it runs even if Init threw, because no continuation condition is
                // given.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {

                        this.DataContext = ViewModel.ViewModelLocator.UserPersonalInfo;
                });
            });
        }

        private void UserInfoClick()
        {
            ViewModel.ViewModelLocator.UserInfoContent.GoPageCommand.Execute("UserInfo");
        }
    }
}
