/*
 * Shows a QR code for a purchase order and polls until the order is paid. DataContext must be a
 * PurchaseOrderViewModel: its Data becomes the QR code and its OrderID is queried. Loaded draws
 * the code and starts a timer on the application dispatcher that ticks every 2 seconds. On each
 * tick the order status is queried with the user's token. Status 1 stops the timer and sets
 * IsFinish; any other status under a 200 response posts a failed-payment log entry.
 */
using norlelio.UI.Windows;
using briredor.BLL.NetService;
using briredor.KKLog;
using norlelio.ViewModel;
using QRCoder;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace norlelio.Windows
{
    /// <summary>
    /// WeChatPayWin.xaml Interaction logic
    /// </summary>
    public partial class WeChatPayWin : WindowBase
    {
        private DispatcherTimer payTimer;

        public WeChatPayWin()
        {
            this.InitializeComponent();
            this.Loaded += WeChatPayWin_Loaded;
        }

        private void WeChatPayWin_Loaded(object sender, RoutedEventArgs e)
        {
            QRCodeGenerator qrGenerator = new QRCodeGenerator();
            // ECC level Q keeps the code readable with part of it damaged. GetGraphic(20) renders
            // 20 units per module.
            QRCodeData qrCodeData = qrGenerator.CreateQrCode((this.DataContext as PurchaseOrderViewModel).Data, QRCodeGenerator.ECCLevel.Q);
            XamlQRCode qrCode = new XamlQRCode(qrCodeData);
            DrawingImage qrCodeAsXaml = qrCode.GetGraphic(20);
            this.qrcodeimg.Source = qrCodeAsXaml;

            // This DispatcherTimer constructor overload starts the timer at once. The first tick
            // fires 2 seconds after Loaded.
            this.payTimer = new DispatcherTimer(
                  new TimeSpan(0, 0, 2), DispatcherPriority.Normal, payQueryHandler,
                    Application.Current.Dispatcher);
        }

        private void payQueryHandler(object sender, EventArgs e)
        {
            // While OrderID is empty the tick does nothing and the timer keeps running, so polling
            // resumes once an ID is set.
            if (!string.IsNullOrEmpty((this.DataContext as PurchaseOrderViewModel).OrderID))
            {
                NetQueryPurchaseOrder _netQueryPurchase = new NetQueryPurchaseOrder(ViewModelLocator.UserLogInfo.UserInfo.Token,
                   (this.DataContext as PurchaseOrderViewModel).OrderID);
                _netQueryPurchase.Fire();
                // The result is read right after Fire returns. A response code other than 200
                // leaves the timer running for the next tick.
                if ((int)_netQueryPurchase.Code.Value == 200)
                {
                    if (_netQueryPurchase.OrderStatus == 1)
                    {
                        // Stopping first means no later tick re-queries the finished order.
                        payTimer.Stop();
                        (this.DataContext as PurchaseOrderViewModel).IsFinish = true;
                       
                    }
                    else
                    {
                        // Runs on every tick where the order is not yet paid, so a pending order
                        // posts a Fail entry every 2 seconds.
                        PurchaseOrderViewModel viewModel = (this.DataContext as PurchaseOrderViewModel);
                        KKLogServer.Instance.LogPost(
                            new KKPurchaseStatus()
                            {
                                OrderID = viewModel.OrderID,
                                PayStatus = KKPayStatus.Fail,
                                PayMethod = briredor.BLL.Model.PayMethod.WECHATPAY.Value
                            }, ViewModelLocator.UserLogInfo.UserInfo?.UID);
                    }
                }
            }
        }
    }
}
