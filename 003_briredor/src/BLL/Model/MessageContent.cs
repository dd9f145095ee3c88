using Newtonsoft.Json;

namespace briredor.BLL.Model
{
    /// <summary>
    /// One message of the message centre. Status "0" is unread and "1" read; DisplayType says
    /// whether it is a message, a pop-up or both.
    /// </summary>
    public class MessageContent
    {
        [JsonProperty(PropertyName = "id")]
        public string ID { get; set; }
        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }
        [JsonProperty(PropertyName = "abstract")]
        public string Abstract { get; set; }
        [JsonProperty(PropertyName = "content")]
        public string Content { get; set; }
        [JsonProperty(PropertyName = "category")]
        public string Category { get; set; }
        [JsonProperty(PropertyName = "display_type")]
        public int DisplayType { get; set; }
        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }
        [JsonProperty(PropertyName = "create_time")]
        public string CreateTime { get; set; }
    }
}
