/*
 * Signs a user in with an account and password, and reports each stage of the attempt to the login
 * page as LoginPageResult messages under the "passwordloginpage" token. On construction it
 * restores the first stored account, and if auto-login is on and both fields are filled it submits
 * at once. SubmitLogin checks the fields locally, then calls the login service and the user-info
 * service on a worker task. Service failures are sent from inside that task, and the success
 * message comes from a continuation. After a good login the account is stored again, with its
 * encrypted password only when auto-login is on.
 */
namespace norlelio.ViewModel
{
    using System;
    using System.Diagnostics;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;
    using GalaSoft.MvvmLight.Threading;
    using briredor.BLL.NetService;
    using briredor.Extension;
    using briredor.KKLog;
    using briredor.Tools;
    using Config;
    using norlelio.LocalModel;

    public class PasswordLoginViewMode : ViewModelBase
    {
        private string _AccountString;
        private string _PasswordString;
        private bool _AutoLogin;

        public string AccountString { get { return this._AccountString; } set { Set<string>(() => this.AccountString, ref this._AccountString, value); } }

        public string PasswordString { get { return this._PasswordString; } set { Set<string>(() => this.PasswordString, ref this._PasswordString, value); } }

        /// <summary>
        /// The setter writes the flag to the shared system config before raising the change. The
        /// config is therefore updated on every assignment, including the constructor's, which
        /// copies the config's own value back.
        /// </summary>
        public bool AutoLogin { get { return this._AutoLogin; } set { ViewModelLocator.SettingConfig.SystemConfig.AutoLogin = value; Set<bool>(() => this.AutoLogin, ref this._AutoLogin, value); } }

        public RelayCommand ForgottenPaswwordCommand { get; set; }
        public RelayCommand SubmitCommand { get; set; }

        public ICommand KeyDownCommand { get; set; }

        public PasswordLoginViewMode()
        {
            this.SubmitCommand = new RelayCommand(this.SubmitLogin);
            this.ForgottenPaswwordCommand = new RelayCommand(this.ForgottenPaswword);
            this.KeyDownCommand = new RelayCommand<KeyEventArgs>(this.KeyDown);
            // AutoLogin must be set before InitAccount, because InitAccount reads it to decide
            // whether to submit straight away.
            this.AutoLogin = ViewModelLocator.SettingConfig.SystemConfig.AutoLogin;
            this.InitAccount();
        }

