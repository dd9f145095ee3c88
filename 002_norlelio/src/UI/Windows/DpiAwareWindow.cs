using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using norlelio.UI.Win32;

namespace norlelio.UI.Windows
{
    /// <summary>
    /// A window that follows the DPI of the monitor it is on: when the process is per-monitor
    /// aware, its content is scaled by the monitor's DPI over the system DPI, and again whenever
    /// Windows reports a DPI change (moving to another monitor).
    /// </summary>
    public class DpiAwareWindow : Window
    {
        private HwndSource source;
        private double systemDpi = 96d;
        private double currentDpi = 96d;

        public DpiAwareWindow()
        {
            if (!DpiHelper.IsInDesignMode)
            {
                SourceInitialized += DpiAwareWindow_SourceInitialized;
            }
        }

        private void DpiAwareWindow_SourceInitialized(object sender, EventArgs e)
        {
            if (!DpiHelper.TrySetPerMonitorDpiAware())
                return;
            source = (HwndSource)PresentationSource.FromVisual(this);
            systemDpi = 96d * source.CompositionTarget.TransformToDevice.M11;
            IntPtr monitor = NativeMethods.MonitorFromWindow(source.Handle, NativeMethods.MONITOR_DEFAULTTONEAREST);
            if (NativeMethods.GetDpiForMonitor(monitor, DpiType.EffectiveDpi, out uint dpiX, out uint dpiY) == 0)
            {
                currentDpi = dpiX;
            }
            UpdateScale();
            source.AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == NativeMethods.WM_DPICHANGED)
            {
                // The low word of wParam is the new DPI; lParam points to the size Windows
                // suggests for it.
                currentDpi = wParam.ToInt32() & 0xFFFF;
                var rect = (RECT)Marshal.PtrToStructure(lParam, typeof(RECT));
                NativeMethods.SetWindowPos(hwnd, IntPtr.Zero, rect.left, rect.top, rect.right - rect.left, rect.bottom - rect.top,
                    NativeMethods.SWP_NOZORDER | NativeMethods.SWP_NOACTIVATE);
                UpdateScale();
                handled = true;
            }
            return IntPtr.Zero;
        }

        private void UpdateScale()
        {
            double scale = currentDpi / systemDpi;
            if (VisualChildrenCount > 0 && GetVisualChild(0) is FrameworkElement root)
            {
                root.LayoutTransform = new ScaleTransform(scale, scale);
            }
        }
    }
}
