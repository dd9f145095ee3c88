/*
 * Code-behind for the exit window, which only loads its XAML layout.
 */
using norlelio.UI.Windows;


namespace norlelio
{
    /// <summary>
    /// ExitWin.xaml 的交互逻辑
    /// </summary>
    public partial class ExitWin : WindowBase
    {
        public ExitWin()
        {
            InitializeComponent();
        }
    }
}
