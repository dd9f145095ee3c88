/*
 * Shows the user's info, refreshing it on every load before binding it, and opens the purchase
 * window from a recharge command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using norlelio.ViewModel;
using norlelio.Windows;
using briredor.Tools;

namespace norlelio.WinPage
{
    /// <summary>
    /// UserInfoPage.xaml 的交互逻辑
    /// </summary>
    public partial class UserInfoPage : Page
    {
        public UserInfoPage()
        {
            // The command binding is added before InitializeComponent so that XAML bindings can
            // reach PurhaseClickCommand as soon as the page is built.
            this.CommandBindings.Add(new CommandBinding(this.PurhaseClickCommand = new RelayCommand(PurhaseClick)));
            this.InitializeComponent();
            this.Loaded += UserInfoPage_Loaded;
        }

        private void UserInfoPage_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModelLocator.UserLogInfo.UpdateUserInfo();

            this.DataContext = ViewModelLocator.UserLogInfo.UserInfo;
        }

        /// <summary>
        /// 点击充值按钮
        /// </summary>
        public RelayCommand PurhaseClickCommand { get; set; }
        public void PurhaseClick()
        {
            // CheckUserInfo(true) must pass first, and when it returns false nothing opens;
            // otherwise the purchase window is shown over the main accelerator window.
            if (!ViewModelLocator.UserLogInfo.CheckUserInfo(true)) return;
            WindowManagementHelper.WinShow<PayWin>(WindowsResources.PurchaseWin, WindowsResources.AccelerMain, true, null);
        }
    }
}
