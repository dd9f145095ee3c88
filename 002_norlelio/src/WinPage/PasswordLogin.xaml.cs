/*
 * Password login page whose data context is the shared ViewModelLocator.PasswordLogin view model,
 * set once at construction.
 */
namespace norlelio.WinPage
{
    using System.Windows.Controls;


    /// <summary>
    /// PasswordLogin.xaml 的交互逻辑
    /// </summary>
    public partial class PasswordLogin : Page
    {
        public PasswordLogin()
        {
            this.InitializeComponent();
            this.DataContext = ViewModel.ViewModelLocator.PasswordLogin;
        }
    }
}
