// Stand-in for the TRTC voice SDK ManageLiteAV (not served by any registry here): only the members this client calls.
// Types passed to and from TRTCCloud and its listeners.
namespace ManageLiteAV
{
    /// <summary>
    /// The kind of device onDeviceChange names; the client names no value.
    /// </summary>
    public enum TRTCDeviceType
    {
    }

    /// <summary>
    /// What onDeviceChange says happened to the device; the client names no value.
    /// </summary>
    public enum TRTCDeviceState
    {
    }

    public class TRTCParams
    {
        public uint sdkAppId { get; set; }

        public uint roomId { get; set; }

        public string userId { get; set; }

        public string userSig { get; set; }
    }

    public class TRTCVolumeInfo
    {
        /// <summary>
        /// Empty for the local user.
        /// </summary>
        public string userId { get; set; }

        public uint volume { get; set; }
    }

    public class TRTCDeviceInfo
    {
        public string devicePID { get; }

        public string deviceName { get; }
    }

    public interface ITRTCCloudCallback
    {
        /// <summary>
        /// result: milliseconds taken when the room was entered, a negative error code otherwise.
        /// </summary>
        void onEnterRoom(int result);

        /// <summary>
        /// reason: 0 when a room was left, -1 when no room had been entered.
        /// </summary>
        void onExitRoom(int reason);

        void onUserVoiceVolume(TRTCVolumeInfo[] userVolumes, uint userVolumesCount, uint totalVolume);

        /// <summary>
        /// Not raised: the stand-in sees no device come or go.
        /// </summary>
        void onDeviceChange(string deviceId, TRTCDeviceType type, TRTCDeviceState state);

        void onTestMicVolume(uint volume);

        void onTestSpeakerVolume(uint volume);
    }
}
