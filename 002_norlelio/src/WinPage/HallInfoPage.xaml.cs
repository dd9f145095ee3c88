/*
 * Code-behind for a WPF page whose only logic keeps a list's selection changes from travelling
 * further up the element tree.
 */
using System.Windows.Controls;

namespace norlelio.WinPage
{
    /// <summary>
    /// HallInfoPage.xaml 的交互逻辑
    /// </summary>
    public partial class HallInfoPage : Page
    {
        public HallInfoPage()
        {
            InitializeComponent();
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marking the routed event handled stops ancestor elements from reacting to this
            // list's selection changes.
            e.Handled = true;
        }
    }
}
