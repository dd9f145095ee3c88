/*
 * Transfers coins from the logged-in user to another phone number and shows each outcome in a
 * message window owned by the transfer window. Submit checks the recipient, the amount and, for
 * larger amounts, an auth code, then sends the transfer on a worker task and handles the reply on
 * the UI thread. GetAuthCode requests a verification SMS for the current user's token and runs a
 * 59-second countdown on the code button. A successful transfer refreshes the shared user info and
 * closes the window.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using briredor.BLL.Model;
using briredor.BLL.NetService;
using briredor.Tools;
using norlelio.Windows;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace norlelio.ViewModel
{
    public class TransferCoinViewModel : ViewModelBase
    {
        private string _AccountString;

        public string AccountString
        {
            get { return this._AccountString; }
            set { this.Set<string>(() => this.AccountString, ref this._AccountString, value); }
        }

        private string _CodeMsg;

        public string CodeMsg
        {
            get { return this._CodeMsg; }
            set { this.Set<string>(() => this.CodeMsg, ref this._CodeMsg, value); }
        }

        private string _AuthCode;

        public string AuthCode
        {
            get { return this._AuthCode; }
            set { this.Set<string>(() => this.AuthCode, ref this._AuthCode, value); }
        }

        private string _Amount;

        public string Amount
        {
            get { return this._Amount; }
            set { this.Set<string>(() => this.Amount, ref this._Amount, value); }
        }

        private string _MarkMsg;

        public string MarkMsg
        {
            get { return this._MarkMsg; }
            set { this.Set<string>(() => this.MarkMsg, ref this._MarkMsg, value); }
        }

        private bool _CodeButtonEnabled;

        public bool CodeButtonEnabled
        {
            get { return this._CodeButtonEnabled; }
            set { this.Set<bool>(() => this.CodeButtonEnabled, ref this._CodeButtonEnabled, value); }
        }

        /// <summary>
        /// Read from the shared login state on every access, so it reflects the latest
        /// UpdateUserInfo call. Nothing here raises a change for it.
        /// </summary>
        public UserInfo UserInfo
        {
            get { return ViewModelLocator.UserLogInfo.UserInfo; }
        }

        public RelayCommand CleanCommand { get; set; }
        public RelayCommand SubmitCommand { get; set; }
        public RelayCommand GetAuthCodeCommand { get; set; }


        public TransferCoinViewModel() : base()
        {
            this.CleanCommand = new RelayCommand(this.Clean);
            this.SubmitCommand = new RelayCommand(this.Submit);
            this.GetAuthCodeCommand = new RelayCommand(this.GetAuthCode);
            this.CodeButtonEnabled = true;
            this.CodeMsg = "获取验证码";
        }

        /// <summary>
        /// Closing the window is all this does; no fields are reset.
        /// </summary>
        private void Clean()
        {
            WindowManagementHelper.WinClose(Windows.WindowsResources.TransfercoinWin);
        }

        private void Submit()
        {
            string msg = string.Empty;
            if (!this.AccountCheck(out msg))
            {
                ViewModelLocator.MessageWin.Message = msg;
                // The text is set on the shared message view model before the window is shown, so
                // the window opens with it.
                WindowManagementHelper.WinShow<MessageWin>(WindowsResources.MessageWin, WindowsResources.TransfercoinWin, true, ViewModelLocator.MessageWin);
                return;
            }

            Task.Factory.StartNew(() =>
            {
                // Account, auth code and note are trimmed, and the null-conditional keeps null
                // values as null. The amount is sent as typed, after AccountCheck has parsed it as
                // a whole number.
                NetCoinTransfer net = new NetCoinTransfer(ViewModelLocator.UserLogInfo.UserInfo.Token,
                    this.AccountString?.Trim(),
                    this.Amount,
                    this.AuthCode?.Trim(),
                    this.MarkMsg?.Trim());
                net.Fire();
                return net;
            }).ContinueWith((rest) =>
            {
                // The continuation may run on a pool thread, so all window and view-model work is
                // moved to the UI thread.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    if (rest.Result.Code.Value == NetCodeValue.Ok)
                    {
                        // The balance is refreshed before the success message, and the window
                        // closes after the message is shown.
                        ViewModelLocator.UserLogInfo.UpdateUserInfo();
                        ViewModelLocator.MessageWin.Message = "转赠成功！";
                        WindowManagementHelper.WinShow<MessageWin>(WindowsResources.MessageWin, WindowsResources.TransfercoinWin, true, ViewModelLocator.MessageWin);
                        this.Clean();
                    }
                    else
                    {
                        ViewModelLocator.MessageWin.Message = "转赠失败：" + rest.Result.Message;
                        WindowManagementHelper.WinShow<MessageWin>(WindowsResources.MessageWin, WindowsResources.TransfercoinWin, true, ViewModelLocator.MessageWin);
                    }
                });
            });
        }

        private DispatcherTimer smsTimer;
        private void GetAuthCode()
        {
            // No field is checked first, because the code is requested for the logged-in user's
            // token rather than a typed number.
            CodeButtonEnabled = false;
            TimeSpan time = TimeSpan.FromSeconds(59d);
            // The label counts down from 59 to 1 over 59 one-second ticks, and the 60th tick
            // restores the resend label, enables the button and stops the timer.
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
                NetSMSCode sms = new NetSMSCode(this.UserInfo.Token, NetSMSCodeType.VERIFY);
                sms.Fire();
                return sms;
            }).ContinueWith((rest) =>
            {
                // The continuation runs off the UI thread, so the failure is shown through the
                // dispatcher. It ends the countdown, so a new request starts a fresh one.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    if (rest.Result.Code.Value != NetCodeValue.Ok)
                    {
                        smsTimer.Stop();
                        CodeMsg = "重新发送验证码";
                        ViewModelLocator.MessageWin.Message = "error:" + rest.Result.Message;
                        WindowManagementHelper.WinShow<MessageWin>(WindowsResources.MessageWin, WindowsResources.TransfercoinWin, true, ViewModelLocator.MessageWin);
                        CodeButtonEnabled = true;
                    }
                });
            });
        }

        /// <summary>
        /// Rules run in order and the first failure wins: non-blank phone, valid phone format,
        /// non-blank amount, a whole number that int.TryParse accepts, at least 100, and an auth
        /// code when the amount is over 1000. A value such as "150.5", or one past the int range,
        /// fails parsing. For example, 500 passes with no code, 1000 still passes, and 1001 with a
        /// blank code fails.
        /// </summary>
        private bool AccountCheck(out string msg, bool check_code = true)
        {
            msg = "";
            if (string.IsNullOrWhiteSpace(this._AccountString))
            {
                msg = "手机号不能为空";
                return false;
            }
            if (!this._AccountString.IsPhoneNum())
            {
                msg = "请输入正确的手机号";
                return false;
            }
            if (string.IsNullOrWhiteSpace(this._Amount))
            {
                msg = "金额不能为空";
                return false;
            }
            int amount;
            if (!int.TryParse(this._Amount, out amount))
            {
                msg = "请输入正确的金额";
                return false;
            }
            if (amount < 100)
            {
                msg = "转账K币不能少于100";
                return false;
            }
            if (amount > 1000 && string.IsNullOrWhiteSpace(this.AuthCode))
            {
                msg = "验证码不能为空";
                return false;
            }
            return true;
        }
    }
}
