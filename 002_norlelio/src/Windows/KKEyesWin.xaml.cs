/*
 * Shows the shared KKeyes view model and initialises it on load. IsOpen records whether the window
 * is open: it is true from Loaded until Closing.
 */
using System.ComponentModel;
using System.Windows;
using norlelio.BLL.AcceleService;
using norlelio.UI.Windows;
using norlelio.ViewModel;

namespace norlelio.Windows
{
    /// <summary>
    /// KKEyesWin.xaml 的交互逻辑
    /// </summary>
    public partial class KKEyesWin : WindowBase
    {
        public bool IsOpen { get; set; }
        public KKEyesWin()
        {
            this.InitializeComponent();
            // Called in the constructor, so it runs before the window loads and before Init is
            // called on the view model.
            KKEyeController.SetKKeyesTimes(1000);
            this.Loaded += KKEyesWin_Loaded;
            this.Closing += KKEyesWin_Closing;
        }

        private void KKEyesWin_Closing(object sender, CancelEventArgs e)
        {
            this.IsOpen = false;
        }

        private void KKEyesWin_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModelLocator.KKeyes.Init();
            DataContext = ViewModelLocator.KKeyes;
            this.IsOpen = true;
        }
    }
}
