/*
 * Provides a reusable window title bar whose dependency properties set its look (button
 * visibility, line thickness and fill, title text and icon) and name the window it controls
 * through MainWin. The constructor wires mouse dragging and routed command bindings: the standard
 * close, maximize, minimize and restore commands act on MainWin, and custom commands handle the
 * menu button, the user panel and the website link. Clicking the menu button attaches and opens a
 * logged-in or logged-out context menu from application resources; its items run MenuItemClick,
 * which picks a window to show, or an action, from the item header. The control's DataContext is
 * the shared user login view model.
 */
using GalaSoft.MvvmLight.Command;
using norlelio.BLL.Remote;
using norlelio.UI.Button;
using norlelio.UI.Command;
using norlelio.UI.CustomControl;
using norlelio.ViewModel;
using norlelio.Windows;
using briredor.Tools;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
namespace norlelio.UI.TitileBar
{
    public class TitileBar : System.Windows.Controls.UserControl
    {

        #region 依赖属性

        /// <summary>
        /// Window that the title-bar commands and dragging act on; it defaults to null, in which
        /// case dragging is skipped and the window commands are handed null.
        /// </summary>
        public static readonly DependencyProperty MainWinProperty
      = DependencyProperty.Register("MainWin", typeof(Window), typeof(TitileBar), new PropertyMetadata(null));


        public static readonly DependencyProperty CloseButtonVisibilityProperty
            = DependencyProperty.Register("CloseButtonVisibility", typeof(Visibility), typeof(TitileBar), new PropertyMetadata(Visibility.Visible));


