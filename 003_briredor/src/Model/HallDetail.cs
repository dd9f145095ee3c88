/*
 * Holds a hall's name and its current and maximum member counts from JSON; RoomDetail inherits
 * these fields unchanged.
 */
using Newtonsoft.Json;

namespace briredor.Model
{
    public class HallDetail
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "members")]
        public int Members { get; set; }
        [JsonProperty(PropertyName = "max_members")]
        public int Max_Members { get; set; }
    }
}
