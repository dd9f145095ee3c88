/*
 * Drives the payment-result step of a purchase for data-bound views. It holds order fields that
 * raise change notifications and exposes two commands. QueryOrder sends the user's token and
 * OrderID to the server and, on a 200 reply, shows a PayFinish window over the Alipay or WeChat
 * Pay window chosen by Method. RepayOrder logs a retry and closes that payment window. OrderID and
 * Method must be set before either command runs, and a null Method always means the WeChat Pay
 * window.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using briredor.BLL.Model;
using briredor.BLL.NetService;
using briredor.KKLog;
using briredor.Tools;
using norlelio.Windows;
using System;

namespace norlelio.ViewModel
{
    public class PurchaseOrderViewModel : ViewModelBase
    {
        #region 订单信息
        /// <summary>
        /// Backing fields for the bound properties below; each setter goes through MvvmLight's Set,
        /// which raises PropertyChanged only when the value actually changes.
        /// </summary>
        private string _OrderID;
        private string _OrderAccount;
        private string _OrderAmount;
        private string _OrderType;
        private string _Data;
        private bool _IsFinish;

        public string OrderID
        {
            get { return _OrderID; }
            set { Set(() => OrderID, ref _OrderID, value); }
        }

        public string OrderAccount
        {
            get { return _OrderAccount; }
            set { Set(() => OrderAccount, ref _OrderAccount, value); }
        }

        public string OrderAmount
        {
            get { return _OrderAmount; }
            set { Set(() => OrderAmount, ref _OrderAmount, value); }
        }

        public string OrderType
        {
            get { return _OrderType; }
            set { Set(() => OrderType, ref _OrderType, value); }
        }

        public string Data
        {
            get { return _Data; }
            set { Set(() => Data, ref _Data, value); }
        }

        public bool IsFinish
        {
            get { return _IsFinish; }
            set { Set(() => IsFinish, ref _IsFinish, value); }
        }

        /// <summary>
        /// Not a notifying property, so views are not told when it changes; it only picks which
        /// payment window is shown over and closed, with ALIPAY choosing Alipay and anything else,
        /// including null, choosing WeChat Pay.
        /// </summary>
        public PayMethod? Method { get; set; }
        #endregion

        #region 命令
        public RelayCommand QueryOrderCommand { get; set; }

        public RelayCommand RepayOrderCommand { get; set; }
        #endregion

        public PurchaseOrderViewModel()
        {
            QueryOrderCommand = new RelayCommand(QueryOrder);

            RepayOrderCommand = new RelayCommand(RepayOrder);
        }

        #region 方法
        private void QueryOrder()
        {
            NetQueryPurchaseOrder query = new NetQueryPurchaseOrder(ViewModelLocator.UserLogInfo.UserInfo.Token,this.OrderID);

            // Code and OrderStatus are read right after Fire, with nothing in between, so they
            // must be filled by the time it returns.
            query.Fire();

            // Any other code does nothing here: no window is shown and nothing is logged.
            if ((int)query.Code.Value == 200)
            {
                // Status 1 means paid; every other status takes the failure path.
                if (query.OrderStatus == 1)
                {//支付完成
                    // The two calls differ only in the last argument, true for the success view
                    // and false for the failure view.
                    WindowManagementHelper.WinShow<PayFinish>(WindowsResources.PayFinishWin, this.Method == PayMethod.ALIPAY ? WindowsResources.AlpayWin : WindowsResources.WeChatPayWin, true,true);

                    // The result window is shown before the payment window is closed.
                    WindowManagementHelper.WinClose(this.Method == PayMethod.ALIPAY ? WindowsResources.AlpayWin : WindowsResources.WeChatPayWin);
                }
                else
                {//支付失败
                    var win = WindowManagementHelper.WinShow<PayFinish>(WindowsResources.PayFinishWin, this.Method == PayMethod.ALIPAY ? WindowsResources.AlpayWin : WindowsResources.WeChatPayWin, true,false);

                    // On failure the payment window stays open, and the handler logs a retry, with
                    // the order ID, only when the user chose repay in the result window.
                    win.Closed += (object o, EventArgs s) =>
                    {
                        if (win.ClickRePay)
                        {
                            //重新支付，log记录这个动作
                            KKLogServer.Instance.LogPost(new KKPurchaseStatus()
                            {
                                PayStatus = KKPayStatus.PAYSTATUS_FAILED_WINCLOSED_REPAY,
                                PayMethod = (this.Method ?? PayMethod.WECHATPAY).Value,
                                OrderID = this.OrderID
                            }, ViewModelLocator.UserLogInfo.UserInfo?.UID);
                        }
                    };
                }
            }
        }

        /// <summary>
        /// Logged under a different status than a retry from the failure window, and without the
        /// order ID. A null Method is logged as WeChat Pay, the window it stands for.
        /// </summary>
        private void RepayOrder()
        {
            //重新支付，log记录这个动作
            KKLogServer.Instance.LogPost(new KKPurchaseStatus()
            {
                PayStatus = KKPayStatus.PAYSTATUS_FAILED_PAY_REPAY,
                PayMethod = (this.Method ?? PayMethod.WECHATPAY).Value
            }, ViewModelLocator.UserLogInfo.UserInfo?.UID);

            //关闭此窗口
            WindowManagementHelper.WinClose(this.Method==PayMethod.ALIPAY?WindowsResources.AlpayWin:WindowsResources.WeChatPayWin);
        }
        #endregion
    }
}
