/*
 * Code-behind for a test voice page that wires a load handler and a mouse handler, both with empty
 * bodies.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace norlelio.WinPage
{
    /// <summary>
    /// KKTestVoicePage.xaml 的交互逻辑
    /// </summary>
    public partial class KKTestVoicePage : Page
    {
        public KKTestVoicePage()
        {
            InitializeComponent();
            Loaded += KKVoicePage_Loaded;
        }

        private void KKVoicePage_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Rooms_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }
    }
}
