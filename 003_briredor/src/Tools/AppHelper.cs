using System;
using System.Configuration;
using System.IO;
using System.Reflection;

namespace briredor.Tools
{
    /// <summary>
    /// What the running client says of itself in its requests and logs.
    /// </summary>
    public static class AppHelper
    {
        private static readonly object locker = new object();

        /// <summary>
        /// The version of the program that was started.
        /// </summary>
        public static string GetVersion()
        {
            return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version.ToString();
        }

        /// <summary>
        /// The channel the client was handed out through: the "channel" setting of the program's
        /// config file, empty when it has none.
        /// </summary>
        public static string GetChannel()
        {
            return ConfigurationManager.AppSettings["channel"] ?? string.Empty;
        }

        /// <summary>
        /// This installation's id, made once and kept in the config folder.
        /// </summary>
        public static string GetGuid()
        {
            lock (locker)
            {
                string file = Path.Combine(ConfigHelper.CreateConfigDirectory(""), "guid");
                if (File.Exists(file))
                {
                    string kept = File.ReadAllText(file).Trim();
                    if (!string.IsNullOrEmpty(kept))
                        return kept;
                }
                string guid = Guid.NewGuid().ToString("N");
                File.WriteAllText(file, guid);
                return guid;
            }
        }
    }
}
