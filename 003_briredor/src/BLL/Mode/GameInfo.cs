using briredor.BLL.Model;
using briredor.Model;
using briredor.Tools;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace briredor.BLL.Mode
{
    /// <summary>
    /// A game of the catalogue. A game is known by ID and Area together. IsGoBack, IsExists and
    /// IsLive are the client's own flags and are not read from the server.
    /// </summary>
    public class GameInfo : PropertyChangedBase, ICloneable
    {
        [JsonProperty(PropertyName = "id")]
        public string ID { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// NetGameList sets the area of the list the game came in.
        /// </summary>
        [JsonProperty(PropertyName = "area")]
        public NetworkArea Area { get; set; }

        [JsonProperty(PropertyName = "platform")]
        public string Platform { get; set; }

        /// <summary>
        /// Extra search words, separated by commas.
        /// </summary>
        [JsonProperty(PropertyName = "search_key")]
        public string SearchKey { get; set; }

        /// <summary>
        /// The name followed by the search words, e.g. "Game" and "g1,g2" give Game, g1, g2.
        /// </summary>
        [JsonIgnore]
        public string[] SearchKeyArray
        {
            get
            {
                return new[] { Name }.Concat((SearchKey ?? string.Empty).Split(','))
                    .Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()).ToArray();
            }
        }

        [JsonProperty(PropertyName = "is_free")]
        public bool IsFree { get; set; }

        [JsonProperty(PropertyName = "is_console")]
        public bool IsConsoleGame { get; set; }

        [JsonProperty(PropertyName = "domain")]
        public string Domain { get; set; }

        [JsonProperty(PropertyName = "acc_modes")]
        public List<NetModeType> AccModes { get; set; }

        [JsonProperty(PropertyName = "usage_type")]
        public string _Usage_Type { get; set; }

        [JsonProperty(PropertyName = "kk_eyes_open")]
        public bool KK_Eyes_Open { get; set; }

        /// <summary>
        /// False keeps the game out of the related-games choice. True when the server says nothing.
        /// </summary>
        [JsonProperty(PropertyName = "show_nodes")]
        public bool Show_Nodes { get; set; } = true;

        /// <summary>
        /// Accelerated back home (set on a clone for the go-back entry).
        /// </summary>
        [JsonIgnore]
        public bool IsGoBack { get; set; }

        private bool _IsExists;
        /// <summary>
        /// The game is in the user's own list.
        /// </summary>
        [JsonIgnore]
        public bool IsExists
        {
            get { return _IsExists; }
            set
            {
                _IsExists = value;
                OnPropertyChanged(() => IsExists);
            }
        }

        private bool _IsLive;
        /// <summary>
        /// The game has a live stream now.
        /// </summary>
        [JsonIgnore]
        public bool IsLive
        {
            get { return _IsLive; }
            set
            {
                _IsLive = value;
                OnPropertyChanged(() => IsLive);
            }
        }

        /// <summary>
        /// The modes to try, in order. A game that names none may use every mode but Auto.
        /// </summary>
        public List<NetModeType> GameAccType()
        {
            if (AccModes != null && AccModes.Count > 0)
                return AccModes.ToList();
            return Enum.GetValues(typeof(NetModeType)).Cast<NetModeType>().Where(x => x != NetModeType.Auto).ToList();
        }

        /// <summary>
        /// The usage type named by _Usage_Type, by description or name; the first value when it
        /// names none.
        /// </summary>
        public Usage_Type GetUsage_Type()
        {
            return EnumHelper.GetValue<Usage_Type>(_Usage_Type);
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
