/*
 * Groups the values an update run needs: lock and app names, version texts, installer URL and
 * checksum, temporary and install paths, and the user id.
 */
namespace briredor.Model
{
    public class UpdaterModel
    {
        public string ExeLockName { get; set; }
        public string AppName { get; set; }
        public string VerStr { get; set; }
        public string UpdateStr { get; set; }
        public string InstallerURL { get; set; }
        public string InstallerCheckSum { get; set; }
        public string TempUpdatePath { get; set; }
        public string InstallPath { get; set; }
        public string UID { get; set; }
    }
}
