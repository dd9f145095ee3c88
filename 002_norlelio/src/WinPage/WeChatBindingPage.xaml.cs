/*
 * Binds the page to the shared WeChat binding view model when it loads; the constructor only
 * builds the XAML and hooks Loaded.
 */
using System.Windows;
using System.Windows.Controls;
using norlelio.ViewModel;

namespace norlelio.WinPage
{
    /// <summary>
    /// WeChatBindingPage.xaml 的交互逻辑
    /// </summary>
    public partial class WeChatBindingPage : Page
    {
        public WeChatBindingPage()
        {
            InitializeComponent();
            Loaded += WeChatBindingPage_Loaded;
        }

        private void WeChatBindingPage_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = ViewModelLocator.WeChatBinding;
        }
    }
}
