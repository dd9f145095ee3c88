using GalaSoft.MvvmLight.Threading;
using norlelio.UI.Windows;
using System.Windows.Media.Animation;


namespace norlelio
{
    /// <summary>
    /// ExitWin.xaml 的交互逻辑
    /// </summary>
    public partial class ExitWin : WindowBase
    {
        /// <summary>
        /// Only loads the XAML markup.
        /// </summary>
        public ExitWin()
        {
            InitializeComponent();
        }
    }
}
