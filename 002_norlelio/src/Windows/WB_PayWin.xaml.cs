/*
 * Works like PayWin but hosts a single payment page. Loaded wraps WB_PayPage in a PayViewModel
 * that drives the window's minwebbrowser. Closing cleans up that view model, stops the sale
 * countdown, and refreshes user info on a background task that nothing waits on.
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
    public partial class WB_PayWin : WindowBase
    {

        public static readonly DependencyProperty PayModelDataContextProperty = DependencyProperty.Register("PayModelDataContext", typeof(object), typeof(WB_PayWin), new PropertyMetadata());
        public object PayModelDataContext
        {
            get { return GetValue(PayModelDataContextProperty); }
            set { SetValue(PayModelDataContextProperty, value); }
        }

        public WB_PayWin()
        {
            InitializeComponent();
            Closing += PayWin_Closing;
            Loaded += (o, s) =>
            {
                PayModelDataContext = new PayViewModel(new WB_PayPage(), minwebbrowser);
            };
        }

        private void PayWin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            (PayModelDataContext as PayViewModel)?.Cleanup();
            ViewModelLocator.UserLogInfo.StopSaleCountDown();
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                ViewModelLocator.UserLogInfo.UpdateUserInfo();
            });
        }
    }
}
