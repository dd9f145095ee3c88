/*
 * Carries detection settings deserialized from JSON: an interval, a package count and a domain to
 * probe, taken from the interval, package_number and detect_domain keys; integers absent from the
 * JSON stay 0.
 */
using Newtonsoft.Json;

namespace briredor.Model
{
    public class DetectSetting
    {
        /// <summary>
        /// 检测间隔stats代表间隔使用
        /// </summary>
        [JsonProperty(PropertyName = "interval")]
        public int Interval { get; set; }

        /// <summary>
        /// 检测包数stats代表包数间隔
        /// </summary>
        [JsonProperty(PropertyName = "package_number")]
        public int Package_Number { get; set; }

        /// <summary>
        /// 检测地址stats代表需要访问的地址
        /// </summary>
        [JsonProperty(PropertyName = "detect_domain")]
        public string Detect_Domain { get; set; }
    }
}
