/*
 * Shows a time-purchase page whose view model is initialised off the UI thread on first load and
 * bound only when that initialisation reports success. The view model is taken from the PayWin
 * registered under the purchase window key. Init runs in a background task, and the continuation
 * goes back to the UI dispatcher to set DataContext and move PayState from Loading to Successful.
 * A failed Init clears the first-load guard, so the next Loaded event tries again.
 */
using GalaSoft.MvvmLight.Threading;
using norlelio.LocalModel;
using norlelio.ViewModel;
using briredor.Tools;
using norlelio.Windows;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;

namespace norlelio.WinPage
{
    /// <summary>
    /// TimePayPage.xaml 的交互逻辑
    /// </summary>
    public partial class TimePayPage : Page
    {
        bool first = false;
        /// <summary>
        /// Defaults to Loading through its metadata, and only the successful load path changes it,
        /// so the XAML can show a loading view until then.
        /// </summary>
        public static readonly DependencyProperty PayStateProperty = DependencyProperty.Register("PayState", typeof(PayPageStatus), typeof(TimePayPage), new PropertyMetadata(PayPageStatus.Loading));

        /// <summary>
        /// 该页面的加载状态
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

        public TimePayPage()
        {
            this.InitializeComponent();
            this.Loaded += TimePayPage_Loaded;

        }

        private void TimePayPage_Loaded(object sender, RoutedEventArgs e)
        {
            //禁止加载多次
            if (first) return;
            // Set before the background work starts, so another Loaded event arriving while Init
            // is still running does not start a second Init.
            first = true;

            //获取充值页面,用于单例访问ViewModel
            var vm = WindowManagementHelper.GetWin<PayWin>(WindowsResources.PurchaseWin)
                .TimePayModelDataContext as TimePayViewModel;

            //进入异步线程(异步初始化页面)
            Task.Factory.StartNew(() =>
            {
                return vm.Init();
            }).ContinueWith((p) =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    try
                    {
                        // Reading Result of a faulted task throws an AggregateException, which
                        // lands in the catch below and is reported instead of crashing the
                        // dispatcher callback.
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
