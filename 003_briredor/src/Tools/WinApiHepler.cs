/*
 * Exposes GDI's DeleteObject, which frees a GDI object handle.
 */
using System;
using System.Runtime.InteropServices;

namespace briredor.Tools
{
    public static class WinApiHepler
    {
        /// <summary>
        /// Returns false when the handle is invalid or still selected into a device context.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
    }
}
