/*
 * Code-behind for the feedback page; it only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace norlelio.WinPage
{
    /// <summary>
    /// FeedBackPage.xaml 的交互逻辑
    /// </summary>
    public partial class FeedBackPage : Page
    {
        public FeedBackPage()
        {
            InitializeComponent();
        }
    }
}
