/*
 * Code-behind for the feedback-failed page; it only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace norlelio.WinPage
{
    /// <summary>
    /// FeedBackFailedPage.xaml 的交互逻辑
    /// </summary>
    public partial class FeedBackFailedPage : Page
    {
        public FeedBackFailedPage()
        {
            InitializeComponent();
        }
    }
}
