using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace briredor.Tools
{
    public static class JsonSplit
    {
        /// <summary>
        /// True when text is a JSON object or array.
        /// </summary>
        public static bool IsJson(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return false;
            string trimmed = text.Trim();
            // The bracket check keeps plain text and bare JSON values, such as numbers or quoted
            // strings, from counting as JSON.
            if (!(trimmed.StartsWith("{") && trimmed.EndsWith("}")) && !(trimmed.StartsWith("[") && trimmed.EndsWith("]")))
                return false;
            try
            {
                JToken.Parse(trimmed);
                return true;
            }
            catch (JsonReaderException)
            {
                // Only parse errors give false; any other exception from the parser still reaches
                // the caller.
                return false;
            }
        }
    }
}
