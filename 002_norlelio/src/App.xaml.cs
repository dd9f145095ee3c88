using GalaSoft.MvvmLight.Threading;
using System.Windows;

namespace norlelio
{
    /// <summary>
    /// App.xaml 的交互逻辑: the application's resources, the UI dispatcher for the view models,
    /// and the main window. The process ends only through the main window's clean-up
    /// (WinViewModel, "ProcessCleanup"), which stops acceleration first.
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            DispatcherHelper.Initialize();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            MainWindow = new AccelerMainWin();
            MainWindow.Show();
        }
    }
}
