using System.Management;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Timers;
using norlelio.ViewModel;

namespace norlelio
{
    /// <summary>
    /// 消息窗口
    /// </summary>
    public partial class MessageWin
    {
        /// <summary>
        /// Layout and behaviour come entirely from the XAML; the constructor only loads it.
        /// </summary>
        public MessageWin()
        {
            InitializeComponent();
        }
    }
}
