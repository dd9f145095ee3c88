/*
 * Backs the redeem-code window. SubmitCommand sends the entered code with the user's token on a
 * background task, then reports the outcome in the shared message window on the UI thread. A blank
 * code is rejected before any request is made. CleanCommand only closes the redeem window.
 */
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using briredor.BLL.NetService;
using norlelio.Windows;
using briredor.Tools;
using GalaSoft.MvvmLight.Threading;

namespace norlelio.ViewModel
{
    public class ExchangeCodeViewModel : ViewModelBase
    {
        private string _ExchangeCode;
        public string ExchangeCode
        {
            get
            {
                return _ExchangeCode;
            }
            set { this.Set(() => ExchangeCode, ref _ExchangeCode, value); }
        }

        #region 命令
        public RelayCommand CleanCommand { get; set; }
        public RelayCommand SubmitCommand { get; set; }
        #endregion

        public ExchangeCodeViewModel()
        {
            CleanCommand = new RelayCommand(Clean);
            SubmitCommand = new RelayCommand(Submit);
        }

        /// <summary>
        /// 充值提交
        /// </summary>
        private void Submit()
        {
            // Null, empty or whitespace-only input all count as missing, and the message window
            // opens without contacting the server.
            if (string.IsNullOrWhiteSpace(ExchangeCode))
            {
                ViewModelLocator.MessageWin.Message = "兑换失败：请输入兑换码。";

                WindowManagementHelper.WinShow<MessageWin>(WindowsResources.MessageWin, WindowsResources.ExchangeCodeWin, true, ViewModelLocator.MessageWin);
                return;
            }

            // The request runs on a task. The continuation reads its result and hands all
            // message-window work to the UI thread.
            Task.Factory.StartNew<NetRedeemCode>(() =>
            {
                NetRedeemCode netRedeemCode = new NetRedeemCode( ViewModelLocator.UserLogInfo.UserInfo.Token,ExchangeCode);
                netRedeemCode.Fire();
                return netRedeemCode;
            }).ContinueWith(rest =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    // The code is cast to int and only 200 counts as success. In that case the
                    // user info is refreshed before the success text is set.
                    if ((int)rest.Result.Code.Value == 200)
                    {
                        ViewModelLocator.UserLogInfo.UpdateUserInfo();//更新
                        ViewModelLocator.MessageWin.Message = "兑换成功！";
                    }
                    else
                    {
                        ViewModelLocator.MessageWin.Message = "兑换失败：" + rest.Result.Message;
                    }
                    WindowManagementHelper.WinShow<MessageWin>(WindowsResources.MessageWin, WindowsResources.ExchangeCodeWin, true, ViewModelLocator.MessageWin);
                });
            });
        }

        /// <summary>
        /// 清除数据
        /// </summary>
        private void Clean()
        {
            // Closes the redeem window and leaves ExchangeCode as it is on this view model.
            WindowManagementHelper.WinClose(WindowsResources.ExchangeCodeWin);
        }
    }
}
