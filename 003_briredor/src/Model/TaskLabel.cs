/*
 * Names a task label and lists the string entries of its tasks, read from the id, name and tasks
 * JSON keys.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace briredor.Model
{
    public class TaskLabel
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "tasks")]
        public List<string> Tasks { get; set; }
    }
}
