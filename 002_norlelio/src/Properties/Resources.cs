using System.Diagnostics;
using System.Drawing;

namespace norlelio.Properties
{
    /// <summary>
    /// Resources the code reads.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The tray icon: the icon of the program itself.
        /// </summary>
        internal static Icon kk => Icon.ExtractAssociatedIcon(Process.GetCurrentProcess().MainModule.FileName);
    }
}
