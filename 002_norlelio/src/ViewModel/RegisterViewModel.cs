/*
 * Registers a new account by phone number, SMS code and password, and reports results to the
 * register page as LoginPageResult messages under the "registerpage" token. SubCode checks the
 * phone number, starts a 59-second resend countdown that drives the code button's text and enabled
 * state, and requests a registration SMS. Register checks every required field, signs up on a
 * worker task, then fetches the user profile with the returned token, so a successful registration
 * also logs the user in. Check failures are sent at once with an "error：" prefix, and no request
 * is made.
 */
namespace norlelio.ViewModel
{
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;
    using briredor.BLL.Model;
    using briredor.BLL.NetService;
    using briredor.KKLog;
    using briredor.Tools;
    using norlelio.LocalModel;

    public class RegisterViewModel : ViewModelBase
    {
        private string _AccountString;
        private string _PasswordString;
        private string _RegisterCode;
        private string _CodeMsg;
        private string _InvitationCode;
        private bool _CodeButtonEnabled;
        /// <summary>
        /// Holds the countdown timer of the latest SubCode call. It is replaced on each call and
        /// stopped either when the countdown ends or when the SMS request fails.
        /// </summary>
        protected DispatcherTimer smsTimer = null;
        public string AccountString { get { return this._AccountString; } set { Set<string>(() => this.AccountString, ref this._AccountString, value); } }

        public string PasswordString { get { return this._PasswordString; } set { Set<string>(() => this.PasswordString, ref this._PasswordString, value); } }

        public string RegisterCode { get { return this._RegisterCode; } set { Set<string>(() => this.RegisterCode, ref this._RegisterCode, value); } }
        public string CodeMsg { get { return this._CodeMsg; } set { Set<string>(() => this.CodeMsg, ref this._CodeMsg, value); } }

        public string InvitationCode { get { return this._InvitationCode; } set { Set<string>(() => this.InvitationCode, ref this._InvitationCode, value); } }

        public bool CodeButtonEnabled { get { return this._CodeButtonEnabled; } set { Set<bool>(() => this.CodeButtonEnabled, ref this._CodeButtonEnabled, value); } }

        public RelayCommand SubCodeCommand { get; set; }

        public RelayCommand RegisterCommand { get; set; }

        public ICommand KeyDownCommand { get; set; }

        /// <summary>
        /// Account and password start as empty strings rather than null, and the code button starts
        /// enabled with its default label.
        /// </summary>
        public RegisterViewModel()
        {
            AccountString = string.Empty;
            PasswordString = string.Empty;
            CodeMsg = "获取验证码";
            CodeButtonEnabled = true;
            SubCodeCommand = new RelayCommand(SubCode);
            RegisterCommand = new RelayCommand(Register);
            KeyDownCommand = new RelayCommand<KeyEventArgs>(KeyDown);
        }

        private void Register()
        {
            string msg = string.Empty;
            if (!AccountCheck(out msg))
            {
                Messenger.Default.Send<LoginPageResult>(new LoginPageResult(PageStatues.PageLoaded, LocalCheckStatues.Failed, LoginStatues.Failed, null, "error：" + msg), "registerpage");
                return;
            }
            // The sign-up runs off the UI thread. The channel is read and written to the HTTP log
            // before the request is built.
            Task.Factory.StartNew(() =>
            {
                string channel = AppHelper.GetChannel();
                LogHepler.WriteLog("channel:" + channel, @"log\httplog.log");
                // The invitation code is passed as entered; no check requires it, so it may be
                // null or empty.
                NetSignup netSignup = new NetSignup(AccountString, RegisterCode, PasswordString, InvitationCode,channel);
                netSignup.Fire();
                return netSignup;
            }).ContinueWith((rest) =>
            {
                // Only an Ok sign-up leads to the profile request, which reuses the token from the
                // sign-up response.
                if (rest.Result.Code.Value == NetCodeValue.Ok)
                {
                    Task.Factory.StartNew(() =>
                    {
                        NetUserInfo info = new NetUserInfo(rest.Result.Token);
                        info.Fire();
                        return info;
                    }).ContinueWith((userinforest) =>
                    {
                        if (userinforest.Result.Code.Value == NetCodeValue.Ok)
                        {
                            // The signup is logged only after the profile call succeeds, because
                            // the log entry needs the user's UID.
                            KKLogServer.Instance.LogPost(new KKSignupAction { Account = this.AccountString, Invite = this.InvitationCode }, userinforest.Result.User.UID);

                            Messenger.Default.Send<LoginPageResult>(new LoginPageResult(PageStatues.PageLoaded, LocalCheckStatues.Successful, LoginStatues.Successful, userinforest.Result.User, "注册登录成功！"), "registerpage");
                        }
                        else
                        {
                            // Failures here carry an empty UserInfo rather than the null used by
                            // the check failures.
                            Messenger.Default.Send<LoginPageResult>(new LoginPageResult(PageStatues.PageLoaded, LocalCheckStatues.Failed, LoginStatues.Failed, new UserInfo(), "error：" + userinforest.Result.Message), "registerpage");
                        }
                    });
                }
                else
                {
                    Messenger.Default.Send<LoginPageResult>(new LoginPageResult(PageStatues.PageLoaded, LocalCheckStatues.Failed, LoginStatues.Failed, new UserInfo(), "error：" + rest.Result.Message), "registerpage");

                }
            });
        }

