/*
 * Hosts three payment pages, each wrapped in its own view model: standard pay, time-based pay and
 * SVIP pay. All three view models are handed the same minwebbrowser control. They are created in
 * the Loaded handler and exposed through object-typed dependency properties for XAML binding. When
 * the window closes, each view model is cleaned up and the user's sale countdown is stopped. The
 * user info is then refreshed on a background task, so closing does not wait for that refresh.
 */
using norlelio.UI.Windows;
using norlelio.ViewModel;
using norlelio.WinPage;
using System.Windows;

namespace norlelio.Windows
{
    /// <summary>
    /// Payment Tooltip
    /// </summary>
    public partial class PayWin : WindowBase
    {

        /// <summary>
        /// Stays null until Loaded assigns it, which is why the Closing handler uses as-casts with
        /// ?. on each property.
        /// </summary>
        public static readonly DependencyProperty PayModelDataContextProperty = DependencyProperty.Register("PayModelDataContext", typeof(object), typeof(PayWin), new PropertyMetadata());
        public object PayModelDataContext
        {
            get { return GetValue(PayModelDataContextProperty); }
            set { SetValue(PayModelDataContextProperty, value); }
        }

        public static readonly DependencyProperty TimePayModelDataContextProperty = DependencyProperty.Register("TimePayModelDataContext", typeof(object), typeof(PayWin), new PropertyMetadata());
        public object TimePayModelDataContext
        {
            get { return GetValue(TimePayModelDataContextProperty); }
            set { SetValue(TimePayModelDataContextProperty, value); }
        }
        public static readonly DependencyProperty SvipPayModelDataContextProperty =
            DependencyProperty.Register("SvipPayModelDataContext", typeof(object), typeof(PayWin), new PropertyMetadata());
        public object SvipPayModelDataContext
        {
            get { return GetValue(SvipPayModelDataContextProperty); }
            set { SetValue(SvipPayModelDataContextProperty, value); }
        }

        public PayWin()
        {
            InitializeComponent();
            Closing += PayWin_Closing;
            Loaded += (o, s) =>
            {
                // Every page shares the one minwebbrowser control, so all three view models act on
                // the same browser instance.
                PayModelDataContext = new PayViewModel(new PayPage(), minwebbrowser);
                TimePayModelDataContext = new TimePayViewModel(new TimePayPage(), minwebbrowser);
                SvipPayModelDataContext = new SvipPayViewModel(new SvipPayPage(), minwebbrowser);
            };
        }

        private void PayWin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            (PayModelDataContext as PayViewModel)?.Cleanup();
            (TimePayModelDataContext as TimePayViewModel)?.Cleanup();
            (SvipPayModelDataContext as SvipPayViewModel)?.Cleanup();
            // The countdown is stopped before the refresh is queued, so the refresh runs with the
            // countdown already halted.
            ViewModelLocator.UserLogInfo.StopSaleCountDown();
            // Fire-and-forget: nothing waits on this task or observes an exception thrown by
            // UpdateUserInfo.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                ViewModelLocator.UserLogInfo.UpdateUserInfo();
            });
        }
    }
}
