// Stand-in for the TRTC voice SDK ManageLiteAV (not served by any registry here): only the members this client calls.
// Keeps the room entered, the mute states, the devices it was told of (none until told), the
// selected devices and their volumes, and the listeners added. Volumes reported to the listeners
// are the selected device's set volume, or 0 when muted or no device is selected; no other user
// is in the room, so only the local user is reported.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace ManageLiteAV
{
    public class TRTCCloud
    {
        private const int ERR_ENTER_ROOM_PARAM_NULL = -3316;
        private const int ERR_ROOM_ID_INVALID = -3318;
        private const int ERR_USER_ID_INVALID = -3319;
        private const int ERR_USER_SIG_INVALID = -3320;
        private const uint SpeakerTestInterval = 300;

        private static readonly object SharedSync = new object();
        private static TRTCCloud shared;

        private readonly object sync = new object();
        private readonly List<ITRTCCloudCallback> callbacks = new List<ITRTCCloudCallback>();
        private readonly List<TRTCDeviceInfo> mics = new List<TRTCDeviceInfo>();
        private readonly List<TRTCDeviceInfo> speakers = new List<TRTCDeviceInfo>();
        private readonly HashSet<string> mutedRemoteUsers = new HashSet<string>();
        private TRTCParams room;
        private bool localAudioMuted;
        private bool allRemoteAudioMuted;
        private TRTCDeviceInfo currentMic;
        private TRTCDeviceInfo currentSpeaker;
        private uint micVolume = 100;
        private uint speakerVolume = 100;
        private Timer volumeTimer;
        private Timer micTestTimer;
        private Timer speakerTestTimer;

        private TRTCCloud()
        {
        }

        public static TRTCCloud getTRTCShareInstance()
        {
            lock (SharedSync)
            {
                return shared ?? (shared = new TRTCCloud());
            }
        }

        /// <summary>
        /// Stops the shared instance's timers and drops it with its listeners and state.
        /// </summary>
        public static void destroyTRTCShareInstance()
        {
            lock (SharedSync)
            {
                if (shared != null)
                {
                    lock (shared.sync)
                    {
                        shared.volumeTimer?.Dispose();
                        shared.micTestTimer?.Dispose();
                        shared.speakerTestTimer?.Dispose();
                        shared.callbacks.Clear();
                    }
                    shared = null;
                }
            }
        }

        public string getSDKVersion()
        {
            return typeof(TRTCCloud).Assembly.GetName().Version.ToString();
        }

        public void addCallback(ITRTCCloudCallback callback)
        {
            lock (sync)
            {
                if (callback != null && !callbacks.Contains(callback))
                {
                    callbacks.Add(callback);
                }
            }
        }

        public void removeCallback(ITRTCCloudCallback callback)
        {
            lock (sync)
            {
                callbacks.Remove(callback);
            }
        }

        public void enterRoom(TRTCParams param)
        {
            var watch = Stopwatch.StartNew();
            int result;
            lock (sync)
            {
                if (param == null)
                {
                    result = ERR_ENTER_ROOM_PARAM_NULL;
                }
                else if (param.roomId == 0)
                {
                    result = ERR_ROOM_ID_INVALID;
                }
                else if (string.IsNullOrEmpty(param.userId))
                {
                    result = ERR_USER_ID_INVALID;
                }
                else if (string.IsNullOrEmpty(param.userSig))
                {
                    result = ERR_USER_SIG_INVALID;
                }
                else
                {
                    room = new TRTCParams { sdkAppId = param.sdkAppId, roomId = param.roomId, userId = param.userId, userSig = param.userSig };
                    result = (int)watch.ElapsedMilliseconds;
                }
            }
            Notify(c => c.onEnterRoom(result));
        }

        public void exitRoom()
        {
            int reason;
            lock (sync)
            {
                reason = room == null ? -1 : 0;
                room = null;
            }
            Notify(c => c.onExitRoom(reason));
        }

        public void muteLocalAudio(bool mute)
        {
            lock (sync)
            {
                localAudioMuted = mute;
            }
        }

        public void muteRemoteAudio(string userId, bool mute)
        {
            lock (sync)
            {
                if (mute)
                {
                    mutedRemoteUsers.Add(userId);
                }
                else
                {
                    mutedRemoteUsers.Remove(userId);
                }
            }
        }

        public void muteAllRemoteAudio(bool mute)
        {
            lock (sync)
            {
                allRemoteAudioMuted = mute;
            }
        }

        /// <summary>
        /// Every interval milliseconds while in a room, onUserVoiceVolume reports the local user's
        /// volume; 0 stops the reports.
        /// </summary>
        public void enableAudioVolumeEvaluation(uint interval)
        {
            lock (sync)
            {
                volumeTimer?.Dispose();
                volumeTimer = interval == 0 ? null : new Timer(_ => ReportVoiceVolume(), null, interval, interval);
            }
        }

        public TRTCDeviceInfo[] getMicDevicesList()
        {
            lock (sync)
            {
                return mics.ToArray();
            }
        }

        public TRTCDeviceInfo[] getSpeakerDevicesList()
        {
            lock (sync)
            {
                return speakers.ToArray();
            }
        }

        /// <summary>
        /// Null when no microphone is known.
        /// </summary>
        public TRTCDeviceInfo getCurrentMicDevice()
        {
            lock (sync)
            {
                return currentMic;
            }
        }

        /// <summary>
        /// Null when no speaker is known.
        /// </summary>
        public TRTCDeviceInfo getCurrentSpeakerDevice()
        {
            lock (sync)
            {
                return currentSpeaker;
            }
        }

        /// <summary>
        /// 0 when the device was selected, -1 when no known microphone has that id.
        /// </summary>
        public int setCurrentMicDevice(string deviceId)
        {
            lock (sync)
            {
                var device = mics.FirstOrDefault(x => x.devicePID == deviceId);
                if (device == null)
                {
                    return -1;
                }
                currentMic = device;
                return 0;
            }
        }

        /// <summary>
        /// 0 when the device was selected, -1 when no known speaker has that id.
        /// </summary>
        public int setCurrentSpeakerDevice(string deviceId)
        {
            lock (sync)
            {
                var device = speakers.FirstOrDefault(x => x.devicePID == deviceId);
                if (device == null)
                {
                    return -1;
                }
                currentSpeaker = device;
                return 0;
            }
        }

        public uint getCurrentMicDeviceVolume()
        {
            lock (sync)
            {
                return micVolume;
            }
        }

        /// <summary>
        /// Volume from 0 to 100; a larger value is taken as 100.
        /// </summary>
        public void setCurrentMicDeviceVolume(uint volume)
        {
            lock (sync)
            {
                micVolume = Math.Min(volume, 100);
            }
        }

        public uint getCurrentSpeakerVolume()
        {
            lock (sync)
            {
                return speakerVolume;
            }
        }

        /// <summary>
        /// Volume from 0 to 100; a larger value is taken as 100.
        /// </summary>
        public void setCurrentSpeakerVolume(uint volume)
        {
            lock (sync)
            {
                speakerVolume = Math.Min(volume, 100);
            }
        }

        /// <summary>
        /// Every interval milliseconds until stopped (once when 0), onTestMicVolume reports the selected
        /// microphone's volume, or 0 when none is selected.
        /// </summary>
        public void startMicDeviceTest(uint interval)
        {
            lock (sync)
            {
                micTestTimer?.Dispose();
                micTestTimer = new Timer(_ =>
                {
                    uint volume;
                    lock (sync)
                    {
                        volume = currentMic == null ? 0 : micVolume;
                    }
                    Notify(c => c.onTestMicVolume(volume));
                }, null, interval, interval);
            }
        }

        public void stopMicDeviceTest()
        {
            lock (sync)
            {
                micTestTimer?.Dispose();
                micTestTimer = null;
            }
        }

        /// <summary>
        /// Until stopped, onTestSpeakerVolume reports the selected speaker's volume, or 0 when
        /// none is selected.
        /// </summary>
        public void startSpeakerDeviceTest()
        {
            lock (sync)
            {
                speakerTestTimer?.Dispose();
                speakerTestTimer = new Timer(_ =>
                {
                    uint volume;
                    lock (sync)
                    {
                        volume = currentSpeaker == null ? 0 : speakerVolume;
                    }
                    Notify(c => c.onTestSpeakerVolume(volume));
                }, null, SpeakerTestInterval, SpeakerTestInterval);
            }
        }

        public void stopSpeakerDeviceTest()
        {
            lock (sync)
            {
                speakerTestTimer?.Dispose();
                speakerTestTimer = null;
            }
        }

        /// <summary>
        /// Not an SDK call: takes the place of the system telling the SDK that a device was
        /// plugged in or removed. The first device of a type becomes the selected one, and a
        /// removed selected device gives way to the next one left. Listeners get onDeviceChange
        /// when the list changed.
        /// </summary>
        public void notifyDeviceChange(TRTCDeviceType type, TRTCDeviceState state, string deviceId, string deviceName)
        {
            lock (sync)
            {
                var list = type == TRTCDeviceType.TRTCDeviceTypeMic ? mics : speakers;
                var known = list.FirstOrDefault(x => x.devicePID == deviceId);
                if (state == TRTCDeviceState.TRTCDeviceStateAdd && known == null)
                {
                    list.Add(new TRTCDeviceInfo(deviceId, deviceName));
                }
                else if (state == TRTCDeviceState.TRTCDeviceStateRemove && known != null)
                {
                    list.Remove(known);
                }
                else
                {
                    return;
                }
                if (type == TRTCDeviceType.TRTCDeviceTypeMic)
                {
                    currentMic = mics.Contains(currentMic) ? currentMic : mics.FirstOrDefault();
                }
                else
                {
                    currentSpeaker = speakers.Contains(currentSpeaker) ? currentSpeaker : speakers.FirstOrDefault();
                }
            }
            Notify(c => c.onDeviceChange(deviceId, type, state));
        }

        private void ReportVoiceVolume()
        {
            uint volume;
            lock (sync)
            {
                if (room == null)
                {
                    return;
                }
                volume = localAudioMuted || currentMic == null ? 0 : micVolume;
            }
            Notify(c => c.onUserVoiceVolume(new[] { new TRTCVolumeInfo { userId = "", volume = volume } }, 1, volume));
        }

        private void Notify(Action<ITRTCCloudCallback> call)
        {
            ITRTCCloudCallback[] listeners;
            lock (sync)
            {
                listeners = callbacks.ToArray();
            }
            foreach (var listener in listeners)
            {
                call(listener);
            }
        }
    }
}