        private void KeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == System.Windows.Input.Key.Return)
                this.SubmitLogin();
        }

        private void InitAccount()
        {
            // Only the first stored entry is used. With no store or an empty list, both fields
            // keep their current values, which are null on a new instance.
            AccountStore ac = AccountStore.Get();
            if (ac != null && ac.Instances.Count > 0)
            {
                AccountItem item = ac.Instances[0];
                this.AccountString = item.Account;
                // An empty stored password is left undecrypted, matching how SubmitLogin saves the
                // account when auto-login is off.
                if (!string.IsNullOrEmpty(item.Password))
                    this.PasswordString = PasswordProtect.DecryptPassword(item.Password);
            }
            // Auto-submit needs all three conditions: auto-login on, a non-blank account and a
            // non-blank password. A saved account without a password only fills the account box.
            if (this.AutoLogin && !string.IsNullOrWhiteSpace(this.PasswordString) && !string.IsNullOrWhiteSpace(this.AccountString))
            {
                this.SubmitLogin();
            }
        }

        /// <summary>
        /// Returns the first stored account name, or an empty string when there is no store or it
        /// holds no entries. Unlike InitAccount, it never reads the password.
        /// </summary>
        public static string GetAccountStore()
        {
            AccountStore ac = AccountStore.Get();
            if (ac != null && ac.Instances.Count > 0)
            {
                AccountItem item = ac.Instances[0];
                return item.Account;
            }
            return string.Empty;
        }

        private void SubmitLogin()
        {
            // A blank or whitespace-only account or password stops here with a local-check
            // failure, and no request is made.
            if (!this.AccountCheck())
            {
                Messenger.Default.Send<LoginPageResult>(new LoginPageResult(PageStatues.PageLoaded, LocalCheckStatues.Failed, LoginStatues.Failed, null, "账号密码不能为空"), "passwordloginpage");
                return;
            }

            // The page is told a login is in progress before the worker task starts.
            Messenger.Default.Send<LoginPageResult>(new LoginPageResult(PageStatues.PageLoaded, LocalCheckStatues.Default, LoginStatues.Logining, null, ""), "passwordloginpage");
            Task.Factory.StartNew(() =>
                {
                    try
                    {
                        NetLogin netlogin = new NetLogin(this._AccountString, this._PasswordString);
                        netlogin.Fire();
                        // The attempt is logged with the service's code and message whether or not
                        // it succeeded.
                        KKLogServer.Instance.LogPost(new KKLoginAction { Account = this._AccountString, Msg = netlogin.Message ,StatusCode = netlogin.Code.Value.ToString() }, netlogin.UID);
                        if (netlogin.Code.Value == NetCodeValue.Ok)
                        {
                            // The login token is used to fetch the user profile, and the login
                            // only counts as done when this second call also returns Ok.
                            NetUserInfo info = new NetUserInfo(netlogin.Token);
                            info.Fire();

                            if (info.Code.Value != NetCodeValue.Ok)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Messenger.Default.Send<LoginPageResult>(new LoginPageResult(PageStatues.PageLoaded, LocalCheckStatues.Successful, LoginStatues.Failed, null, info.Message), "passwordloginpage");
                                });
                                return null;
                            }
                            else
                            {
                                // With auto-login on, the password is kept encrypted so
                                // InitAccount can decrypt it on the next start. Otherwise an empty
                                // password is stored with the account.
                                if (this.AutoLogin)
                                    AccountStore.Store(this.AccountString, PasswordProtect.EncryptPassword(this.PasswordString));
                                else
                                    AccountStore.Store(this.AccountString, string.Empty);
                                return info;
                            }

                        }
                        else
                        {
                            // Each part is added only when it applies, and the parts are joined
                            // with no separator. For example, a failed HTTP status plus a server
                            // message gives "http_code:" and its description, followed straight by
                            // the message text.
                            StringBuilder errorbuilder = new StringBuilder();
                            if (netlogin.HttpStatusCode != HttpStatusCode.OK)
                            {
                                errorbuilder.Append("http_code:" + EnumHelper.GetDescription(netlogin.HttpStatusCode));
                            }

                            if (netlogin.WebExceptionStatusCode != WebExceptionStatus.Success)
                            {
                                errorbuilder.Append("error_code:" + netlogin.WebExceptionStatusCode.GetWebExceptionStatusDescription());
                            }

                            if (!string.IsNullOrWhiteSpace(netlogin.Message))
                            {
                                errorbuilder.Append(netlogin.Message);
                            }
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Messenger.Default.Send<LoginPageResult>(new LoginPageResult(PageStatues.PageLoaded, LocalCheckStatues.Successful, LoginStatues.Failed, null, errorbuilder.ToString()), "passwordloginpage");
                            });

                        }
                        return null;
                    }
                    catch (Exception ex)
                    {
                        // An exception anywhere in the requests is logged and reported as a
                        // local-check failure with the exception message, and the task returns
                        // null.
                        ex.ErrorPutting("Login");
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Messenger.Default.Send<LoginPageResult>(new LoginPageResult(PageStatues.PageLoaded, LocalCheckStatues.Failed, LoginStatues.Failed, null, "error：" + ex.Message), "passwordloginpage");
                        });

                        return null;
                    }
                }).ContinueWith((logstate) =>
                   {
                       // A null result means a failure was already sent from the worker task, so
                       // only a non-null result sends the success message with the fetched user.
                       // This runs on the synchronization context captured when SubmitLogin was
                       // called.
                       if (logstate.Result != null)
                       {
                            Messenger.Default.Send<LoginPageResult>(new LoginPageResult(PageStatues.PageLoaded, LocalCheckStatues.Successful, LoginStatues.Successful, logstate.Result.User, ""), "passwordloginpage");
                        }
                   }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());

        }

        private void ForgottenPaswword()
        {
            Process.Start(new ProcessStartInfo("https://account.example/user/reset_password"));
        }

        private bool AccountCheck()
        {
            if (string.IsNullOrWhiteSpace(this._AccountString) || string.IsNullOrWhiteSpace(this._PasswordString))
                return false;
            return true;
        }
    }
}
