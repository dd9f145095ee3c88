/*
 * Holds the signed-in user's state for the UI and keeps it current. A self-restarting three-minute
 * timer re-fetches the user info, and a one-second timer counts down the VIP seconds while the VIP
 * switch is on, refreshing from the server when they run out. SetUserInfo moves the view model
 * into the logged-in state and initialises dependent view models; LogOut and ClearLogin undo this,
 * stopping acceleration where needed, notifying the server and reopening the login window.
 * StartUserTimer and StopUserTimer send the switch-on and switch-off requests on background tasks
 * and show the server's reply in the message window. A separate one-second timer counts down to a
 * sale deadline for display.
 */
using GalaSoft.MvvmLight;
using System;
using briredor.BLL.Model;
using System.Diagnostics;
using System.Timers;
using GalaSoft.MvvmLight.Command;
using norlelio.Windows;
using briredor.BLL.NetService;
using briredor.NetService;
using System.Threading.Tasks;
using norlelio.LocalModel;
using norlelio.BLL.Model;
using norlelio.UI.Command;
using System.Numerics;
using System.IO;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using briredor.Tools;

namespace norlelio.ViewModel
{
    /// <summary>
    /// Registered with NetCode as its log-out object in the constructor, through the ILogOut
    /// interface.
    /// </summary>
    public class UserLoginInfoViewModel : ViewModelBase, ILogOut
    {
        public RelayCommand SteamBindingCommand { get; set; }
        /// <summary>
        /// Created lazily by StartUserTimer and then reused; with AutoReset off it fires once per
        /// Start, and only its own handler re-arms it.
        /// </summary>
        private Timer _userTimer
        {
            get; set;
        }
         
        /// <summary>
        /// Replaced by each StartSaleCountDown call; StopSaleCountDown stops whichever timer is
        /// current.
        /// </summary>
        public Timer SaleTimer { get; set; }

        public DateTime Offer_Deadline { get; set; }
        /// <summary>
        /// Remaining time to the sale deadline, set by each sale-timer tick and reset to zero by
        /// StopSaleCountDown.
        /// </summary>
        private TimeSpan _SaleResidualTimeStamp;
        public TimeSpan SaleResidualTimeStamp
        {
            get { return _SaleResidualTimeStamp; }
            set
            {
                Set(() => SaleResidualTimeStamp, ref _SaleResidualTimeStamp, value);
            }
        }

        /// <summary>
        /// Starts as UnLogin, so CheckUserInfo fails and the periodic refresh and VIP countdown do
        /// nothing until SetUserInfo runs.
        /// </summary>
        private LoginStatus _LoginState = LoginStatus.UnLogin;
        public LoginStatus LoginState
        {
            get
            {
                return _LoginState;
            }
            set
            {
                Set(() => LoginState, ref _LoginState, value);
            }
        }

        private UserInfo _UserInfo;
        /// <summary>
        /// Interval of the periodic user refresh in milliseconds: 180000 ms is three minutes.
        /// </summary>
        private readonly int user_checktime = 180000;

        public UserInfo UserInfo
        {
            get { return _UserInfo; }
            set { Set(() => UserInfo, ref _UserInfo, value); }
        }

        /// <summary>
        /// The message view model of the current log-in (each log-in registers a new one), for the
        /// title bar.
        /// </summary>
        public UserMessageViewModel UserMessager => ViewModelLocator.UserMessager;
        private bool _FirstWebBrowers;
        public bool FirstWebBrowers
        {
            get { return _FirstWebBrowers; }
            set { Set(() => FirstWebBrowers, ref _FirstWebBrowers, value); }
        }

        public UserLoginInfoViewModel()
        {
            SteamBindingCommand = new RelayCommand(SteamBinding);
            // One-shot timer that re-arms itself after each run, so refreshes never overlap: the
            // next three-minute wait starts only after UpdateUserInfo returns, and any exception
            // from it is swallowed so the loop keeps going.
            var check_user = new Timer(user_checktime);
            check_user.AutoReset = false;
            check_user.Elapsed += (o, b) =>
            {
                try
                {
                    UpdateUserInfo();

                }
                catch
                {
                }
                check_user.Start();

            };
            check_user.Start();
            NetCode.SetLogOutObject(this);
        }


        /// <summary>
        /// Opens the account log-in page through the shell's default handler; it does not depend on
        /// the login state.
        /// </summary>
        private void SteamBinding()
        {
            Process.Start(new ProcessStartInfo("https://account.example/user/login"));
            return;

        }

