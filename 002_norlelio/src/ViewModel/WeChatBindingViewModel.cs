/*
 * Binds an account to WeChat, using the account, password, SMS code and countdown members
 * inherited from RegisterViewModel. Both binding methods validate the input, send the bind request
 * on a background task with the token stored by SetToken, log the attempt, then fetch user info
 * with the token the bind returns. WeChatBinding reports every outcome as a LoginPageResult on
 * "wechatbindigpage". WeChatBindingNoLogin, used by the command and the Enter key, reports
 * failures on "wechatbindigpage_win" and on success shows a message and closes the binding window.
 * SubCode requests the SMS code and runs the resend countdown.
 */
using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using briredor.BLL.Model;
using briredor.BLL.NetService;
using briredor.NetService;
using briredor.KKLog;
using norlelio.LocalModel;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using System.Windows.Input;
using norlelio.Windows;
using briredor.Tools;

namespace norlelio.ViewModel
{
    /// <summary>
    /// 系统微信绑定界面
    /// </summary>
    public class WeChatBindingViewModel : RegisterViewModel
    {
        /// <summary>
        /// Token
        /// </summary>
        public TokenInfo UserToken { get; private set; }

        #region 命令
        public ICommand WeChatBindingCommand { get; set; }
        #endregion

        /// <summary>
        /// Clears the inherited account and password and resets the code button so the window
        /// starts blank. The bind command is wired to WeChatBindingNoLogin, not WeChatBinding.
        /// </summary>
        public WeChatBindingViewModel()
        {
            AccountString = string.Empty;
            PasswordString = string.Empty;

            CodeMsg = "获取验证码";
            CodeButtonEnabled = true;

            SubCodeCommand = new RelayCommand(SubCode);
            WeChatBindingCommand = new RelayCommand(WeChatBindingNoLogin);
            KeyDownCommand = new RelayCommand<KeyEventArgs>(KeyDown);
        }

        #region 方法
        /// <summary>
        /// 设置Token
        /// </summary>
        /// <param name="tokenInfo"></param>
        public void SetToken(TokenInfo tokenInfo)
        {
            // Both binding methods pass this token to NetBindAccount. UserToken stays null until
            // this is called.
            UserToken = tokenInfo;
        }

        /// <summary>
        /// 微信授权绑定(pc)
        /// </summary>
        public void WeChatBinding()
        {
            string msg;
            // A failed AccountCheck ends here with its message, before any request or log entry.
            if (!AccountCheck(out msg))
            {
                Messenger.Default.Send<LoginPageResult>(new LoginPageResult(
                    LocalModel.PageStatues.PageLoaded,
                    LocalCheckStatues.Failed,
                    LoginStatues.Failed,
                    null,
                    "error：" + msg,
                    null), "wechatbindigpage");
                return;
            }

            Task.Factory.StartNew(() =>
            {
                // The account, SMS code and password are read when the task runs, not when the
                // method was called.
                NetBindAccount netbindaccount = new NetBindAccount(UserToken, AccountString, RegisterCode, PasswordString);
                netbindaccount.Fire();
                return netbindaccount;

            }).ContinueWith((restbind) =>
            {
                //写入用户日志
                KKLogServer.Instance.LogPost(new KKWeCatBindingAction { Account = AccountString }, ViewModelLocator.UserLogInfo?.UserInfo.UID);

                // On success, the follow-up user-info request uses the token from the bind
                // response, not UserToken.
                if (restbind.Result.Code.Value == NetCodeValue.Ok)
                {
                    Task.Factory.StartNew(() =>
                    {
                        NetUserInfo info = new NetUserInfo(restbind.Result.Token);
                        info.Fire();
                        return info;

                    }).ContinueWith((userinforest) =>
                    {
                        if (userinforest.Result.Code.Value == NetCodeValue.Ok)
                        {
                            // The success result carries the fetched user along with the success
                            // text.
                            Messenger.Default.Send<LoginPageResult>(new LoginPageResult(
                                LocalModel.PageStatues.PageLoaded,
                                LocalCheckStatues.Successful,
                                LoginStatues.Successful,
                                userinforest.Result.User,
                                "登录成功！",
                                null), "wechatbindigpage");
                        }
                        else
                        {
                            // A failed user-info fetch is reported as a failed login even though
                            // the bind succeeded. An empty UserInfo is sent here instead of null.
                            Messenger.Default.Send<LoginPageResult>(new LoginPageResult(
                                LocalModel.PageStatues.PageLoaded,
                                LocalCheckStatues.Failed,
                                LoginStatues.Failed,
                                new UserInfo(),
                                "error：" + userinforest.Result.Message,
                                null), "wechatbindigpage");
                        }
                    });
                }
                else
                {
                    Messenger.Default.Send<LoginPageResult>(new LoginPageResult(
                        LocalModel.PageStatues.PageLoaded,
                        LocalCheckStatues.Failed,
                        LoginStatues.Failed,
                        null,
                        "error：" + restbind.Result.Message,
                        null), "wechatbindigpage");
                }
            });
        }

