/*
 * Maps a user's profile from JSON, nesting a ContactAddress object under the contact_address key;
 * gender, birthday and creation time all stay strings, with no parsing.
 */
using Newtonsoft.Json;

namespace briredor.Model
{
    public class PersonalInfo
    {
        [JsonProperty(PropertyName = "uid")]
        public string Uid { get; set; }
        [JsonProperty(PropertyName = "realname")]
        public string RealName { get; set; }
        /// <summary>
        /// Deserialized as a nested object; a missing or null contact_address leaves this null.
        /// </summary>
        [JsonProperty(PropertyName = "contact_address")]
        public ContactAddress Contact_Address { get; set; }
        [JsonProperty(PropertyName = "gender")]
        public string Gender { get; set; }
        [JsonProperty(PropertyName = "birthday")]
        public string Birthday { get; set; }
        [JsonProperty(PropertyName = "created_time")]
        public string Created_Time { get; set; }
    }

    /// <summary>
    /// Postal contact details; every field, including mobile and zip, is a string, so leading zeros
    /// survive.
    /// </summary>
    public class ContactAddress
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "province")]
        public string Province { get; set; }
        [JsonProperty(PropertyName = "city")]
        public string City { get; set; }
        [JsonProperty(PropertyName = "address")]
        public string Address { get; set; }
        [JsonProperty(PropertyName = "mobile")]
        public string Mobile { get; set; }
        [JsonProperty(PropertyName = "zip")]
        public string Zip { get; set; }
    }
}
