/*
 * Prepares a voice page when it loads. If the user check passes, and either the page has no data
 * context or the audio view model has no user info, it initializes that info on a background task.
 * It then binds the page to the audio view model on the UI thread.
 */
using GalaSoft.MvvmLight.Threading;
using norlelio.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace norlelio.WinPage
{
    /// <summary>
    /// KKVoicePage.xaml 的交互逻辑
    /// </summary>
    public partial class KKVoicePage : Page
    {
        public KKVoicePage()
        {
            InitializeComponent();
            Loaded += KKVoicePage_Loaded;
            Unloaded += KKVoicePage_Unloaded;

        }

        private void KKVoicePage_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        private void KKVoicePage_Loaded(object sender, RoutedEventArgs e)
        {
            if (!ViewModelLocator.UserLogInfo.CheckUserInfo(true))
            {
                return;
            }
            if (DataContext == null || ViewModelLocator.IMAudio.IMUserInfo == null)
            {
                // InitIMInfo runs off the UI thread so the page is not blocked while it works.
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    ViewModelLocator.IMAudio.InitIMInfo();
                }).ContinueWith(rest =>
                {
                    // The continuation runs on a pool thread whether or not InitIMInfo succeeded,
                    // so setting DataContext is passed back to the UI thread.
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        this.DataContext = ViewModelLocator.IMAudio;
                    });
                });
            }
        }
    }
}
