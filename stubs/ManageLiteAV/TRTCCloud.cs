// Stand-in for the TRTC voice SDK ManageLiteAV (not served by any registry here): only the members this client calls.
// Keeps the room entered, the mute states, the device volumes set and the listeners added. It
// sees no audio device: the device lists are empty, no device is or can be selected, and every
// level it reports (the voice volume and the device tests) is 0. No other user is in the room, so
// only the local user is reported.
using System;
using System.Collections.Generic;
using System.Diagnostics;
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
        private readonly HashSet<string> mutedRemoteUsers = new HashSet<string>();
        private TRTCParams room;
        private bool localAudioMuted;
        private bool allRemoteAudioMuted;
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
            return new TRTCDeviceInfo[0];
        }

        public TRTCDeviceInfo[] getSpeakerDevicesList()
        {
            return new TRTCDeviceInfo[0];
        }

        /// <summary>
        /// Null: no microphone is selected.
        /// </summary>
        public TRTCDeviceInfo getCurrentMicDevice()
        {
            return null;
        }

        /// <summary>
        /// Null: no speaker is selected.
        /// </summary>
        public TRTCDeviceInfo getCurrentSpeakerDevice()
        {
            return null;
        }

        /// <summary>
        /// -1: no microphone has that id.
        /// </summary>
        public int setCurrentMicDevice(string deviceId)
        {
            return -1;
        }

        /// <summary>
        /// -1: no speaker has that id.
        /// </summary>
        public int setCurrentSpeakerDevice(string deviceId)
        {
            return -1;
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
        /// Every interval milliseconds until stopped (once when 0), onTestMicVolume reports the
        /// level heard, 0 without a microphone.
        /// </summary>
        public void startMicDeviceTest(uint interval)
        {
            lock (sync)
            {
                micTestTimer?.Dispose();
                micTestTimer = new Timer(_ => Notify(c => c.onTestMicVolume(0)), null, interval, interval);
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
        /// Until stopped, onTestSpeakerVolume reports the level played, 0 without a speaker.
        /// </summary>
        public void startSpeakerDeviceTest()
        {
            lock (sync)
            {
                speakerTestTimer?.Dispose();
                speakerTestTimer = new Timer(_ => Notify(c => c.onTestSpeakerVolume(0)), null, SpeakerTestInterval, SpeakerTestInterval);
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
        /// While in a room, the local user's level: 0 without a microphone.
        /// </summary>
        private void ReportVoiceVolume()
        {
            lock (sync)
            {
                if (room == null)
                {
                    return;
                }
            }
            Notify(c => c.onUserVoiceVolume(new[] { new TRTCVolumeInfo { userId = "", volume = 0 } }, 1, 0));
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
