/*
 * Binds the window to the shared UserTask view model. Clicking the help text opens a fixed page in
 * the default browser. If the launch fails, the exception is passed to ErrorHelper under the
 * "jumphelp" tag and is not rethrown.
 */
using norlelio.UI.Windows;
using briredor.Tools;
using norlelio.ViewModel;
using System.Diagnostics;
using System.Windows.Input;

namespace norlelio.Windows
{
    /// <summary>
    /// UserTaskWin.xaml Interaction logic
    /// </summary>
    public partial class UserTaskWin : WindowBase
    {
        public UserTaskWin()
        {
            this.InitializeComponent();

            this.DataContext = ViewModelLocator.UserTask;
        }

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo("https://accelerator.example/#/news/content?type=1&id=47"));
            }
            catch (System.Exception ex)
            {
                // Swallowing the exception here keeps a failed browser launch from ending the
                // window's input handling.
                ErrorHelper.ErrorPutting(ex, "jumphelp");
            }
        }
    }
}
