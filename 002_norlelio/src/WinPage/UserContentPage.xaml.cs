using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using norlelio.BLL.AcceleService;
using norlelio.BLL.Model;
using norlelio.ViewModel;
using briredor.KKLog;
using briredor.Tools;
using briredor.BLL.NetService;
using GalaSoft.MvvmLight.Command;
using norlelio.Windows;
using GalaSoft.MvvmLight.Threading;
using norlelio.LocalModel;
using norlelio.UI.Windows;

namespace norlelio.WinPage
{
    /// <summary>
    /// UserContentPage.xaml 的交互逻辑
    /// </summary>
    public partial class UserContentPage : Page
    {
        public UserContentPage()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(this.UserContentPage_Loaded);

        }

        private void UserContentPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The page holds no state of its own. Each Loaded calls Init again and rebinds to its
            // result.
            this.DataContext = ViewModelLocator.UserInfoContent.Init();
        }
    }
}
