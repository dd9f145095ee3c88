/*
 * Reads the Windows version once, lazily, on the first property access. When RtlGetVersion returns
 * a nonzero status, the version falls back to Environment.OSVersion.
 */
using System;
using System.Runtime.InteropServices;

namespace norlelio.UI.Win32
{
    /// <summary>
    /// The real Windows version (RtlGetVersion does not hide it from programs without a
    /// compatibility manifest, as Environment.OSVersion does).
    /// </summary>
    internal static class OSVersionHelper
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct OSVERSIONINFOEX
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            /// <summary>
            /// A fixed 128-character inline buffer, so the managed layout matches the native
            /// structure.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public ushort wServicePackMajor;
            public ushort wServicePackMinor;
            public ushort wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }

        [DllImport("ntdll.dll")]
        private static extern int RtlGetVersion(ref OSVERSIONINFOEX versionInfo);

        private static readonly Lazy<Version> version = new Lazy<Version>(() =>
        {
            // The size field has to be set before the call, because the function reads it to learn
            // which structure it was given.
            var info = new OSVERSIONINFOEX { dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX)) };
            return RtlGetVersion(ref info) == 0 ? new Version(info.dwMajorVersion, info.dwMinorVersion, info.dwBuildNumber) : Environment.OSVersion.Version;
        });

        public static bool IsWindowsVistaOrGreater => version.Value >= new Version(6, 0);

        /// <summary>
        /// The read version has three parts and this one has two, so a Version with an undefined
        /// build compares lower. For example, 6.3.9600 is greater than 6.3 and gives true, so the
        /// same major and minor version counts as "or greater".
        /// </summary>
        public static bool IsWindows8Point1OrGreater => version.Value >= new Version(6, 3);
    }
}
