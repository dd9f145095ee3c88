/*
 * Binds the page to the shared user message view model each time it loads; the constructor only
 * builds the XAML and hooks Loaded, so no DataContext is set before the first load.
 */
using System.Windows;
using System.Windows.Controls;
using norlelio.ViewModel;
namespace norlelio.WinPage
{
    /// <summary>
    /// UserSimpleMessagePage.xaml 的交互逻辑
    /// </summary>
    public partial class UserSimpleMessagePage : Page
    {
        public UserSimpleMessagePage()
        {
           
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(UserSimpleMessagePage_Loaded);
        }
      
        private void UserSimpleMessagePage_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = ViewModelLocator.UserMessager;
        }
    }
}