        /// <summary>
        /// Maximize is collapsed by default while close and minimize start visible, so a host has
        /// to opt in to show it.
        /// </summary>
        public static readonly DependencyProperty MaxButtonVisibilityProperty
           = DependencyProperty.Register("MaxButtonVisibility", typeof(Visibility), typeof(TitileBar), new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty MinButtonVisibilityProperty
            = DependencyProperty.Register("MinButtonVisibility", typeof(Visibility), typeof(TitileBar), new PropertyMetadata(Visibility.Visible));


        public static readonly DependencyProperty TitileBarLineProperty
            = DependencyProperty.Register("TitileBarLine", typeof(double), typeof(TitileBar), new PropertyMetadata(1.0));

        /// <summary>
        /// The default brush is created once in static metadata and is shared as the default value
        /// by every TitileBar.
        /// </summary>
        public static readonly DependencyProperty TitileBarLineFillProperty
            = DependencyProperty.Register("TitileBarLineFill", typeof(Brush), typeof(TitileBar), new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3F404C"))));


        public static readonly DependencyProperty TitileTextProperty
          = DependencyProperty.Register("TitileText", typeof(string), typeof(TitileBar), new PropertyMetadata(string.Empty));

        /// <summary>
        /// No default value is given, so the effect is null until set.
        /// </summary>
        public static readonly DependencyProperty TitileTextEffectProperty
            = DependencyProperty.Register("TitileTextEffect", typeof(Effect), typeof(TitileBar), new PropertyMetadata());


        public static readonly DependencyProperty TitleMarginProperty
         = DependencyProperty.Register("TitleMargin", typeof(Thickness), typeof(TitileBar), new PropertyMetadata(default(Thickness)));


        /// <summary>
        /// Registered as int, so bound or styled values must be int; WPF rejects a double for this
        /// property.
        /// </summary>
        public static readonly DependencyProperty TitileTextFontSizeProperty
            = DependencyProperty.Register("TitileTextFontSize", typeof(int), typeof(TitileBar), new PropertyMetadata(12));

        public static readonly DependencyProperty TitileTextForegroundProperty
           = DependencyProperty.Register("TitileTextForeground", typeof(Brush), typeof(TitileBar), new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F6CA45"))));




        public static readonly DependencyProperty IconWidthProperty
         = DependencyProperty.Register("IconWidth", typeof(double), typeof(TitileBar), new PropertyMetadata(20.0));

        public static readonly DependencyProperty IconHeightProperty
           = DependencyProperty.Register("IconHeight", typeof(double), typeof(TitileBar), new PropertyMetadata(20.0));


        public static readonly DependencyProperty IconProperty
          = DependencyProperty.Register("Icon", typeof(string), typeof(TitileBar), new PropertyMetadata(""));



        /// <summary>
        /// When true, which is the default, moving over the bar with the left button held drags
        /// MainWin.
        /// </summary>
        public static readonly DependencyProperty IsDragMoveProperty
            = DependencyProperty.Register("IsDragMove", typeof(bool), typeof(TitileBar), new PropertyMetadata(true));




        #endregion


        #region 属性

        public Window MainWin
        {
            get
            {
                return (Window)GetValue(MainWinProperty);
            }
            set
            {
                SetValue(MainWinProperty, value);
            }

        }
        public Visibility CloseButtonVisibility
        {
            get
            {
                return (Visibility)GetValue(CloseButtonVisibilityProperty);
            }
            set
            {

                SetValue(CloseButtonVisibilityProperty, value);
            }
        }

        public Visibility MaxButtonVisibility
        {
            get
            {
                return (Visibility)GetValue(MaxButtonVisibilityProperty);
            }
            set
            {
                SetValue(MaxButtonVisibilityProperty, value);
            }
        }

        public Visibility MinButtonVisibility
        {
            get
            {
                return (Visibility)GetValue(MinButtonVisibilityProperty);
            }
            set
            {
                SetValue(MinButtonVisibilityProperty, value);
            }

        }
        public double TitileBarLine
        {
            get
            {
                return (double)GetValue(TitileBarLineProperty);
            }
            set
            {
                SetValue(TitileBarLineProperty, value);
            }
        }

        public Brush TitileBarLineFill
        {
            get
            {
                return (Brush)GetValue(TitileBarLineFillProperty);
            }
            set
            {
                SetValue(TitileBarLineFillProperty, value);
            }

        }
        public string TitileText
        {
            get
            {
                return (string)GetValue(TitileTextProperty);
            }
            set
            {
                SetValue(TitileTextProperty, value);
            }

        }

        public Effect TitileTextEffect
        {
            get
            {
                return (Effect)GetValue(TitileTextEffectProperty);
            }
            set
            {
                SetValue(TitileTextEffectProperty, value);
            }

        }
        public Thickness TitleMargin
        {
            get
            {
                return (Thickness)GetValue(TitleMarginProperty);
            }
            set
            {
                SetValue(TitleMarginProperty, value);
            }
        }

        public int TitileTextFontSize
        {
            get
            {
                return (int)GetValue(TitileTextFontSizeProperty);
            }
            set
            {
                SetValue(TitileTextFontSizeProperty, value);
            }
        }
        public Brush TitileTextForeground
        {
            get
            {
                return (Brush)GetValue(TitileTextForegroundProperty);
            }
            set
            {
                SetValue(TitileTextForegroundProperty, value);
            }
        }


        public double IconWidth
        {
            get
            {
                return (double)GetValue(IconWidthProperty);
            }
            set
            {
                SetValue(IconWidthProperty, value);
            }

        }
        public double IconHeight
        {
            get
            {
                return (double)GetValue(IconHeightProperty);
            }
            set
            {
                SetValue(IconHeightProperty, value);
            }

        }

        public string Icon
        {
            get
            {
                return (string)GetValue(IconProperty);
            }
            set
            {
                SetValue(IconProperty, value);
            }

        }

        public bool IsDragMove
        {
            get
            {
                return (bool)GetValue(IsDragMoveProperty);
            }
            set
            {
                SetValue(IsDragMoveProperty, value);
            }

        }
        #endregion



        #region 构造函数
        /// <summary>
        /// Bindings go into this control's CommandBindings, so these commands are handled only when
        /// raised by elements inside the bar.
        /// </summary>
        public TitileBar()
        {
            #region 事件绑定

            MouseMove += TitleBarMouseMove;

            CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, OnCloseWindow));
            CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, OnMaximizeWindow));
            CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, OnMinimizeWindow));
            CommandBindings.Add(new CommandBinding(SystemCommands.RestoreWindowCommand, OnRestoreWindow));

            CommandBindings.Add(new CommandBinding(CustomCommands.MenuCommand, MenuClick));
            // These two lines store a new RelayCommand in static CustomCommands fields before
            // binding it, so each new TitileBar replaces the shared command and the fields end up
            // pointing at the handlers of the most recently constructed bar. The binding itself
            // has no Executed handler; invoking the command runs the RelayCommand's own delegate.
            CommandBindings.Add(new CommandBinding(CustomCommands.UserInfoMouseLeaveCommand = new RelayCommand<object>(UserInfoMouseLeave)));
            CommandBindings.Add(new CommandBinding(CustomCommands.JumpOfficialWebsiteCommand = new RelayCommand(JumpOfficialWebsite)));
            #endregion
            // Bindings inside the bar resolve against the shared login view model, the same object
            // whose LoginState MenuClick checks and whose LogOut the menu calls.
            DataContext = ViewModelLocator.UserLogInfo;
        }
        #endregion


        #region 菜单跳转

        /// <summary>
        /// Failures from Process.Start are logged through ErrorHelper under this method's name and
        /// are not rethrown to the command caller.
        /// </summary>
        private void JumpOfficialWebsite()
        {
            try
            {
                //打开默认浏览器访问官网
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("www.accelerator.example"));
            }
            catch (Exception e)
            {
                ErrorHelper.ErrorPutting(e, "JumpOfficialWebsite", GlobalErrorType.File, true);
            }

        }

        /// <summary>
        /// Runs through UserInfoMouseLeaveCommand; the command parameter must be the UserPanel
        /// whose context menu is to be closed.
        /// </summary>
        private void UserInfoMouseLeave(object target)
        {

            var panel = target as UserPanel;
            panel.ContextMenu.IsOpen = false;
        }
        /// <summary>
        /// Runs for context menu items through MenuItemCommand. The parameter is expected to be the
        /// clicked MenuItem, and its Header text picks the action: most headers open a window
        /// through WindowManagementHelper.WinShow with AccelerMain as the second argument, one logs
        /// the user out and one starts remote assistance. A non-string header, or text with no
        /// matching case, does nothing.
        /// </summary>
        private void MenuItemClick(object target)
        {
            if (target != null)
            {
                var header = (target as MenuItem).Header;
                if (header != null)
                {
                    // Matching is by exact header string, so renaming a menu item in the resource
                    // dictionary needs the same change here.
                    switch (header as string)
                    {
                        case "系统设置":
                            {
                                WindowManagementHelper.WinShow<SettingWin>(WindowsResources.SettingWin, WindowsResources.AccelerMain, false);
                                break;
                            }
                        case "网络工具":
                            {
                                WindowManagementHelper.WinShow<NetToolsWin>(WindowsResources.NetToolsWin, WindowsResources.AccelerMain, false);
                                break;
                            }
                        case "时长兑换":
                            {
                                // Some cases pass a newly created view model, so each call hands
                                // WinShow a fresh instance.
                                WindowManagementHelper.WinShow<TimeExchange>(WindowsResources.ExchangeCodeWin, WindowsResources.AccelerMain, true, new ExchangeCodeViewModel());
                                break;
                            }
                        case "邀请好友":
                            {
                                WindowManagementHelper.WinShow<InvitationCodeWin>(WindowsResources.InvitationCodeWin, WindowsResources.AccelerMain, true);
                                break;
                            }
                        case "关于我们":
                            {
                                WindowManagementHelper.WinShow<AboutWin>(WindowsResources.AboutWin, WindowsResources.AccelerMain, false);
                                break;
                            }
                        case "K币转赠":
                            {
                                WindowManagementHelper.WinShow<TransferCoinWin>(WindowsResources.TransfercoinWin, WindowsResources.AccelerMain, true, new TransferCoinViewModel());
                                break;
                            }
                        case "退出登录":
                            {
                                // Acts on the same view model that serves as the bar's
                                // DataContext.
                                ViewModelLocator.UserLogInfo.LogOut();
                                break;
                            }
                        case "问题反馈":
                            {
                                WindowManagementHelper.WinShow<FeedbackWin>(WindowsResources.FeedbackWin, WindowsResources.AccelerMain, false, new UserFeedBackViewModel());
                                break;
                            }
                        case "远程协助":
                            {
                                new GotoHttpRemote().StartRemote();
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Binding for MenuItemCommand, created on the first menu click and kept so that later
        /// clicks do not add it again.
        /// </summary>
        private CommandBinding MenuIemCommand { get; set; }
        private void MenuClick(object target, ExecutedRoutedEventArgs e)
        {

            // The command parameter must be the ImageButton that was clicked; the menu is attached
            // to it and placed below it.
            var button = e.Parameter as ImageButton;
            // Until the binding has been added, Contains is false, so it is created once per
            // instance; the static MenuItemCommand is replaced at the same moment, tying it to
            // this bar's MenuItemClick.
            if (!CommandBindings.Contains(MenuIemCommand))
            {
                MenuIemCommand = new CommandBinding(CustomCommands.MenuItemCommand = new RelayCommand<object>(MenuItemClick));
                CommandBindings.Add(MenuIemCommand);
            }
            // Login state at click time chooses between the LoginMenu and NoLoginMenu resources.
            if (ViewModelLocator.UserLogInfo.LoginState == LocalModel.LoginStatus.Login)
            {
                // PlacementTarget and Placement are set on every click so the menu opens below
                // this button, whatever element it was attached to before.
                button.ContextMenu = (ContextMenu)Application.Current.Resources["LoginMenu"];
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            }
            else
            {
                button.ContextMenu = (ContextMenu)Application.Current.Resources["NoLoginMenu"];
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            }
            // Sets IsOpen directly, so the menu appears whenever the command runs, without needing
            // a right click.
            button.ContextMenu.IsOpen = true;
        }

        #endregion

        #region 按钮命令
        /// <summary>
        /// Each window command handler forwards to SystemCommands for MainWin rather than for the
        /// window that contains the bar, so MainWin must be set for these commands to act.
        /// </summary>
        private void OnCloseWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(MainWin);
        }

        private void OnMaximizeWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MaximizeWindow(MainWin);
        }

        private void OnMinimizeWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(MainWin);
        }
        private void OnRestoreWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.RestoreWindow(MainWin);
        }
        /// <summary>
        /// Dragging starts only while the left button is held and IsDragMove is true; DragMove
        /// throws unless the left button is down, which the first check ensures.
        /// </summary>
        private void TitleBarMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && IsDragMove)
            {
                if (MainWin != null)
                {
                    MainWin.DragMove();
                }
            }
        }
        #endregion
    }
}
