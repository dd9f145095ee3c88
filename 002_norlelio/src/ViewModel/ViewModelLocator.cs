/*
 * Connects the client's view models to MvvmLight's SimpleIoc container and exposes each one
 * through a static property. Code such as UserMessageViewModel uses it to reach login state and
 * other shared view models without being handed references. Initialize must run before any
 * property is read, because every getter goes through ServiceLocator.Current, which depends on the
 * provider set there. Each getter returns the container's default instance, created either during
 * Initialize or on first request.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using System.Linq;

namespace norlelio.ViewModel
{
    public class ViewModelLocator
    {
        /// <summary>
        /// Holds no state; all members are static.
        /// </summary>
        public ViewModelLocator()
        {
        }



        public static void Initialize()
        {
            // Set before the design-mode check, so ServiceLocator.Current is usable in the
            // designer even though no view model is registered there.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            if (ViewModelBase.IsInDesignModeStatic)
            {
                return;
            }
            // Register with true builds the instance now, during Initialize, in registration
            // order. Types registered without it are built on their first GetInstance.
            SimpleIoc.Default.Register<SettingConfigViewModel>(true);
            SimpleIoc.Default.Register<UserLoginInfoViewModel>();
            SimpleIoc.Default.Register<PasswordLoginViewMode>();
            SimpleIoc.Default.Register<WinViewModel>(true);
            SimpleIoc.Default.Register<UserGamesInfo>();
            SimpleIoc.Default.Register<AccelerMainViewModel>();
            SimpleIoc.Default.Register<MessageWinViewModel>();
            SimpleIoc.Default.Register<LocalNodeViewModel>();
            // Registered lazily, so its constructor, which starts the message polling timer, runs
            // only on the first resolution, for example the first read of UserMessager.
            SimpleIoc.Default.Register<UserMessageViewModel>();
            SimpleIoc.Default.Register<UserTaskVieModel>();
            SimpleIoc.Default.Register<AnimationResourcesViewModel>(true);
            SimpleIoc.Default.Register<WeChatBindingViewModel>(true);
            SimpleIoc.Default.Register<GameListInfoViewModel>(true);
            SimpleIoc.Default.Register<UserContentViewModel>();
            SimpleIoc.Default.Register<AddUserInfoViewModel>();
            SimpleIoc.Default.Register<AdvViewModel>();
            SimpleIoc.Default.Register<GameLiveViewModel>();
            SimpleIoc.Default.Register<MiniWeChatLoginViewModel>();
            SimpleIoc.Default.Register<KKEyesViewModel>(true);
            // The voice halls: built the first time a voice screen asks for them.
            SimpleIoc.Default.Register<TIMAudioViewModel>();
            SimpleIoc.Default.Register<HallViewModel>();
            SimpleIoc.Default.Register<IMRoomViewModel>();
        }

        /// <summary>
        /// Like every getter here, this asks the container on each read. SimpleIoc returns the same
        /// cached default instance each time, so all callers share one object and its state.
        /// </summary>
        public static GameListInfoViewModel GameListInfo
        {
            get
            {
                return ServiceLocator.Current.GetInstance<GameListInfoViewModel>();
            }
        }

        public static WinViewModel WinView
        {
            get
            {
                return ServiceLocator.Current.GetInstance<WinViewModel>();
            }
        }

        /// <summary>
        /// UserMessageViewModel reads the token and login state through this property on every
        /// poll, page fetch and read mark.
        /// </summary>
        public static UserLoginInfoViewModel UserLogInfo
        {
            get
            {
                return ServiceLocator.Current.GetInstance<UserLoginInfoViewModel>();
            }
        }

        public static SettingConfigViewModel SettingConfig
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SettingConfigViewModel>();
            }
        }

        public static PasswordLoginViewMode PasswordLogin
        {
            get
            {
                return ServiceLocator.Current.GetInstance<PasswordLoginViewMode>();
            }
        }

        public static UserGamesInfo UserGamesInfo
        {
            get
            {
                return ServiceLocator.Current.GetInstance<UserGamesInfo>();
            }
        }

        public static AccelerMainViewModel AccelerMain
        {
            get
            {
                return ServiceLocator.Current.GetInstance<AccelerMainViewModel>();
            }
        }

        public static MessageWinViewModel MessageWin
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MessageWinViewModel>();
            }
        }

        public static UserMessageViewModel UserMessager
        {
            get
            {
                // When GetAllInstances reports none, this returns null instead of calling
                // GetInstance, so callers must allow for null, for example in design mode, where
                // Initialize registers nothing.
                if (ServiceLocator.Current.GetAllInstances<UserMessageViewModel>().Any())
                {
                    return ServiceLocator.Current.GetInstance<UserMessageViewModel>();
                }
                return null;
            }
        }

        public static LocalNodeViewModel LocalNode
        {
            get
            {
                return ServiceLocator.Current.GetInstance<LocalNodeViewModel>();
            }
        }

        public static AnimationResourcesViewModel AnimationResources
        {
            get
            {
                return ServiceLocator.Current.GetInstance<AnimationResourcesViewModel>();
            }
        }

        public static WeChatBindingViewModel WeChatBinding
        {
            get
            {
                return ServiceLocator.Current.GetInstance<WeChatBindingViewModel>();
            }
        }
        public static MiniWeChatLoginViewModel MiniWeChatLogin
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MiniWeChatLoginViewModel>();
            }
        }

        public static UserTaskVieModel UserTask
        {
            get
            {
                return ServiceLocator.Current.GetInstance<UserTaskVieModel>();
            }
        }
        public static UserContentViewModel UserInfoContent
        {
            get
            {
                return ServiceLocator.Current.GetInstance<UserContentViewModel>();
            }
        }

        public static AddUserInfoViewModel UserPersonalInfo
        {
            get
            {
                return ServiceLocator.Current.GetInstance<AddUserInfoViewModel>();
            }
        }
        public static AdvViewModel AdvInfo
        {
            get
            {
                return ServiceLocator.Current.GetInstance<AdvViewModel>();
            }
        }

        public static GameLiveViewModel GameLive
        {
            get
            {
                return ServiceLocator.Current.GetInstance<GameLiveViewModel>();
            }
        }

        /// <summary>
        /// Registered with true, so it already exists once Initialize has finished.
        /// </summary>
        public static KKEyesViewModel KKeyes
        {
            get
            {
                return ServiceLocator.Current.GetInstance<KKEyesViewModel>();
            }
        }

        public static TIMAudioViewModel IMAudio
        {
            get
            {
                return ServiceLocator.Current.GetInstance<TIMAudioViewModel>();
            }
        }

        /// <summary>
        /// Because the default instance is cached, the "current" hall is one object for the whole
        /// application, not one per screen; CurrentRoom behaves the same way.
        /// </summary>
        public static HallViewModel CurrentHall
        {
            get
            {
                return ServiceLocator.Current.GetInstance<HallViewModel>();
            }
        }

        public static IMRoomViewModel CurrentRoom
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IMRoomViewModel>();
            }
        }
    }
}
