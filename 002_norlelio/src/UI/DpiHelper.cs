/*
 * Reads and changes the DPI awareness of the current process, choosing the Win32 call by OS
 * version, and caches whether code runs in a WPF designer. TrySetPerMonitorDpiAware reads the
 * current mode through GetDpiAwareness and only requests a new one while the process is still
 * DPI-unaware.
 */
using System;
using System.ComponentModel;
using System.Windows;
using norlelio.UI.Win32;

namespace norlelio.UI
{
    public static class DpiHelper
    {
        private static bool? isInDesignMode;
        public static bool IsInDesignMode
        {
            get
            {
                if (!isInDesignMode.HasValue)
                {
                    // Evaluated once on a throwaway DependencyObject; later reads return the
                    // cached value.
                    isInDesignMode = DesignerProperties.GetIsInDesignMode(new DependencyObject());

                }
                return isInDesignMode.Value;
            }
        }
        public static ProcessDpiAwareness GetDpiAwareness()
        {
            if (OSVersionHelper.IsWindows8Point1OrGreater)
            {
                ProcessDpiAwareness awareness;
                // IntPtr.Zero asks about the current process; a nonzero HRESULT is thrown as a
                // Win32Exception instead of returning a guessed mode.
                var hresult = NativeMethods.GetProcessDpiAwareness(IntPtr.Zero, out awareness);
                if (hresult != 0)
                    throw new Win32Exception(hresult);

                return awareness;
            }
            else if (OSVersionHelper.IsWindowsVistaOrGreater)
            {
                return NativeMethods.IsProcessDPIAware() ? ProcessDpiAwareness.SystemDpiAware : ProcessDpiAwareness.DpiUnaware;
            }
            else
            {
                return ProcessDpiAwareness.SystemDpiAware;
            }
        }

        public static bool TrySetPerMonitorDpiAware()
        {
            var existingSetting = GetDpiAwareness();
            if (existingSetting == ProcessDpiAwareness.DpiUnaware)
            {
                if (OSVersionHelper.IsWindows8Point1OrGreater)
                {
                    return NativeMethods.SetProcessDpiAwareness(ProcessDpiAwareness.PerMonitorDpiAware) == 0;
                }
                else
                {
                    return NativeMethods.SetProcessDPIAware() == 0;
                }
            }
            else
            {
                // An already-set mode is left alone; only per-monitor counts as success, so a
                // system-aware process yields false.
                return existingSetting == ProcessDpiAwareness.PerMonitorDpiAware;
            }
        }
    }
}
