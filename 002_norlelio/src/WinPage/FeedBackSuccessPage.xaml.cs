/*
 * Code-behind for the feedback-success page; it only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace norlelio.WinPage
{
    /// <summary>
    /// FeedBackSuccessPage.xaml 的交互逻辑
    /// </summary>
    public partial class FeedBackSuccessPage : Page
    {
        public FeedBackSuccessPage()
        {
            InitializeComponent();
        }
    }
}
