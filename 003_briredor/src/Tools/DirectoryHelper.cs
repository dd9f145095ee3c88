using System.IO;

namespace briredor.Tools
{
    public static class DirectoryHelper
    {
        /// <summary>
        /// Deletes the files in dir; with includeFiles also its sub-folders and all they hold. A
        /// file or folder that is in use is left in place.
        /// </summary>
        public static void DeleteFolder(string dir, bool includeFiles)
        {
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
                return;
            foreach (string file in Directory.GetFiles(dir))
            {
                try { File.Delete(file); }
                catch (IOException) { }
                catch (System.UnauthorizedAccessException) { }
            }
            if (!includeFiles)
                return;
            foreach (string sub in Directory.GetDirectories(dir))
            {
                try { Directory.Delete(sub, true); }
                catch (IOException) { }
                catch (System.UnauthorizedAccessException) { }
            }
        }
    }
}
