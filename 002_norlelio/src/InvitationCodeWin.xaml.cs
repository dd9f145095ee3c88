/*
 * Shows the logged-in user's info and copies its InviteText to the clipboard. DataContext is set
 * on Loaded, and the commands are bound before InitializeComponent.
 */
using System.Windows;
using System.Threading;
using GalaSoft.MvvmLight.Command;
using norlelio.ViewModel;

namespace norlelio
{
    public partial class InvitationCodeWin
    {
        public RelayCommand CloseCommand { get; set; }

        public RelayCommand CopyCodeCommand { get; set; }

        public InvitationCodeWin()
        {
            CommandBindings.Add(
                new System.Windows.Input.CommandBinding(CloseCommand = new RelayCommand(WinClose)));
            CommandBindings.Add(
                new System.Windows.Input.CommandBinding(CopyCodeCommand = new RelayCommand(CopyCode)));

            InitializeComponent();

            Loaded += InvitationCodeWin_Loaded;
        }

        private void InvitationCodeWin_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = ViewModelLocator.UserLogInfo.UserInfo;
        }

        private void WinClose()
        {
            Close();
        }

        private void CopyCode()
        {
            // Setting the clipboard throws while another process holds it open, so the copy is
            // tried up to 10 times, 10 ms apart. After 10 failures it gives up silently, having
            // waited about 100 ms.
            for (var i = 0; i < 10; i++)
            {
                try
                {
                    Clipboard.SetDataObject(ViewModelLocator.UserLogInfo.UserInfo.InviteText);
                    break;
                }
                catch { }
                Thread.Sleep(10);
            }
        }
    }
}
