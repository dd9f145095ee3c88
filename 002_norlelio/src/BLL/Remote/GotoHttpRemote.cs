using System;
using System.Diagnostics;
using briredor.Tools;

namespace norlelio.BLL.Remote
{
    /// <summary>
    /// Remote help (menu "远程协助"): opens the remote-assistance page in the default browser,
    /// where the user starts a session with support.
    /// </summary>
    public class GotoHttpRemote
    {
        /// <summary>
        /// The remote-assistance page.
        /// </summary>
        private const string RemoteAddress = "https://accelerator.example/#/remote";

        /// <summary>
        /// Hands the address to the shell; a failure is logged and not rethrown.
        /// </summary>
        public void StartRemote()
        {
            try
            {
                Process.Start(new ProcessStartInfo(RemoteAddress));
            }
            catch (Exception e)
            {
                ErrorHelper.ErrorPutting(e, "StartRemote", GlobalErrorType.File, true);
            }
        }
    }
}
