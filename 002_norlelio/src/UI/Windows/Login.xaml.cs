/*
 * Runs the login window: it hosts a password page and a WeChat page as swappable URI sources, and
 * either one can be swapped for the register page. On Loaded it subscribes to LoginPageResult
 * messages under three tokens ("passwordloginpage", "wechatloginpage", "registerpage"), and
 * Unloaded removes those subscriptions again. Any successful result goes to ShowAcclerwin, which
 * closes this window and opens the acceleration main window. Failures go to PushMessageBegin,
 * which clears the busy flag and slides a message box in and back out. IsLogining, LoginMode and
 * RegisterButtonText are the shared state that the handlers set.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using norlelio.LocalModel;
using norlelio.ViewModel;
using norlelio.Windows;
using briredor.Tools;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace norlelio.UI.Windows
{
    /// <summary>
    /// Login.xaml 的交互逻辑
    /// </summary>
    public partial class Login : WindowBase
    {
        #region 依赖属性

        /// <summary>
        /// Defaults to the password login page; the label and tab handlers reassign it to swap
        /// between this page and Register.xaml.
        /// </summary>
        public static readonly DependencyProperty PasswordLoginPageSourceProperty =
            DependencyProperty.Register("PasswordLoginPageSource", typeof(Uri), typeof(Login),
                new PropertyMetadata(new Uri("/WinPage/PasswordLogin.xaml", UriKind.Relative)));

        public static readonly DependencyProperty WeChatPageSourceProperty =
            DependencyProperty.Register("WeChatPageSource", typeof(Uri), typeof(Login),
                new PropertyMetadata(new Uri("/WinPage/WeChatLogin.xaml", UriKind.Relative)));

        /// <summary>
        /// In every branch below, the value 1 selects the password page source and any other value
        /// selects the WeChat page source.
        /// </summary>
        public static readonly DependencyProperty LoginModeProperty =
            DependencyProperty.Register("LoginMode", typeof(int), typeof(Login), new PropertyMetadata(0));

        /// <summary>
        /// The label click handler compares against this exact default text to decide which way to
        /// toggle, so the literal must stay identical in both places.
        /// </summary>
        public static readonly DependencyProperty RegisterButtonTextProperty =
            DependencyProperty.Register("RegisterButtonText", typeof(string), typeof(Login), new PropertyMetadata("立即注册"));

        public static readonly DependencyProperty IsLoginingProperty =
            DependencyProperty.Register("IsLogining", typeof(bool), typeof(Login), new PropertyMetadata(false));

        public static readonly DependencyProperty PushMessageProperty =
            DependencyProperty.Register("PushMessage", typeof(string), typeof(Login), new PropertyMetadata(""));
        #endregion
        public Uri PasswordLoginPageSource
        {
            get => (Uri)GetValue(PasswordLoginPageSourceProperty);
            set => SetValue(PasswordLoginPageSourceProperty, value);
        }

        public Uri WeChatPageSource
        {
            get => (Uri)GetValue(WeChatPageSourceProperty);
            set => SetValue(WeChatPageSourceProperty, value);
        }

        public int LoginMode
        {
            get => (int)GetValue(LoginModeProperty);
            set => SetValue(LoginModeProperty, value);
        }

        public string RegisterButtonText
        {
            get => (string)GetValue(RegisterButtonTextProperty);
            set => SetValue(RegisterButtonTextProperty, value);
        }

        /// <summary>
        /// Set to true only by a Logining result; PushMessageBegin and ShowAcclerwin both set it
        /// back to false.
        /// </summary>
        public bool IsLogining
        {
            get
            {
                return (bool)GetValue(IsLoginingProperty);
            }
            set
            {
                SetValue(IsLoginingProperty, value);
            }
        }

        #region 登录窗口部分
        public RelayCommand ForgottenPaswwordCommand { get; set; }
        /// <summary>  
        /// 登录窗口初始化  
        /// </summary>  
        public Login()
        {
            //绑定事件  
            this.CommandBindings.Add(new CommandBinding(this.ForgottenPaswwordCommand = new RelayCommand(this.ForgottenPaswword)));
            // The relay command is created and stored in ForgottenPaswwordCommand inside the
            // binding expression above, so the property is already set when InitializeComponent
            // runs.
            InitializeComponent();
            //窗口加载与关闭事件  
            Loaded += Login_Loaded;
            Unloaded += Login_Unloaded;
        }

        /// <summary>
        /// Forwards the request to the password-login view model's command with a null parameter.
        /// </summary>
        private void ForgottenPaswword()
        {
            ViewModelLocator.PasswordLogin.ForgottenPaswwordCommand.Execute(null);
        }

        /// <summary>
        /// Unregisters all three tokens that Login_Loaded registers, so a window that is loaded
        /// again does not get each message twice.
        /// </summary>
        private void Login_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModelLocator.MiniWeChatLogin?.Dispose();
            Messenger.Default.Unregister<LoginPageResult>(this, "passwordloginpage");
            Messenger.Default.Unregister<LoginPageResult>(this, "wechatloginpage");
            Messenger.Default.Unregister<LoginPageResult>(this, "registerpage");
        }

        private void Login_Loaded(object sender, RoutedEventArgs e)
        {
            // Handles password results in order: Logining shows the busy state, a local or server
            // failure shows its message (which also clears the busy state), and success leaves the
            // window.
            Messenger.Default.Register<LoginPageResult>(this, "passwordloginpage", (rest) =>
            {
                if (rest.LoginState == LoginStatues.Logining)
                {
                    IsLogining = true;
                }
                if (rest.LocalCheck == LocalCheckStatues.Failed || rest.LoginState == LoginStatues.Failed)
                {
                    PushMessageBegin(rest.Message);
                }
                if (rest.LoginState == LoginStatues.Successful)
                {
                    ShowAcclerwin(rest);//跳入资源加速界面
                }
            });
            // WeChat results are acted on only on success, and the mini WeChat login object is
            // disposed before the window switches.
            Messenger.Default.Register<LoginPageResult>(this, "wechatloginpage", (rest) =>
            {
                if (rest.LoginState == LoginStatues.Successful)
                {
                    ViewModelLocator.MiniWeChatLogin?.Dispose();
                    ShowAcclerwin(rest);//跳入资源加速界面
                }
            });
            // Unlike the other two, this registration passes true after the action, which in
            // MvvmLight's overload keeps the action's target strongly referenced.
            Messenger.Default.Register<LoginPageResult>(this, "registerpage", (rest) =>
            {
                if (rest.LocalCheck == LocalCheckStatues.Failed || rest.LoginState == LoginStatues.Failed)
                {
                    PushMessageBegin(rest.Message);
                }
                if (rest.LoginState == LoginStatues.Successful)
                {
                    ShowAcclerwin(rest);//跳入资源加速界面
                }
            }, true);
            // With auto log-in on, the password tab is shown: its page makes the view model, whose
            // constructor submits the stored account to the handlers above.
            if (ViewModelLocator.SettingConfig.SystemConfig.AutoLogin)
            {
                LoginMode = 1;
            }
        }

        /// <summary>
        /// The user info is stored on a background task while the window switch is marshalled to
        /// the UI thread, since messages may arrive from another thread.
        /// </summary>
        private void ShowAcclerwin(LoginPageResult rest)
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                ViewModelLocator.UserLogInfo.SetUserInfo(rest.ResultData);
            });
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                IsLogining = false;
                // Resets the busy flag and the mode before closing, so the properties are back at
                // their defaults.
                LoginMode = 0;
                WindowManagementHelper.GetWin<Login>(WindowsResources.LoginWin).Close();
                WindowManagementHelper.WinShow<AccelerMainWin>(WindowsResources.AccelerMain, "");
            });
        }

        /// <summary>
        /// RegisterButtonText works as the toggle state. Example: with LoginMode 1 and the default
        /// text, the password source becomes Register.xaml and the text becomes "返回登录"; a second
        /// click restores PasswordLogin.xaml and the default text. Only the source for the current
        /// mode changes.
        /// </summary>
        private void Label_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!RegisterButtonText.Equals("立即注册"))
            {
                if (LoginMode == 1)
                {
                    PasswordLoginPageSource = new Uri("/WinPage/PasswordLogin.xaml", UriKind.Relative);
                }
                else
                {
                    WeChatPageSource = new Uri("/WinPage/WeChatLogin.xaml", UriKind.Relative);
                }
                RegisterButtonText = "立即注册";
            }
            else
            {
                if (LoginMode == 1)
                {
                    PasswordLoginPageSource = new Uri("/WinPage/Register.xaml", UriKind.Relative);
                }
                else
                {
                    WeChatPageSource = new Uri("/WinPage/Register.xaml", UriKind.Relative);
                }
                RegisterButtonText = "返回登录";
            }
        }

        /// <summary>
        /// When the tab changes, the current mode's source goes back to its login page and the
        /// label text is restored, so a register page is not left showing.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LoginMode == 1)
            {
                PasswordLoginPageSource = new Uri("/WinPage/PasswordLogin.xaml", UriKind.Relative);
            }
            else
            {
                WeChatPageSource = new Uri("/WinPage/WeChatLogin.xaml", UriKind.Relative);
            }
            RegisterButtonText = "立即注册";
        }
        #endregion
        #region 消息推送
        public string PushMessage
        {
            get { return (string)GetValue(PushMessageProperty); }
            set { SetValue(PushMessageProperty, value); }
        }

        /// <summary>
        /// 进入消息动画
        /// </summary>
        public void PushMessageBegin(string message)
        {
            // IsLogining is cleared even when the message is null or empty, and in that case no
            // animation runs.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                IsLogining = false;

                if (string.IsNullOrEmpty(message))
                {
                    return;
                }

                PushMessage = message;

                var animation = new System.Windows.Media.Animation.ThicknessAnimationUsingKeyFrames();
                // The top margin goes from 30 to 0 in 0.1 s, stays at 0 until 4 s, and returns to
                // 30 at 5 s: the box slides in, holds for about 3.9 s, then slides out over one
                // second.
                animation.KeyFrames.Add(new System.Windows.Media.Animation.SplineThicknessKeyFrame(new Thickness(0, 30, 0, 0), TimeSpan.FromSeconds(0)));
                animation.KeyFrames.Add(new System.Windows.Media.Animation.SplineThicknessKeyFrame(new Thickness(0d), TimeSpan.FromSeconds(0.1)));
                animation.KeyFrames.Add(new System.Windows.Media.Animation.SplineThicknessKeyFrame(new Thickness(0d), TimeSpan.FromSeconds(4)));
                animation.KeyFrames.Add(new System.Windows.Media.Animation.SplineThicknessKeyFrame(new Thickness(0, 30, 0, 0), TimeSpan.FromSeconds(5)));
                // Each call builds a new storyboard on pushmessagebox, so calls that overlap will
                // animate the same Margin.
                var storyboard = new System.Windows.Media.Animation.Storyboard();
                storyboard.Completed += Storyboard_Completed;
                System.Windows.Media.Animation.Storyboard.SetTarget(animation, pushmessagebox);
                System.Windows.Media.Animation.Storyboard.SetTargetProperty(animation, new PropertyPath("(FrameworkElement.Margin)"));
                storyboard.Children.Add(animation);
                storyboard.Begin();
            });
            
        }

        /// <summary>
        /// When the five-second animation finishes, passes the key "pushmessage" to
        /// MutexHelper.UnloadSingletonPattern.
        /// </summary>
        private void Storyboard_Completed(object sender, EventArgs e)
        {
            MutexHelper.UnloadSingletonPattern("pushmessage");
        }
        #endregion
    }
}
