/*
 * User-info page for viewing account details and running account actions. The constructor wires
 * six commands to handlers that bind a phone, toggle nickname hiding, open a web page, open
 * payment, show tasks and log out. On load, a background task fetches user info and tasks only
 * when none are cached, then sets the page's data context on the UI thread. On unload, another
 * background task refreshes the user info.
 */
namespace norlelio.WinPage
{
    using System.Windows.Controls;
    using System.Windows;
    using System.Windows.Input;

    using norlelio.Windows;
    using norlelio.ViewModel;

    using briredor.Tools;

    using GalaSoft.MvvmLight.Command;
    /// <summary>
    /// New_UserInfoPage.xaml 的交互逻辑
    /// </summary>
    public partial class New_UserInfoPage : Page
    {
        public New_UserInfoPage()
        {
            // Commands are created before InitializeComponent: these auto-properties raise no change
            // notification, so the markup must find them already set.
            this.CommandBindings.Add(new CommandBinding((PurhaseClickCommand = new RelayCommand(this.PurhaseClick))));
            this.CommandBindings.Add(new CommandBinding((UserLogOutClickCommand = new RelayCommand(this.UserLogOutClick))));
            this.CommandBindings.Add(new CommandBinding((UserTaskClickCommand = new RelayCommand(this.UserTaskClick))));
            this.CommandBindings.Add(new CommandBinding((AddUserInfoClickCommand = new RelayCommand(this.AddUserInfoClick))));
            this.CommandBindings.Add(new CommandBinding((this.UserHideNickNameClickCommand = new RelayCommand(this.UserHideNickNameClick))));
            this.CommandBindings.Add(new CommandBinding((BindingMobileCommand = new RelayCommand(BindingMoblie))));
            this.InitializeComponent();
            this.Loaded += this.UserInfoPage_Loaded;
            this.Unloaded += this.New_UserInfoPage_Unloaded;
        }

        private void New_UserInfoPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // The refresh runs on a pool thread and is not awaited, so the page can be gone before
            // it finishes. The result lands only in the view model.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                ViewModelLocator.UserLogInfo.UpdateUserInfo();
            });
        }

        /// <summary>
        /// 绑定手机号
        /// </summary>
        private void BindingMoblie()
        {
            // UserInfo must be non-null here. When a phone number is already present, the command
            // does nothing.
            if (string.IsNullOrEmpty(ViewModelLocator.UserLogInfo.UserInfo.Mobile))
            {
                WindowManagementHelper.WinShow<Windows.WeChatBindingWin>(WindowsResources.WeChatBindingWin, WindowsResources.AccelerMain);
            }
        }

        /// <summary>
        /// 隐藏用户头像
        /// </summary>
        private void UserHideNickNameClick()
        {
            // Each run flips the stored setting, so two clicks restore the original value.
            ViewModelLocator.SettingConfig.UserNickNameHide = !ViewModelLocator.SettingConfig.UserNickNameHide;
        }

        /// <summary>
        /// 用户信息加载
        /// </summary>
        /// <param name="sender">发送者</param>
        /// <param name="e">参数</param>
        private void UserInfoPage_Loaded(object sender, RoutedEventArgs e)
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                // Data is fetched only when no user info is cached, so later loads reuse what is
                // already there.
                if (ViewModelLocator.UserLogInfo.UserInfo == null)
                {
                    LogHepler.WriteLog("open user info get source", "log\\userinfo.log");
                    ViewModelLocator.UserLogInfo.UpdateUserInfo();
                    ViewModelLocator.UserTask.UpdateUserTasks();
                }
            }).ContinueWith((rest) =>
            {
                // The continuation runs whether the fetch succeeded or failed, and it runs off the
                // UI thread. CheckBeginInvokeOnUI moves the assignment onto the UI thread, where
                // DataContext must be set.
                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    // If the fetch left UserInfo null, the data context becomes null.
                    this.DataContext = ViewModelLocator.UserLogInfo.UserInfo;
                });
            });
        }

        /// <summary>
        /// 添加用户加速器
        /// </summary>
        public void AddUserInfoClick()
        {
            // Opens a fixed web address through the shell via Process.Start.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://account.example"));
        }

        /// <summary>
        /// 购买
        /// </summary>
        public void PurhaseClick()
        {
            // When the check fails, the method returns without opening the payment window.
            if (!ViewModelLocator.UserLogInfo.CheckUserInfo())
            {
                return;
            }
            WindowManagementHelper.WinShow<Windows.PayWin>(WindowsResources.PurchaseWin, WindowsResources.AccelerMain);
        }

        /// <summary>
        /// 任务查看
        /// </summary>
        public void UserTaskClick()
        {
            // Delegates to the view model's own command with a null parameter.
            ViewModelLocator.UserTask.UserTaskClickCommand.Execute(null);
        }

        /// <summary>
        /// 退出登录
        /// </summary>
        public void UserLogOutClick()
        {
            ViewModelLocator.UserLogInfo.LogOut(false, false);
        }

        /// <summary>
        /// 购买命令
        /// </summary>
        public RelayCommand PurhaseClickCommand { get; set; }

        /// <summary>
        /// 退出登录命令
        /// </summary>
        public RelayCommand UserLogOutClickCommand { get; set; }

        /// <summary>
        /// 任务查看
        /// </summary>
        public RelayCommand UserTaskClickCommand { get; set; }

        /// <summary>
        /// 增加用户信息
        /// </summary>
        public RelayCommand AddUserInfoClickCommand { get; set; }

        /// <summary>
        /// 隐藏用户头像
        /// </summary>
        public RelayCommand UserHideNickNameClickCommand { get; set; }

        /// <summary>
        /// 绑定手机号命令
        /// </summary>
        public RelayCommand BindingMobileCommand { get; set; }
    }
}
