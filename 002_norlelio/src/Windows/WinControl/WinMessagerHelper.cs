using System;
using System.Runtime.InteropServices;

namespace norlelio.Windows.WinControl
{
    /// <summary>
    /// Messages to the threads of another copy of the client (user32).
    /// </summary>
    public static class WinMessagerHelper
    {
        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostThreadMessage(int threadId, uint msg, IntPtr wParam, IntPtr lParam);
    }
}
