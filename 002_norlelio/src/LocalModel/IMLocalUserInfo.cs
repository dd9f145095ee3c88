using GalaSoft.MvvmLight;
using Newtonsoft.Json;
using TIMSDK.Model;

namespace norlelio.LocalModel
{
    /// <summary>
    /// A member of a hall or room as the client shows it: the IM profile, the group role, and
    /// the voice state (mike, sound, speaking volume) the room cards bind. It is also sent as
    /// JSON inside the enter, exit and kick messages.
    /// </summary>
    public class IMLocalUserInfo : ObservableObject
    {
        public string User_ID { get; set; }

        public string User_Nick { get; set; }

        public string Icon { get; set; }

        public bool IsOwner { get; set; }

        [JsonIgnore]
        public UserProfile IM_Data { get; set; }

        [JsonIgnore]
        public GroupMemberInfo IM_GroupInfo { get; set; }

        private bool _CurrentMick = true;

        /// <summary>
        /// Whether the user's microphone is open; starts open.
        /// </summary>
        public bool CurrentMick
        {
            get { return _CurrentMick; }
            set { Set(() => CurrentMick, ref _CurrentMick, value); }
        }

        private bool _CurrentSound = true;

        /// <summary>
        /// Whether the user is heard on this client; starts heard.
        /// </summary>
        public bool CurrentSound
        {
            get { return _CurrentSound; }
            set { Set(() => CurrentSound, ref _CurrentSound, value); }
        }

        private uint _SpeakVolume;

        /// <summary>
        /// The user's voice volume (0 to 100) as last reported by the voice SDK.
        /// </summary>
        [JsonIgnore]
        public uint SpeakVolume
        {
            get { return _SpeakVolume; }
            set { Set(() => SpeakVolume, ref _SpeakVolume, value); }
        }
    }
}
