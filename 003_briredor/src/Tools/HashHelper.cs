using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace briredor.Tools
{
    public static class HashHelper
    {
        /// <summary>
        /// MD5 of the file's bytes as lower-case hex, or empty when the file does not exist.
        /// </summary>
        public static string MD5File(string path)
        {
            if (!File.Exists(path))
                return string.Empty;
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = File.OpenRead(path))
            {
                return string.Concat(md5.ComputeHash(stream).Select(x => x.ToString("x2")));
            }
        }
    }
}
