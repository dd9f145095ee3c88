/*
 * Code-behind for a feedback page that binds to the shared user-info content view model once the
 * page is loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace norlelio.WinPage
{
    /// <summary>
    /// FeedBackPersonalInfoPage.xaml 的交互逻辑
    /// </summary>
    public partial class FeedBackPersonalInfoPage : Page
    {
        public FeedBackPersonalInfoPage()
        {
            InitializeComponent();
            this.Loaded += FeedBackPersonalInfoPage_Loaded;
        }

        private void FeedBackPersonalInfoPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Because this is set in the Loaded handler, it is assigned again each time the page
            // loads.
            this.DataContext = ViewModel.ViewModelLocator.UserInfoContent;
        }
    }
}