        private void SubCode()
        {
            string msg = string.Empty;
            if (!SMSCheck(out msg))
            {
                Messenger.Default.Send<LoginPageResult>(new LoginPageResult(PageStatues.PageLoaded, LocalCheckStatues.Failed, LoginStatues.Failed, null, "error：" + msg), "registerpage");
                return;
            }
            // The button is disabled before the request is sent, so it cannot start a second
            // countdown while this one runs.
            CodeButtonEnabled = false;
            TimeSpan time = TimeSpan.FromSeconds(59d);
            // The countdown starts at 59 s, and each one-second tick shows time.Seconds and then
            // subtracts a second. The label reads 59, 58 … 1 over the first 59 ticks, and the 60th
            // tick, finding zero, restores the resend label, enables the button and stops the
            // timer. Ticks run on the application's dispatcher, so the bound properties change on
            // the UI thread.
            smsTimer = new DispatcherTimer(new TimeSpan(0, 0, 1), DispatcherPriority.Normal, (a, b) =>
                                                       {
                                                           if (time == TimeSpan.Zero)
                                                           {
                                                               CodeMsg = "重新发送验证码";
                                                               CodeButtonEnabled = true;
                                                               smsTimer.Stop();
                                                           }
                                                           else
                                                           {
                                                               CodeMsg = time.Seconds + " 秒后可重新发送";
                                                               time = time.Add(TimeSpan.FromSeconds(-1));
                                                           }
                                                       }, Application.Current.Dispatcher);
            smsTimer.Start();
            Task.Factory.StartNew(() =>
            {
                // The account string goes to the SMS service with the REG type. The continuation
                // acts only when the reply is not Ok.
                NetSMSCode sms = new NetSMSCode(this._AccountString, NetSMSCodeType.REG);
                sms.Fire();
                return sms;
            }).ContinueWith((rest) =>
            {
                if (rest.Result.Code.Value != NetCodeValue.Ok)
                {
                    Messenger.Default.Send<LoginPageResult>(new LoginPageResult(PageStatues.PageLoaded, LocalCheckStatues.Failed, LoginStatues.Failed, null, "error：" + rest.Result.Message), "registerpage");
                    // A failed request ends the countdown and enables the button again at once,
                    // so a new request starts a fresh countdown.
                    smsTimer.Stop();
                    CodeMsg = "重新发送验证码";
                    CodeButtonEnabled = true;

                }
            });
        }

        private void KeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == System.Windows.Input.Key.Return)
                Register();
        }

        /// <summary>
        /// Checks only what an SMS request needs: a non-blank account that passes IsPhoneNum. It
        /// returns at the first failing rule, with that rule's message in msg.
        /// </summary>
        public bool SMSCheck(out string msg)
        {
            msg = "";
            if (string.IsNullOrWhiteSpace(this.AccountString))
            {
                msg = "手机号不能为空";
                return false;
            }

            if (!this._AccountString.IsPhoneNum())
            {
                msg = "请输入正确的手机号";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rules run in order and the first failure wins: non-blank phone, valid phone format,
        /// non-blank password, IsValidPassword (which may set msg itself through ref), then a
        /// non-blank register code. The code's format is not checked here.
        /// </summary>
        public bool AccountCheck(out string msg)
        {
            msg = "";
            if (string.IsNullOrWhiteSpace(this.AccountString))
            {
                msg = "手机号不能为空";
                return false;
            }

            if (!this.AccountString.IsPhoneNum())
            {
                msg = "请输入正确的手机号";
                return false;
            }

            if (string.IsNullOrWhiteSpace(this.PasswordString))
            {
                msg = "密码不能为空";
                return false;
            }
            if (!this.PasswordString.IsValidPassword(ref msg))
                return false;

            if (string.IsNullOrWhiteSpace(this.RegisterCode))
            {
                msg = "请输入有效验证码";
                return false;
            }

            return true;
        }
    }
}
