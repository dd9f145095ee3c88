/*
 * Code-behind for a window whose constructor only loads its XAML layout.
 */
namespace norlelio
{
    /// <summary>
    /// TransferCoinWin.xaml 的交互逻辑
    /// </summary>
    public partial class TransferCoinWin : UI.Windows.WindowBase
    {
        public TransferCoinWin()
        {
            InitializeComponent();
        }
    }
}
