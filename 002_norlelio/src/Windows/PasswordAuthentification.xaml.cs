using norlelio.ViewModel;
using System;
using System.Threading;

namespace norlelio.Windows
{
    /// <summary>
    /// PasswordAuthentification.xaml 的交互逻辑
    /// </summary>
    public partial class PasswordAuthentification : norlelio.UI.Windows.WindowBase
    {
        public PasswordAuthentification()
        {
            InitializeComponent();
        }

        private void Popup_Opened(object sender, EventArgs e)
        {
            // Captured when the popup opens, so the reset reaches this instance even if
            // DataContext changes.
            var viewModel = this.DataContext as PasswordAuthentificationViewModel;
            // No period: this fires once, 1500 ms after opening, on a thread-pool thread rather
            // than the UI thread.
            new Timer(a =>
            {
                viewModel.ToolTips = false;
            }, null, 1500, Timeout.Infinite);
        }
    }
}
