/*
 * Opens an Alipay payment and polls the order until it is paid. On load, the view model's Data
 * string is passed to Process.Start, and a dispatcher timer queries the order every two seconds
 * using the user's token. A status of 1 stops polling and sets IsFinish, while any other status on
 * a successful query logs a waiting event. Closing the window stops the timer.
 */
using System;
using System.Windows;
using norlelio.UI.Windows;
using norlelio.ViewModel;
using briredor.BLL.NetService;
using briredor.BLL.Model;
using briredor.KKLog;
using System.Diagnostics;
using norlelio.LocalModel;
using System.Windows.Threading;

namespace norlelio.Windows
{
    /// <summary>
    /// ALPayWin.xaml 的交互逻辑
    /// </summary>
    public partial class ALPayWin : WindowBase
    {
        /// <summary>
        /// Created only in Loaded, so it is still null if the window closes before loading, which
        /// is why Stop is called through a null-conditional.
        /// </summary>
        private DispatcherTimer payTimer;

        public ALPayWin()
        {
            this.InitializeComponent();
            this.Loaded += ALPayWin_Loaded;
            this.Closed += ALPayWin_Closed;
        }

        private void ALPayWin_Closed(object sender, EventArgs e)
        {
            payTimer?.Stop();
        }

        private void ALPayWin_Loaded(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo((DataContext as PurchaseOrderViewModel).Data));

            //订单轮询
            payTimer = new DispatcherTimer(new TimeSpan(0, 0, 2), DispatcherPriority.Normal, payQueryHandler, App.Current.Dispatcher);
        }

        private void payQueryHandler(object sender, EventArgs e)
        {
            // No query is sent until the order has an ID; until then the tick simply passes.
            if (!string.IsNullOrEmpty((DataContext as PurchaseOrderViewModel).OrderID))
            {
                NetQueryPurchaseOrder queryOrder = new NetQueryPurchaseOrder(ViewModelLocator.UserLogInfo.UserInfo.Token, (DataContext as PurchaseOrderViewModel).OrderID);
                queryOrder.Fire();
                // A query that does not come back OK does nothing, leaving the next two-second
                // tick to try again.
                if (queryOrder.Code.Value == NetStatusCode.OK)
                {
                    if (queryOrder.OrderStatus == 1)
                    {
                        payTimer.Stop();
                        (DataContext as PurchaseOrderViewModel).IsFinish = true;
                    }
                    else
                    {
                        var vm = DataContext as PurchaseOrderViewModel;
                        KKLogServer.Instance.LogPost(new KKPurchaseStatus()
                        {
                            OrderID = vm.OrderID,
                            PayStatus = KKPayStatus.WAITING,
                            PayMethod = PayMethod.ALIPAY.Value
                        }, ViewModelLocator.UserLogInfo.UserInfo?.UID);
                    }
                }
            }
        }
    }
}
