/*
 * Maps a game's id, name and server from the game_id, game_name and server JSON keys, all kept as
 * strings.
 */
using Newtonsoft.Json;

namespace briredor.Model
{
	/// <summary>
	/// Game实体聚合类
	/// </summary>
	public class Game_Aggregate
	{		
		[JsonProperty(PropertyName = "game_id")]
		public string Game_ID { get; set; }	
		[JsonProperty(PropertyName = "game_name")]
		public string Game_Name { get; set; }	
		[JsonProperty(PropertyName = "server")]
		public string Server { get; set; }	
	}
}
