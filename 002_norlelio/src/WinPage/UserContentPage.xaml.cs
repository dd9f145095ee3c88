/*
 * Binds the page to whatever Init returns on the shared user-info content view model, and does so
 * on every Loaded event, so the data is re-initialised each time the page loads.
 */
using System.Windows;
using System.Windows.Controls;
using norlelio.ViewModel;

namespace norlelio.WinPage
{
    /// <summary>
    /// UserContentPage.xaml 的交互逻辑
    /// </summary>
    public partial class UserContentPage : Page
    {
        public UserContentPage()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(this.UserContentPage_Loaded);

        }

        private void UserContentPage_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = ViewModelLocator.UserInfoContent.Init();
        }
    }
}