        /// <summary>
        /// The server fetch runs on a pool thread, but Task.WaitAll blocks until it ends, so the
        /// VIP check below sees the new UserInfo; a non-Ok reply keeps the old value. The check
        /// itself runs inside MutexHelper's check_vip section, which is unloaded afterwards.
        /// </summary>
        public void UpdateUserInfo()
        {
            if (!CheckUserInfo(false))
                return;
            Task.WaitAll(Task.Factory.StartNew(() =>
            {
                NetUserInfo netinfo = new NetUserInfo(UserInfo.Token);
                netinfo.Fire();
                if (netinfo.Code.Value == NetCodeValue.Ok)
                {
                    UserInfo = netinfo.User;
                }
            }));
            if (!MutexHelper.SingletonPattern("check_vip"))
            {
                // Checked again because a log-out may have happened while the blocking fetch ran.
                if (!CheckUserInfo(false))
                    return;
                // Acceleration is stopped only when all three hold: not VIP, state RUNNING, and
                // the selected game is not free; a free game keeps running after the VIP time
                // expires.
                if (!UserInfo.Is_Vip && ViewModelLocator.LocalNode.AccelerateState == AccelerateStatus.RUNNING && !ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo.IsFree)
                {
                    LogHepler.WriteLog($"vip_switc:{UserInfo?.Vip_Switch}", $"log\\userinfo.log", LogLevel.Trace, 1024 * 1024 * 5, true);
                    CustomCommands.GameAccelerStopCommand?.Execute("stop_time");
                    ViewModelLocator.MessageWin.Message = "您的VIP时间已经过期，请及时续费。";
                        // CheckBeginInvokeOnUI runs this directly on the UI thread or posts it
                        // there from the timer and pool threads that call this method.
                        DispatcherHelper.CheckBeginInvokeOnUI(() => {
                            WindowManagementHelper.WinShow<MessageWin>(WindowsResources.MessageWin, WindowsResources.AccelerMain, true, ViewModelLocator.MessageWin);

                        });

                }
                MutexHelper.UnloadSingletonPattern("check_vip");
            }

        }

        /// <summary>
        /// With first false, as from SetUserInfo, only the countdown timer starts. With first true,
        /// the switch-on request also goes out on a background task; when it completes, an Ok reply
        /// triggers a refresh, and the server's message is shown either way. The timer is started
        /// at once in both cases, before any reply arrives.
        /// </summary>
        public void StartUserTimer(bool first = true)
        {
            if (!CheckUserInfo(false))
                return;
            if (_userTimer == null)
            {
                _userTimer = new Timer(1000);
                _userTimer.AutoReset = false;
                // Each tick subtracts one second while Vip_Switch is on. For example, Vip_Seconds
                // 2 becomes 1; at the next tick 1-1=0 is not above 0, so the count is pinned at 0
                // and UpdateUserInfo fetches the real state. The timer re-arms only while the
                // switch is on and, after reaching zero, only if the user is still VIP.
                _userTimer.Elapsed += (o, s) =>
                {
                    if (UserInfo == null)
                        return;
                    if (UserInfo.Vip_Switch)
                    {
                        BigInteger vipseconds = UserInfo.Vip_Seconds - 1;
                        if (vipseconds > 0)
                            UserInfo.Vip_Seconds = vipseconds;
                        else
                        {
                            UserInfo.Vip_Seconds = 0;
                            UpdateUserInfo();
                            if (!UserInfo.Is_Vip)
                                return;
                        }

                        _userTimer.Start();
                    }

                };

            }
            if (first)
            {
                Task.Factory.StartNew(() =>
                {
                    NetSwitcOn netswith = new NetSwitcOn(_UserInfo.Token);
                    netswith.Fire();
                    return netswith;
                }).ContinueWith((rest) =>
                {
                    string msg = "";
                    if (rest.Result.Code.Value == NetCodeValue.Ok)
                    {
                        UpdateUserInfo();
                    }
                    msg = rest.Result.Message;
                    // The message window opens whatever the reply code; an empty server message is
                    // replaced by the check-your-network hint.
                    if (string.IsNullOrEmpty(msg))
                        msg = "请检查本地网络是否通顺。";
                    {
                        ViewModelLocator.MessageWin.Message = msg ?? "";
                        DispatcherHelper.CheckBeginInvokeOnUI(() => {
                            WindowManagementHelper.WinShow<MessageWin>(WindowsResources.MessageWin, WindowsResources.AccelerMain, true, ViewModelLocator.MessageWin);

                        });

                    }

                });

            }
           _userTimer?.Start();
        }

