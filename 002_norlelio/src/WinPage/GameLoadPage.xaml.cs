/*
 * Page code-behind that only loads its markup and adds no state or behavior.
 */
namespace norlelio.WinPage
{
    using System.Windows.Controls;
    /// <summary>
    /// GameLoadPage.xaml 的交互逻辑
    /// </summary>
    public partial class GameLoadPage : Page
    {
        public GameLoadPage()
        {
            this.InitializeComponent();
        }
    }
}
