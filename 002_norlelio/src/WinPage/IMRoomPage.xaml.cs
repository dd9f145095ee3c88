/*
 * Implements push-to-talk for a voice room page through a global keyboard hook. Holding F2 unmutes
 * the local microphone, and releasing it mutes the microphone again, unless the room allows free
 * speaking. The page also hides a tooltip popup 1.5 seconds after it opens.
 */
using norlelio.ViewModel;
using System;
using System.Threading;
using System.Windows.Controls;

namespace norlelio.WinPage
{
    /// <summary>
    /// IMRoomPage.xaml 的交互逻辑
    /// </summary>
    public partial class IMRoomPage : Page
    {
        public IMRoomPage()
        {
            InitializeComponent();
            Hook.HookManager.KeyDown += HookManager_KeyDown;
            Hook.HookManager.KeyUp += HookManager_KeyUp;
        }

        private void HookManager_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Releasing F2 mutes without checking CurrentMike or IsMute.
            if (e.KeyCode == System.Windows.Forms.Keys.F2 && !ViewModelLocator.CurrentRoom.FreedomSpeak)
            {
                ViewModelLocator.IMAudio.tRTCManger.MuteLocalAudio(true);
            }
        }

        private void HookManager_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Unmutes only when F2 is pressed, CurrentMike is set, free speaking is off and audio
            // is muted. The IsMute check means a held key's repeated key-down events do nothing
            // after the first.
            if (e.KeyCode == System.Windows.Forms.Keys.F2 && ViewModelLocator.CurrentRoom.CurrentMike && !ViewModelLocator.CurrentRoom.FreedomSpeak && ViewModelLocator.IMAudio.tRTCManger.IsMute)
            {
                ViewModelLocator.IMAudio.tRTCManger.MuteLocalAudio(false);
            }
        }

        private void Popup_Opened(object sender, EventArgs e)
        {
            // One-shot timer: it clears ToolTips once after 1500 ms and never repeats.
            new Timer((a) =>
            {
                ViewModelLocator.CurrentRoom.ToolTips = false;
            }, null, 1500, Timeout.Infinite);
        }
    }
}