        /// <summary>
        /// 微信绑定（win）
        /// </summary>
        public void WeChatBindingNoLogin()
        {
            string msg;
            if (!AccountCheck(out msg))
            {
                Messenger.Default.Send<LoginPageResult>(new LoginPageResult(
                    LocalModel.PageStatues.PageLoaded,
                    LocalCheckStatues.Failed,
                    LoginStatues.Failed,
                    null,
                    "error：" + msg,
                    null), "wechatbindigpage_win");
                return;
            }


            Task.Factory.StartNew(() =>
            {
                NetBindAccount netbindaccount = new NetBindAccount(UserToken, AccountString, RegisterCode, PasswordString);
                netbindaccount.Fire();
                return netbindaccount;

            }).ContinueWith((restbind) =>
            {
                //写入用户日志
                KKLogServer.Instance.LogPost(new KKWeCatBindingAction { Account = AccountString }, ViewModelLocator.UserLogInfo.UserInfo.UID);

                if (restbind.Result.Code.Value == NetCodeValue.Ok)
                {
                    Task.Factory.StartNew(() =>
                    {
                        NetUserInfo info = new NetUserInfo(restbind.Result.Token);
                        info.Fire();
                        return info;

                    }).ContinueWith((userinforest) =>
                    {
                        // The message text is set before the UI work is queued, so the message
                        // window already shows it when it opens.
                        if (userinforest.Result.Code.Value == NetCodeValue.Ok)
                        {
                            //全局消息
                            ViewModelLocator.MessageWin.Message = "手机号与微信绑定成功。";

                            DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                            {
                                //显示消息弹出层
                                WindowManagementHelper.WinShow<MessageWin>(WindowsResources.MessageWin, WindowsResources.AccelerMain, true, ViewModelLocator.MessageWin);

                                //关闭微信登录窗体
                                Windows.WeChatBindingWin wechatbindingwin = WindowManagementHelper.GetWin<Windows.WeChatBindingWin>(WindowsResources.WeChatBindingWin);
                                // Closing the binding window ends this flow. The user info fetched
                                // above is not sent on from here.
                                wechatbindingwin.Close();
                            }));
                        }
                        else
                        {
                            Messenger.Default.Send<LoginPageResult>(new LoginPageResult(
                                LocalModel.PageStatues.PageLoaded,
                                LocalCheckStatues.Failed,
                                LoginStatues.Failed,
                                new UserInfo(),
                                "error：" + userinforest.Result.Message,
                                null), "wechatbindigpage_win");
                        }
                    });
                }
                else
                {
                    Messenger.Default.Send<LoginPageResult>(new LoginPageResult(
                        LocalModel.PageStatues.PageLoaded,
                        LocalCheckStatues.Failed,
                        LoginStatues.Failed,
                        null,
                        "error：" + restbind.Result.Message,
                        null), "wechatbindigpage_win");
                }
            });
        }

        /// <summary>
        /// 回车触发授权绑定
        /// </summary>
        /// <param name="e"></param>
        private void KeyDown(KeyEventArgs e)
        {
            // Only Enter starts the binding; other keys do nothing here.
            if (e.Key == Key.Enter)
            {
                WeChatBindingNoLogin();
            }
        }

        /// <summary>
        /// 发送验证码
        /// </summary>
        private void SubCode()
        {
            string msg;
            // Validation errors and a failed send below go to the binding window's token.
            if (!SMSCheck(out msg))
            {
                Messenger.Default.Send<LoginPageResult>(new LoginPageResult(
                    LocalModel.PageStatues.PageLoaded,
                    LocalCheckStatues.Failed,
                    LoginStatues.Failed,
                    null,
                    "error：" + msg,
                    null), "wechatbindigpage_win");
                return;
            }

            //dispatchertimer()当中的参数
            //第一个是间隔的时间，这里设置间隔时间为1秒。
            //第二个是优先级。
            //第三个是事件代理，执行的操作。
            //最后一个是它的Dispatcher。
            CodeButtonEnabled = false;
            // The countdown starts at 59. The first tick, one second in, shows 59; the tick after
            // the one showing 1 finds zero and re-enables the button, about 60 seconds after
            // start.
            TimeSpan time = TimeSpan.FromSeconds(59);
            // The timer fires every second on the application dispatcher, so CodeMsg and
            // CodeButtonEnabled change on the UI thread. The delegate counts down the captured
            // local time and stops the timer held in the inherited smsTimer.
            smsTimer = new System.Windows.Threading.DispatcherTimer(new TimeSpan(0, 0, 1),
                System.Windows.Threading.DispatcherPriority.Normal,
                delegate
                {
                    //判断剩余时间是否等于0，如果等于，代表时间到了，显示提示已到时。
                    if (time == TimeSpan.Zero)
                    {
                        CodeMsg = "重新发送验证码";
                        CodeButtonEnabled = true;
                        smsTimer.Stop();
                    }
                    else
                    {
                        //按照秒为单位，就将每次减去的时间加在里面。
                        CodeMsg = time.Seconds.ToString() + " 秒后可重新发送";

                        //这个.Add()方法不是表示在原有时间上继续增加，而是指将这个时间增加后，并附予原来的时间。
                        time = time.Add(TimeSpan.FromSeconds(-1));
                    }
                }, System.Windows.Application.Current.Dispatcher);

            //启动时间
            smsTimer.Start();

            // The countdown is already running when the SMS request goes out. A failed send
            // reports the error and re-enables the button while the timer keeps ticking.
            Task.Factory.StartNew<NetSMSCode>(() =>
            {
                NetSMSCode sms = new NetSMSCode(AccountString, NetSMSCodeType.REG);
                sms.Fire();
                return sms;
            }).ContinueWith(rest =>
            {
                if (rest.Result.Code.Value != NetCodeValue.Ok)
                {
                    Messenger.Default.Send<LoginPageResult>(new LoginPageResult(
                        LocalModel.PageStatues.PageLoaded,
                        LocalCheckStatues.Failed,
                        LoginStatues.Failed,
                        null,
                        "error：" + rest.Result.Message,
                        null), "wechatbindigpage_win");

                    CodeButtonEnabled = true;
                }
            });
        }
        #endregion
    }
}
