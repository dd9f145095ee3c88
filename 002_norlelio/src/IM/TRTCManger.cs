using ManageLiteAV;
using norlelio.LocalModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace norlelio.IM
{
    /// <summary>
    /// The client's wrapper over the TRTC voice SDK: one shared instance that enters and leaves a
    /// room's voice, mutes, lists and selects the devices, sets their volumes and runs the mic and
    /// speaker tests. The SDK's callbacks come back here and go on to the callers' events and
    /// callbacks.
    /// </summary>
    public class TRTCManger : ITRTCCloudCallback, IDisposable
    {
        public delegate void UserVoiceVolumeHandler(TRTCVolumeInfo[] userVolumes, uint userVolumesCount, uint totalVolume);
        public delegate void DeviceChangeHandler(string deviceId, TRTCDeviceType type, TRTCDeviceState state);
        public delegate void TestVolumeHandler(uint volume);

        /// <summary>
        /// Milliseconds between the volume reports while in a room, and between the mic test's.
        /// </summary>
        private const uint VolumeInterval = 300;

        private static readonly object Sync = new object();
        private static TRTCManger instance;

        private readonly uint sdkAppId;
        private Action<int> enterRoomCallBack;
        private Action<int> exitRoomCallBack;
        private Action<uint> micTestCallBack;

        public TRTCCloud mTRTCCloud;

        /// <summary>
        /// Whether the local microphone is muted.
        /// </summary>
        public bool IsMute { get; private set; }

        public event UserVoiceVolumeHandler OnUserVoiceVolume;

        public event DeviceChangeHandler OnDeviceChangeCallBack;

        public event TestVolumeHandler OnSpeakTestCallBack;

        private TRTCManger(string appId)
        {
            uint.TryParse(appId, out sdkAppId);
            mTRTCCloud = TRTCCloud.getTRTCShareInstance();
            mTRTCCloud.addCallback(this);
        }

        /// <summary>
        /// The shared instance; the first call makes it for appId.
        /// </summary>
        public static TRTCManger GetInstance(string appId)
        {
            lock (Sync)
            {
                return instance ?? (instance = new TRTCManger(appId));
            }
        }

        /// <summary>
        /// Enters the voice of room roomId; callback gets the SDK's result (milliseconds taken, or
        /// a negative error code). While in the room the users' volumes are reported.
        /// </summary>
        public void EnterRoom(uint roomId, string userId, string userSig, Action<int> callback)
        {
            enterRoomCallBack = callback;
            mTRTCCloud.enableAudioVolumeEvaluation(VolumeInterval);
            mTRTCCloud.enterRoom(new TRTCParams { sdkAppId = sdkAppId, roomId = roomId, userId = userId, userSig = userSig });
        }

        /// <summary>
        /// Leaves the room's voice; callback gets the SDK's reason.
        /// </summary>
        public void ExitRoom(Action<int> callback)
        {
            exitRoomCallBack = callback;
            mTRTCCloud.enableAudioVolumeEvaluation(0);
            mTRTCCloud.exitRoom();
        }

        public void MuteLocalAudio(bool mute)
        {
            mTRTCCloud.muteLocalAudio(mute);
            IsMute = mute;
        }

        public void MuteUserAudio(string userId, bool mute)
        {
            mTRTCCloud.muteRemoteAudio(userId, mute);
        }

        public void MuteAllRemoteAudio(bool mute)
        {
            mTRTCCloud.muteAllRemoteAudio(mute);
        }

        public List<MicDevice> GetMicDevicesList()
        {
            return mTRTCCloud.getMicDevicesList().Select(x => new MicDevice { MicName = x.deviceName, Pid = x.devicePID }).ToList();
        }

        public List<SpeakerDevice> GetSpeakerDevices()
        {
            return mTRTCCloud.getSpeakerDevicesList().Select(x => new SpeakerDevice { SpeakerName = x.deviceName, Pid = x.devicePID }).ToList();
        }

        /// <summary>
        /// Null when no microphone is selected.
        /// </summary>
        public MicDevice GetCurrentMicDevice()
        {
            var device = mTRTCCloud.getCurrentMicDevice();
            return device == null ? null : new MicDevice { MicName = device.deviceName, Pid = device.devicePID };
        }

        /// <summary>
        /// Null when no speaker is selected.
        /// </summary>
        public SpeakerDevice GetCurrentSpeakerDevice()
        {
            var device = mTRTCCloud.getCurrentSpeakerDevice();
            return device == null ? null : new SpeakerDevice { SpeakerName = device.deviceName, Pid = device.devicePID };
        }

        /// <summary>
        /// False when no microphone has that id.
        /// </summary>
        public bool SetCurrentMicDevice(string pid)
        {
            return mTRTCCloud.setCurrentMicDevice(pid) == 0;
        }

        /// <summary>
        /// False when no speaker has that id.
        /// </summary>
        public bool SetCurrentSpeakerDevice(string pid)
        {
            return mTRTCCloud.setCurrentSpeakerDevice(pid) == 0;
        }

        public uint GetCurrentMicDeviceVolume()
        {
            return mTRTCCloud.getCurrentMicDeviceVolume();
        }

        public void SetCurrentMicDeviceVolume(uint volume)
        {
            mTRTCCloud.setCurrentMicDeviceVolume(volume);
        }

        public uint GetCurrentSpeakerVolume()
        {
            return mTRTCCloud.getCurrentSpeakerVolume();
        }

        public void SetCurrentSpeakerVolume(uint volume)
        {
            mTRTCCloud.setCurrentSpeakerVolume(volume);
        }

        /// <summary>
        /// Starts the mic test; callback gets the microphone's volume until MicTestStop.
        /// </summary>
        public void MicTestStart(Action<uint> callback)
        {
            micTestCallBack = callback;
            mTRTCCloud.startMicDeviceTest(VolumeInterval);
        }

        public void MicTestStop()
        {
            mTRTCCloud.stopMicDeviceTest();
            micTestCallBack = null;
        }

        /// <summary>
        /// Starts the speaker test; OnSpeakTestCallBack gets the speaker's volume until
        /// SpeakerTestStop.
        /// </summary>
        public void SpeakerTestStart()
        {
            mTRTCCloud.startSpeakerDeviceTest();
        }

        public void SpeakerTestStop()
        {
            mTRTCCloud.stopSpeakerDeviceTest();
        }

        public void onEnterRoom(int result)
        {
            enterRoomCallBack?.Invoke(result);
        }

        public void onExitRoom(int reason)
        {
            exitRoomCallBack?.Invoke(reason);
        }

        public void onUserVoiceVolume(TRTCVolumeInfo[] userVolumes, uint userVolumesCount, uint totalVolume)
        {
            OnUserVoiceVolume?.Invoke(userVolumes, userVolumesCount, totalVolume);
        }

        public void onDeviceChange(string deviceId, TRTCDeviceType type, TRTCDeviceState state)
        {
            OnDeviceChangeCallBack?.Invoke(deviceId, type, state);
        }

        public void onTestMicVolume(uint volume)
        {
            micTestCallBack?.Invoke(volume);
        }

        public void onTestSpeakerVolume(uint volume)
        {
            OnSpeakTestCallBack?.Invoke(volume);
        }

        /// <summary>
        /// Stops the tests, leaves the SDK and drops the shared instance.
        /// </summary>
        public void Dispose()
        {
            lock (Sync)
            {
                mTRTCCloud.stopMicDeviceTest();
                mTRTCCloud.stopSpeakerDeviceTest();
                mTRTCCloud.removeCallback(this);
                TRTCCloud.destroyTRTCShareInstance();
                instance = null;
            }
        }
    }
}
