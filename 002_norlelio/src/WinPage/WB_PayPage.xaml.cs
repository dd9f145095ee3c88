/*
 * Shows a payment page that initialises its view model in a background task on first load and
 * binds it only if that initialisation succeeds. The view model comes from the WB_PayWin
 * registered under the purchase window key. The continuation returns to the UI thread, sets
 * DataContext and switches PayState from Loading to Successful. On failure the first-load guard is
 * cleared so a later Loaded event tries again. Exceptions from Init surface through Result and go
 * to the error helper.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Threading;
using norlelio.LocalModel;
using norlelio.ViewModel;
using norlelio.Windows;
using briredor.Tools;
using System.Threading.Tasks;

namespace norlelio.WinPage
{
    /// <summary>
    /// WB_PayPage.xaml 的交互逻辑
    /// </summary>
    public partial class WB_PayPage : Page
    {
        bool first = false;

        public static readonly DependencyProperty PayStateProperty = DependencyProperty.Register("PayState", typeof(PayPageStatus), typeof(WB_PayPage), new PropertyMetadata(PayPageStatus.Loading));

        /// <summary>
        /// 该页面的状态
        /// </summary>
        public PayPageStatus PayState
        {
            get
            {
                return (PayPageStatus)GetValue(PayStateProperty);
            }
            set
            {
                SetValue(PayStateProperty, value);
            }
        }
        public WB_PayPage()
        {
            this.InitializeComponent();
            this.Loaded += PayPage_Loaded;
        }

        private void PayPage_Loaded(object sender, RoutedEventArgs e)
        {
            //禁止加载多次
            if (first) return;
            // Set before Init starts, so a second Loaded event arriving while the task is still
            // running does nothing.
            first = true;

            //获取充值页面 用于单利访问ViewModel
            var vm = WindowManagementHelper.GetWin<WB_PayWin>(WindowsResources.PurchaseWin)
                .PayModelDataContext as PayViewModel;

            //进入异步线程(异步初始化页面)
            Task.Factory.StartNew(() =>
            {
                return vm.Init();
            }).ContinueWith((p) =>
            {
                // Marshals back to the UI thread, because DataContext and the dependency property
                // may only be changed from there.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    try
                    {
                        if (p.Result.IsInit)
                        {
                            this.DataContext = p.Result;
                            this.PayState = PayPageStatus.Successful;
                        }
                        else
                        {
                            //如果失败,可重新加载(可能获取网页信息失败)
                            first = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorHelper.ErrorPutting(ex, "timepay_load", GlobalErrorType.Error, true);
                    }
                });
            });
        }
    }
}
