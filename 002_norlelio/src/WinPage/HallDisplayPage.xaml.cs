/*
 * Code-behind for a WPF page that only loads its XAML content and adds no logic.
 */
using System.Windows.Controls;

namespace norlelio.WinPage
{
    /// <summary>
    /// HallDisplayPage.xaml 的交互逻辑
    /// </summary>
    public partial class HallDisplayPage : Page
    {
        public HallDisplayPage()
        {
            InitializeComponent();
        }
    }
}
