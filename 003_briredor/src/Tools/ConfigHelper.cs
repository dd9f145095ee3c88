using System;
using System.IO;
using System.Reflection;

namespace briredor.Tools
{
    /// <summary>
    /// The client's config folder: the user's application-data folder, under the name of the
    /// program that was started.
    /// </summary>
    public static class ConfigHelper
    {
        private static Assembly CurrentAssembly { get; set; }

        public static void SetCurrentAssmbly(Assembly assembly)
        {
            CurrentAssembly = assembly;
        }

        public static string GetConfigPath()
        {
            string name = (CurrentAssembly ?? Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Name;
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), name);
        }

        /// <summary>
        /// Creates the folder sub inside the config folder when it is missing, and returns its
        /// path; an empty sub is the config folder itself.
        /// </summary>
        public static string CreateConfigDirectory(string sub)
        {
            string dir = string.IsNullOrEmpty(sub) ? GetConfigPath() : Path.Combine(GetConfigPath(), sub);
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
