/*
 * Code-behind for the game-add feedback page; it only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace norlelio.WinPage
{
    /// <summary>
    /// FeedBackGameAddPage.xaml 的交互逻辑
    /// </summary>
    public partial class FeedBackGameAddPage : Page
    {
        public FeedBackGameAddPage()
        {
            InitializeComponent();
        }
    }
}
