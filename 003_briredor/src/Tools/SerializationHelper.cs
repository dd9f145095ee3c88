using System.IO;
using Newtonsoft.Json;

namespace briredor.Tools
{
    public static class SerializationHelper
    {
        public static string GetSerialization(object data)
        {
            return JsonConvert.SerializeObject(data);
        }

        /// <summary>
        /// Writes data to path as JSON, creating the folder when it is missing.
        /// </summary>
        public static void SerializationDataToFile<T>(T data, string path)
        {
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            File.WriteAllText(path, JsonConvert.SerializeObject(data));
        }

        /// <summary>
        /// The data written to path, or the default of T when there is no such file.
        /// </summary>
        public static T DeserializeFileToData<T>(string path)
        {
            if (!File.Exists(path))
                return default(T);
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
        }
    }
}
