/*
 * Code-behind for an announcement view; it only loads its XAML and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace norlelio.UI.CustomControl
{
    /// <summary>
    /// IMAnnouncement.xaml 的交互逻辑
    /// </summary>
    public partial class IMAnnouncement : UserControl
    {
        public IMAnnouncement()
        {
            InitializeComponent();
        }
    }
}
