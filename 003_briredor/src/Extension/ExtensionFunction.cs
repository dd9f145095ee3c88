using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Newtonsoft.Json.Linq;

namespace briredor.Extension
{
    /// <summary>
    /// A pair whose items can be changed after it is built (callers rewrite Item2 with a measured
    /// delay).
    /// </summary>
    public class Tuple<T1, T2>
    {
        public T1 Item1 { get; set; }
        public T2 Item2 { get; set; }

        public Tuple(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }
    }

    public static class Tuple
    {
        public static Tuple<T1, T2> Create<T1, T2>(T1 item1, T2 item2)
        {
            return new Tuple<T1, T2>(item1, item2);
        }
    }

    public static class ExtensionFunction
    {
        /// <summary>
        /// Joins the pairs as key{pairSeparator}value, separated by separator. With urlEncode the
        /// values are URL-encoded.
        /// </summary>
        public static string JointString(this IEnumerable<Tuple<string, string>> list, bool urlEncode = false, string separator = "&", string pairSeparator = "=")
        {
            return string.Join(separator, list.Select(x => x.Item1 + pairSeparator + (urlEncode ? HttpUtility.UrlEncode(x.Item2 ?? string.Empty) : x.Item2)));
        }

        /// <summary>
        /// The items of source whose key was not seen before, in order (the first of each key stays).
        /// </summary>
        public static IEnumerable<T> Distinct<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            HashSet<TKey> seen = new HashSet<TKey>();
            return source.Where(x => seen.Add(keySelector(x)));
        }

        /// <summary>
        /// The value under key converted to T, or defaultValue when the token is not an object,
        /// the key is absent or null, or the value does not convert.
        /// </summary>
        public static T GetJSONValue<T>(this JToken token, string key, T defaultValue = default(T))
        {
            try
            {
                JToken value = (token as JObject)?[key];
                if (value == null || value.Type == JTokenType.Null)
                    return defaultValue;
                return value.ToObject<T>();
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Whether source holds value under the given comparison; a null source holds nothing.
        /// </summary>
        public static bool ContainsEx(this string source, string value, StringComparison comparison)
        {
            return source != null && value != null && source.IndexOf(value, comparison) >= 0;
        }

        /// <summary>
        /// A short text for a failed request's web status, shown to the user after "error_code:".
        /// </summary>
        public static string GetWebExceptionStatusDescription(this System.Net.WebExceptionStatus status)
        {
            switch (status)
            {
                case System.Net.WebExceptionStatus.NameResolutionFailure: return "域名解析失败";
                case System.Net.WebExceptionStatus.ConnectFailure: return "无法连接服务器";
                case System.Net.WebExceptionStatus.Timeout: return "请求超时";
                case System.Net.WebExceptionStatus.TrustFailure:
                case System.Net.WebExceptionStatus.SecureChannelFailure: return "安全连接失败";
                case System.Net.WebExceptionStatus.ConnectionClosed:
                case System.Net.WebExceptionStatus.ReceiveFailure:
                case System.Net.WebExceptionStatus.SendFailure: return "网络连接中断";
                default: return status.ToString();
            }
        }
    }
}
