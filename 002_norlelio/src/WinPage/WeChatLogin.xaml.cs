/*
 * Hosts a WeChat login page. The constructor hands the browser control to the shared login view
 * model, Loaded binds the page to what InitQrCode returns, and Unloaded disposes the view model.
 */
using System.Windows;
using System.Windows.Controls;
using norlelio.ViewModel;

namespace norlelio.WinPage
{
    /// <summary>
    /// WeChatLogin.xaml 的交互逻辑
    /// </summary>
    public partial class WeChatLogin : Page
    {
        public WeChatLogin()
        {
            InitializeComponent();

            // Must come after InitializeComponent, which is what creates minwebbrowser.
            ViewModelLocator.MiniWeChatLogin.WebBrowserInit(minwebbrowser);

            Loaded += WeChatLogin_Loaded;
            Unloaded += WeChatLogin_Unloaded;

        }

        private void WeChatLogin_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModelLocator.MiniWeChatLogin?.Dispose();
        }

        private void WeChatLogin_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = ViewModelLocator.MiniWeChatLogin.InitQrCode();
        }
    }
}
