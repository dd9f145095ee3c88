using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace briredor.Tools
{
    /// <summary>
    /// Writes a minidump of this process through dbghelp.
    /// </summary>
    public static class MiniDump
    {
        private const int MiniDumpWithDataSegs = 0x1;
        private const int MiniDumpWithHandleData = 0x4;

        [DllImport("dbghelp.dll", SetLastError = true)]
        private static extern bool MiniDumpWriteDump(IntPtr hProcess, int processId, IntPtr hFile, int dumpType, IntPtr exceptionParam, IntPtr userStreamParam, IntPtr callbackParam);

        /// <summary>
        /// Returns false when dbghelp fails; the file at path has already been created or truncated
        /// by then.
        /// </summary>
        public static bool Write(string path)
        {
            using (FileStream file = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Write))
            {
                Process process = Process.GetCurrentProcess();
                // Data segments and handle data are added to a normal dump; with no exception
                // information passed, the dump holds no exception record.
                return MiniDumpWriteDump(process.Handle, process.Id, file.SafeFileHandle.DangerousGetHandle(), MiniDumpWithDataSegs | MiniDumpWithHandleData, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            }
        }
    }
}
