/*
 * Backs a microphone and speaker settings page by mirroring the device state held by
 * ViewModelLocator.IMAudio.tRTCManger and pushing the user's changes back to it. Init must run on
 * entering the page: it resets the test state, subscribes to device-change notifications and loads
 * devices through InitDevices. Close stops both tests and removes those subscriptions. The
 * commands send the chosen device and volume to tRTCManger, and the test callbacks feed level
 * readings into MicTestVolume and SpeakerTestVolume. The speaking-mode commands write
 * ViewModelLocator.CurrentRoom.FreedomSpeak and may mute or unmute local audio.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using norlelio.LocalModel;
using System.Collections.ObjectModel;
using System.Linq;

namespace norlelio.ViewModel
{
    public class DeviceInfoViewModel : ViewModelBase
    {

        /// <summary>
        /// The view binds to this instance, but InitDevices replaces it with a freshly built
        /// collection instead of changing its items, so the setter's change notification is what
        /// refreshes the list.
        /// </summary>
        private ObservableCollection<MicDevice> micDevices = new ObservableCollection<MicDevice>();
        /// <summary>
        /// 麦克风列表
        /// </summary>
        public ObservableCollection<MicDevice> MicDevices
        {
            get { return micDevices; }
            set
            {
                // MvvmLight's Set stores the value and raises PropertyChanged only when the new
                // value differs from the old one. Every property in this class follows this
                // pattern.
                Set(() => MicDevices, ref micDevices, value);
            }
        }
        private ObservableCollection<SpeakerDevice> speakerDevices = new ObservableCollection<SpeakerDevice>();
        /// <summary>
        /// 扬声器列表
        /// </summary>
        public ObservableCollection<SpeakerDevice> SpeakerDevices
        {
            get { return speakerDevices; }
            set
            {
                Set(() => SpeakerDevices, ref speakerDevices, value);
            }
        }

        private MicDevice currentMicDevice;
        /// <summary>
        /// 当前麦克风
        /// </summary>
        public MicDevice CurrentMicDevice
        {
            get { return currentMicDevice; }
            set
            {
                Set(() => CurrentMicDevice, ref currentMicDevice, value);
            }
        }
        private SpeakerDevice currentSpeakerDevice;
        /// <summary>
        /// 当前扬声器
        /// </summary>
        public SpeakerDevice CurrentSpeakerDevice
        {
            get { return currentSpeakerDevice; }
            set
            {
                Set(() => CurrentSpeakerDevice, ref currentSpeakerDevice, value);
            }
        }
        /// <summary>
        /// Holds the on/off state of the microphone test. OpenMicTest flips it, and Init and Close
        /// reset it to false.
        /// </summary>
        private bool micTest;
        /// <summary>
        /// 是否启动麦克风测试
        /// </summary>
        public bool MicTest
        {
            get { return micTest; }
            set
            {
                Set(() => MicTest, ref micTest, value);

            }
        }
        private bool speakerTest;
        /// <summary>
        /// 是否启动扬声器测试
        /// </summary>
        public bool SpeakerTest
        {
            get { return speakerTest; }
            set
            {
                Set(() => SpeakerTest, ref speakerTest, value);
            }
        }

        /// <summary>
        /// Holds the last level reported by the microphone test callback. It is reset to 0 whenever
        /// the test stops, so the meter shows idle.
        /// </summary>
        private uint micTestVolume;
        /// <summary>
        /// 麦克风测试音量
        /// </summary>
        public uint MicTestVolume
        {
            get { return micTestVolume; }
            set
            {
                Set(() => MicTestVolume, ref micTestVolume, value);
            }
        }

        private uint speakerTestVolume;
        /// <summary>
        /// 扬声器测试音量
        /// </summary>
        public uint SpeakerTestVolume
        {
            get { return speakerTestVolume; }
            set
            {
                Set(() => SpeakerTestVolume, ref speakerTestVolume, value);
            }
        }

        /// <summary>
        /// Holds the device volume read from tRTCManger in InitDevices. The view's volume command
        /// sends it back through SetCurrentMicDeviceVolume.
        /// </summary>
        private uint currentMicVolume;
        /// <summary>
        /// 当前的麦克风音量
        /// </summary>
        public uint CurrentMicVolume
        {
            get { return currentMicVolume; }
            set
            {
                Set(() => CurrentMicVolume, ref currentMicVolume, value);
            }
        }


        private uint currentSpeakerVolume;

        /// <summary>
        /// 扬声器音量
        /// </summary>
        public uint CurrentSpeakerVolume
        {
            get { return currentSpeakerVolume; }
            set
            {
                Set(() => CurrentSpeakerVolume, ref currentSpeakerVolume, value);

            }
        }
       

        /// <summary>
        /// 麦克风测试命令
        /// </summary>
        public RelayCommand OpenMicTestCommand { get; set; }
        /// <summary>
        /// 扬声器测试命令
        /// </summary>
        public RelayCommand OpenSpeakerTestCommand { get; set; }

        /// <summary>
        /// 麦克风选择改变事件
        /// </summary>
        public RelayCommand CurrentMicChangedCommand { get; set; }
    
        /// <summary>
        /// 扬声器改变事件
        /// </summary>
        public RelayCommand CurrentSpeakerChangedCommand { get; set; }
     

        /// <summary>
        /// 麦克风音量调整
        /// </summary>
        public RelayCommand CurrentMicVolumeChangedCommand { get; set; }

        /// <summary>
        /// 扬声器音量调整
        /// </summary>
        public RelayCommand CurrentSpeakerVolumeChangedCommand { get; set; }
        
        /// <summary>
        /// 按键发言
        /// </summary>
        public RelayCommand<object> PressKeySpeakCheckedCommand { get; set; }
        /// <summary>
        /// Starts as true, but InitDevices overwrites it from CurrentRoom.FreedomSpeak, so the
        /// room's setting wins once the page is loaded.
        /// </summary>
        private bool _FreedomSpeak = true;
        public bool FreedomSpeak
        {
            get { return _FreedomSpeak; }
            set { Set(()=>FreedomSpeak,ref _FreedomSpeak,value); }
        }
        /// <summary>
        /// 自由发言
        /// </summary>
        public RelayCommand<object> FreedomSpeakCheckedCommand { get; set; }
        public DeviceInfoViewModel()
        {
            // Each command wraps a private handler. The parameterless commands read the
            // already-bound properties instead of taking arguments.
            OpenMicTestCommand = new RelayCommand(OpenMicTest);
            OpenSpeakerTestCommand = new RelayCommand(OpenSpeakerTest);

            CurrentMicChangedCommand = new RelayCommand(CurrentMicChanged);
            CurrentSpeakerChangedCommand = new RelayCommand(CurrentSpeakerChanged);
            CurrentMicVolumeChangedCommand = new RelayCommand(CurrentMicVolumeChanged);
            CurrentSpeakerVolumeChangedCommand = new RelayCommand(CurrentSpeakVolumeChanged);
            // The object parameter is accepted but never read by either speaking-mode handler.
            PressKeySpeakCheckedCommand = new RelayCommand<object>(PressKeySpeakChecked);
            FreedomSpeakCheckedCommand = new RelayCommand<object>(FreedomSpeakChecked);
        }

        /// <summary>
        /// 按键发言
        /// </summary>
        /// <param name="e"></param>
        private void PressKeySpeakChecked(object e)
        {
            //静音
            if (ViewModelLocator.CurrentRoom.CurrentMike)
            {
                // Push-to-talk starts muted, but only when CurrentRoom.CurrentMike is true.
                ViewModelLocator.IMAudio.tRTCManger.MuteLocalAudio(true);
            }
            // Only the room's flag is written here. This view model's FreedomSpeak property is
            // refreshed from it the next time InitDevices runs.
            ViewModelLocator.CurrentRoom.FreedomSpeak = false;
        }
        /// <summary>
        /// 自由发言
        /// </summary>
        /// <param name="e"></param>
        private void FreedomSpeakChecked(object e)
        {   //通话
            // The microphone is unmuted only when CurrentMike is set, as the push-to-talk branch
            // mutes it. The room flag is set in both cases.
            if (ViewModelLocator.CurrentRoom.CurrentMike)
            {
                ViewModelLocator.IMAudio.tRTCManger.MuteLocalAudio(false);
            }
            ViewModelLocator.CurrentRoom.FreedomSpeak = true;

        }
        /// <summary>
        /// 进入该页面的时候调用
        /// </summary>
        public DeviceInfoViewModel Init()
        {
            // Clears any test state left from an earlier visit before devices are loaded.
            MicTest = false;
            SpeakerTest = false;
            MicTestVolume = 0;
            SpeakerTestVolume = 0;
            //监听设备变更的消息
            ViewModelLocator.IMAudio.tRTCManger.OnDeviceChangeCallBack += TRTCManger_OnDeviceChangeCallBack;
            // Loading comes after the subscription, so a device change fired from this point on
            // also triggers a reload.
            InitDevices();
            return this;
        }
        /// <summary>
        /// Undoes Init. It stops both tests unconditionally, whether or not they were running.
        /// </summary>
        public void Close()
        {
            MicTest = false;
            SpeakerTest = false;
            MicTestVolume = 0;
            SpeakerTestVolume = 0;
            //关闭麦克风测试
            ViewModelLocator.IMAudio.tRTCManger.MicTestStop();
            //关闭扬声器测试
            ViewModelLocator.IMAudio.tRTCManger.SpeakerTestStop();

            // Removing a handler that was never added is a no-op for C# events, so this is
            // harmless when the speaker test was never started.
            ViewModelLocator.IMAudio.tRTCManger.OnSpeakTestCallBack -= TRTCManger_OnSpeakTestCallBack;

            ViewModelLocator.IMAudio.tRTCManger.OnDeviceChangeCallBack -= TRTCManger_OnDeviceChangeCallBack;
        }

        /// <summary>
        /// 当前麦克风音量改变事件
        /// </summary>
        private void CurrentMicVolumeChanged()
        {
            //更换麦克风音量
            ViewModelLocator.IMAudio.tRTCManger.SetCurrentMicDeviceVolume(CurrentMicVolume);
        }

        /// <summary>
        /// 扬声器音量改变事件
        /// </summary>
        private void CurrentSpeakVolumeChanged()
        {
            //扬声器音量改变
            ViewModelLocator.IMAudio.tRTCManger.SetCurrentSpeakerVolume(CurrentSpeakerVolume);
        }

        /// <summary>
        /// 设备发生了改变
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="type"></param>
        /// <param name="state"></param>
        private void TRTCManger_OnDeviceChangeCallBack(string deviceId, ManageLiteAV.TRTCDeviceType type, ManageLiteAV.TRTCDeviceState state)
        {
            // Every change, whatever its device, type or state, rebuilds both lists and re-reads
            // the selection and volumes.
            InitDevices();
        }
        /// <summary>
        /// 初始化设备信息
        /// </summary>
        private void InitDevices()
        {
            // Syncs the speaking-mode radio state with the room before the devices are read.
            FreedomSpeak = ViewModelLocator.CurrentRoom.FreedomSpeak;
            //初始化麦克风和扬声器设备
            MicDevices = new ObservableCollection<MicDevice>(ViewModelLocator.IMAudio.tRTCManger.GetMicDevicesList());
            SpeakerDevices = new ObservableCollection<SpeakerDevice>(ViewModelLocator.IMAudio.tRTCManger.GetSpeakerDevices());
            // The match is made by Pid against the newly built list, so the selection is one of
            // the objects in MicDevices. If no device is current, ?.Pid yields null and no item
            // matches, so the selection becomes null. For example, with mics of Pid A, B and C and
            // B current, the second item is selected.
            CurrentMicDevice = MicDevices.FirstOrDefault(x => x.Pid == ViewModelLocator.IMAudio.tRTCManger.GetCurrentMicDevice()?.Pid);
            CurrentSpeakerDevice = SpeakerDevices.FirstOrDefault(x => x.Pid == ViewModelLocator.IMAudio.tRTCManger.GetCurrentSpeakerDevice()?.Pid);
            // Volumes are read after the devices are selected, so they reflect whatever device
            // tRTCManger currently uses.
            CurrentSpeakerVolume = ViewModelLocator.IMAudio.tRTCManger.GetCurrentSpeakerVolume();
            CurrentMicVolume = ViewModelLocator.IMAudio.tRTCManger.GetCurrentMicDeviceVolume();
        }
        /// <summary>
        /// 当前麦克风改变的事件
        /// </summary>
        private void CurrentMicChanged()
        {
            // A null selection, such as right after a reload found no current device, is not sent
            // to tRTCManger.
            if (CurrentMicDevice != null)
            {
                //更改当前麦克风
                ViewModelLocator.IMAudio.tRTCManger.SetCurrentMicDevice(CurrentMicDevice.Pid);
            }
        }
        /// <summary>
        /// 当前的扬声器改变了
        /// </summary>
        private void CurrentSpeakerChanged()
        {
            if (CurrentSpeakerDevice != null)
            {
                ViewModelLocator.IMAudio.tRTCManger.SetCurrentSpeakerDevice(CurrentSpeakerDevice.Pid);
            }
        }
        
        
        /// <summary>
        /// 打开或者关闭麦克风的测试
        /// </summary>
        private void OpenMicTest()
        {
            //开启麦克风的测试
            MicTest = !MicTest;
            // The flag is flipped first and the branch follows its new value, so one command
            // toggles between start and stop. The starting state is false, so the first call
            // starts the test.
            if (MicTest)//开启
            {
                //开启麦克风测试
                ViewModelLocator.IMAudio.tRTCManger.MicTestStart(MicTestCallBack);
            }
            else
            {
                //关闭麦克风测试
                ViewModelLocator.IMAudio.tRTCManger.MicTestStop();
                // Clears the meter, since no further callback readings are expected after the
                // stop.
                MicTestVolume = 0;
            }
        }
        /// <summary>
        /// 麦克风测试回调
        /// </summary>
        /// <param name="volume"></param>
        private void MicTestCallBack(uint volume)
        {
            // Receives each level reported during the microphone test and exposes it to the view
            // through the property's change notification.
            MicTestVolume = volume;
           
        }
        /// <summary>
        /// 打开扬声器测试
        /// </summary>
        private void OpenSpeakerTest()
        {
            //开启扬声器的测试
            SpeakerTest = !SpeakerTest;
            if (SpeakerTest)//开启
            {
                // The handler is attached before the test starts, so no early level reading is
                // missed. Each start is paired with a removal in the else branch or in Close.
                ViewModelLocator.IMAudio.tRTCManger.OnSpeakTestCallBack += TRTCManger_OnSpeakTestCallBack;
                ViewModelLocator.IMAudio.tRTCManger.SpeakerTestStart();
            }
            else
            {
                ViewModelLocator.IMAudio.tRTCManger.OnSpeakTestCallBack -= TRTCManger_OnSpeakTestCallBack;
                //停止扬声器测试
                ViewModelLocator.IMAudio.tRTCManger.SpeakerTestStop();
                // Reset after unsubscribing, so a late reading cannot overwrite the zero through
                // this handler.
                SpeakerTestVolume = 0;
            }
        }

        private void TRTCManger_OnSpeakTestCallBack(uint volume)
        {
            // Ignores readings that arrive once SpeakerTest is false, which keeps the meter at 0
            // after the test is turned off.
            if (SpeakerTest)
            {
                SpeakerTestVolume = volume;
            }
        }
    }
}