        /// <summary>
        /// Requires a logged-in user and shows the login window otherwise. Nothing is sent while
        /// acceleration is STARTING. While it is RUNNING, the user is warned that acceleration will
        /// stop and may cancel; otherwise acceleration is stopped before the switch-off request
        /// goes out.
        /// </summary>
        public void StopUserTimer()
        {
            if (!CheckUserInfo(true))
                return;
            if (ViewModelLocator.LocalNode.AccelerateState == AccelerateStatus.STARTING)
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() => {
                    WindowManagementHelper.MessageBox<MessageWin>(WindowsResources.MessageWin, new MessageWinViewModel { Message = "游戏加速中不能冻结时间。" });
                });
                return;
            }
            if (ViewModelLocator.LocalNode.AccelerateState == AccelerateStatus.RUNNING)
            {
              var result = WindowManagementHelper.MessageBox<MessageWin>(WindowsResources.MessageWin, new MessageWinViewModel { IsCancel = true, Message = "游戏加速中冻结时间加速将停止可能导致游戏断线" });
                // Cancel returns before any request is sent, so acceleration and the countdown are
                // left untouched.
                if ((result as MessageWinViewModel).Result == MessageBoxResult.Cancel)
                    return;
                CustomCommands.GameAccelerStopCommand?.Execute("stop_time");
            }
            Task.Factory.StartNew(() =>
            {
                NetSwitcOff netswith = new NetSwitcOff(_UserInfo.Token);
                netswith.Fire();
                return netswith;
            }).ContinueWith((rest) =>
            {
                string msg = "";
                // The countdown stops only on Ok; on failure it keeps counting, but UpdateUserInfo
                // still runs so the shown state follows the server.
                if (rest.Result.Code.Value == NetCodeValue.Ok)
                {
                    _userTimer?.Stop();
                }
                
                msg = rest.Result.Message;
                UpdateUserInfo();
                if (string.IsNullOrEmpty(msg))
                    msg = "请检查本地网络是否通顺。";
                {
                    ViewModelLocator.MessageWin.Message = msg ?? "";
                    DispatcherHelper.CheckBeginInvokeOnUI(() => {
                        WindowManagementHelper.WinShow<MessageWin>(WindowsResources.MessageWin, WindowsResources.AccelerMain, true, ViewModelLocator.MessageWin);

                    });

                }


            });

        }


        /// <summary>
        /// The state is set to Login before StartUserTimer(false), so its CheckUserInfo gate
        /// passes. A UserMessageViewModel is registered only if none exists, and the title bar is
        /// notified. The ad and game view models are then initialised, and the user is broadcast on
        /// the usergameinfoupdate channel. An exception at any step skips the rest and is logged; a
        /// failure to write the encrypted UID to last_info is logged under its own label.
        /// </summary>
        public void SetUserInfo(UserInfo userInfo)
        {
            try
            {
                UserInfo = userInfo;
                LoginState = LoginStatus.Login;
                StartUserTimer(false);
                if (ViewModelLocator.UserMessager == null)
                    SimpleIoc.Default.Register<UserMessageViewModel>(true);
                RaisePropertyChanged(() => UserMessager);
                ViewModelLocator.AdvInfo.Init();
                ViewModelLocator.UserGamesInfo.LoadLocalGames();
                Messenger.Default.Send<object>(UserInfo, "usergameinfoupdate");
                try
                {
                    File.WriteAllText("last_info", Config.PasswordProtect.EncryptPassword(UserInfo.UID) ?? "");
                }
                catch (Exception ex)
                {
                    ex.ErrorPutting("write userinfo error");
                }
            }
            catch (Exception ex)
            {
                ex.ErrorPutting("SetUserInfo");
            }

        }
        /// <summary>
        /// A mandatory log-out stops any running acceleration, clears the login and shows the
        /// signed-in-elsewhere message. Otherwise, while acceleration runs and accelerout is false,
        /// it only fires the stop command with login_out and returns, leaving the user logged in.
        /// With the VIP switch on, the user is warned that the time keeps running and can cancel.
        /// </summary>
        public void LogOut(bool accelerout = false, bool mandatory_logout = false)
        {
            if (mandatory_logout)
            {
                if (ViewModelLocator.LocalNode.AccelerateState == AccelerateStatus.RUNNING)
                {
                    CustomCommands.GameAccelerStopCommand?.Execute("mandatory_logout");

                }
                ClearLogin(false);
                DispatcherHelper.CheckBeginInvokeOnUI(() => {
                    var message = new MessageWinViewModel() { Message = "您的账号已经在其它地点登录,如果不是您本人的操作请尽快修改您的密码。" };
                    WindowManagementHelper.MessageBox<MessageWin>(WindowsResources.MessageWin, message);
                });
                return;
            }
            if (ViewModelLocator.LocalNode.AccelerateState == AccelerateStatus.RUNNING && !accelerout)
            {
                CustomCommands.GameAccelerStopCommand?.Execute("login_out");
                return;

            }
            if (UserInfo.Vip_Switch)
            {
              var result =   WindowManagementHelper.MessageBox<MessageWin>(WindowsResources.MessageWin, new MessageWinViewModel { IsCancel = true, Message = "退出前请冻结时间否则计时依然有效。" });
                MessageWinViewModel winmessage = result as MessageWinViewModel;
                if (winmessage.Result == MessageBoxResult.Cancel)
                return;
            }
            ClearLogin(false);
            return;
        }

        /// <summary>
        /// Order matters: the state becomes UnLogin first, so UpdateUserInfo's gate stops further
        /// refreshes. The token is read from UserInfo for the server log-out before UserInfo is set
        /// to null. The message view model is then unregistered and the property raised so the
        /// title bar drops it, and the login window opens on the UI thread.
        /// </summary>
        private void ClearLogin(bool mandatory_logout = false)
        {
            LoginState = LoginStatus.UnLogin;
            if (!mandatory_logout)
                NetLogout(UserInfo?.Token);
            // The user's IM session ends with the log-in session (only if the voice tab began one).
            if (SimpleIoc.Default.ContainsCreated<TIMAudioViewModel>())
                ViewModelLocator.IMAudio.TIMULogout();
            UserInfo = null;
            ViewModelLocator.UserTask.NewTask = false;
            SimpleIoc.Default.Unregister<UserMessageViewModel>();
            RaisePropertyChanged(() => UserMessager);
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                WindowManagementHelper.WinShow<UI.Windows.Login>(WindowsResources.LoginWin, WindowsResources.AccelerMain, true);

            });
        }

        /// <summary>
        /// 退出登录
        /// </summary>
        public void NetLogout(TokenInfo token)
        {
            // A null token does nothing. Otherwise the server call runs in the background and is
            // not awaited, while the shared access token is cleared and MiniWeChatLogin is
            // disposed at once. The reply is only logged: at trace level every time, and also as a
            // warning when it is not Ok.
            if (token != null)
            {
                Task.Factory.StartNew(() =>
                {
                    NetLogout logout = new NetLogout(token);
                    logout.Fire();
                    if (logout.Code.Value != NetCodeValue.Ok)
                    {

                        LogHepler.WriteLog(string.Format("logout code is {0}", logout.Code.Value), $"log\\httplog.log", LogLevel.Warn, 5 * 1024 * 1024, true);
                    }
                    LogHepler.WriteLog(string.Format("logout code is {0}", logout.Code.Value), $"log\\httplog.log", LogLevel.Trace, 5 * 1024 * 1024, true);

                });
                NetAccessToken.NetToken = null;
                ViewModelLocator.MiniWeChatLogin.Dispose();
                return;

            }

            return;
        }


        /// <summary>
        /// Background callers pass false, so a timer tick after log-out returns quietly instead of
        /// opening the login window.
        /// </summary>
        public bool CheckUserInfo(bool show_win = true)
        {
                if (this.LoginState == LoginStatus.UnLogin)
                {
                    if (show_win)
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            WindowManagementHelper.WinShow<UI.Windows.Login>(WindowsResources.LoginWin, WindowsResources.AccelerMain, true);

                        });
                    return false;
                }
                return true;
        }

        public void StopSaleCountDown()
        {
            SaleTimer?.Stop();
            SaleResidualTimeStamp = new TimeSpan();
        }
        /// <summary>
        /// An unparseable deadline does nothing. Each tick stores the remaining time and re-arms
        /// only while the deadline is still ahead, so the timer stops by itself once it passes. For
        /// example, a deadline 90 s ahead shows about 89 s at the first tick, one second after the
        /// start.
        /// </summary>
        public void StartSaleCountDown(string offer_deadline)
        {
            if (DateTime.TryParse(offer_deadline, out DateTime od))
            {
                {
                    SaleTimer = new Timer(1000);
                    SaleTimer.AutoReset = false;
                    SaleTimer.Elapsed += (o, s) =>
                    {
                        if (od.CompareTo(DateTime.Now) > 0)
                        {

                            SaleResidualTimeStamp = od.Subtract(DateTime.Now);
                            SaleTimer.Start();
                        }

                    };
                    SaleTimer.Start();

                }

            }
        }


    }
}
