/*
 * When the audio device window closes, it calls Close on its DeviceInfoViewModel data context so
 * the view model's own closing logic runs once the window is gone.
 */
using norlelio.ViewModel;
using System;

namespace norlelio.Windows
{
    /// <summary>
    /// AudioDeviceWin.xaml 的交互逻辑
    /// </summary>
    public partial class AudioDeviceWin : UI.Windows.WindowBase
    {
        public AudioDeviceWin()
        {
            InitializeComponent();
            Closed += AudioDeviceWin_Closed;
        }

        private void AudioDeviceWin_Closed(object sender, EventArgs e)
        {
            (DataContext as DeviceInfoViewModel).Close();
        }
    }
}
