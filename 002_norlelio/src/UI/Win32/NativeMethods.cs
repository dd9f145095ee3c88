/*
 * Declares the constants and the P/Invoke signatures DpiAwareWindow uses. The shcore functions
 * return an HRESULT, with 0 meaning success, and callers check for 0 before using the out values.
 */
using System;
using System.Runtime.InteropServices;

namespace norlelio.UI.Win32
{
    /// <summary>
    /// The Win32 calls of the DPI helpers (user32, shcore).
    /// </summary>
    internal static class NativeMethods
    {
        public const int WM_DPICHANGED = 0x02E0;
        /// <summary>
        /// With this flag, MonitorFromWindow returns the nearest monitor, not a null handle, when
        /// the window is on no monitor.
        /// </summary>
        public const int MONITOR_DEFAULTTONEAREST = 2;
        /// <summary>
        /// Together with SWP_NOACTIVATE, this lets SetWindowPos move and resize a window without
        /// changing its z-order or activating it.
        /// </summary>
        public const uint SWP_NOZORDER = 0x0004;
        public const uint SWP_NOACTIVATE = 0x0010;

        [DllImport("shcore.dll")]
        public static extern int GetProcessDpiAwareness(IntPtr hprocess, out ProcessDpiAwareness value);

        [DllImport("shcore.dll")]
        public static extern int SetProcessDpiAwareness(ProcessDpiAwareness value);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsProcessDPIAware();

        [DllImport("user32.dll")]
        public static extern int SetProcessDPIAware();

        [DllImport("shcore.dll")]
        public static extern int GetDpiForMonitor(IntPtr hmonitor, DpiType dpiType, out uint dpiX, out uint dpiY);

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromWindow(IntPtr hwnd, int flags);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);
    }
}
