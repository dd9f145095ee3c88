using System;
using System.IO;
using briredor.Tools;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using norlelio.ViewModel;
using Xunit;

namespace tests
{
    public class StartTests
    {
        /// <summary>
        /// ViewModelLocator.Initialize also builds WeChatBindingViewModel at once, whose constructor
        /// names KeyEventArgs (WPF), which Mono can't load. So the locator is tested one level down:
        /// the shared view models of the start that hold no WPF type are registered as Initialize
        /// registers them, and the locator's getters resolve each to one instance.
        /// </summary>
        [Fact]
        public void LocatorResolvesTheSharedViewModelsOfTheStartAsOneInstanceEach()
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            if (!SimpleIoc.Default.IsRegistered<SettingConfigViewModel>())
                SimpleIoc.Default.Register<SettingConfigViewModel>(true);
            if (!SimpleIoc.Default.IsRegistered<WinViewModel>())
                SimpleIoc.Default.Register<WinViewModel>(true);
            if (!SimpleIoc.Default.IsRegistered<MessageWinViewModel>())
                SimpleIoc.Default.Register<MessageWinViewModel>();
            if (!SimpleIoc.Default.IsRegistered<AnimationResourcesViewModel>())
                SimpleIoc.Default.Register<AnimationResourcesViewModel>(true);

            Assert.NotNull(ViewModelLocator.SettingConfig.SystemConfig);
            Assert.Same(ViewModelLocator.SettingConfig, ViewModelLocator.SettingConfig);
            Assert.Same(ViewModelLocator.WinView, ViewModelLocator.WinView);
            Assert.Same(ViewModelLocator.AnimationResources, ViewModelLocator.AnimationResources);

            // The voice switch of the start (EntryPoint.CheckSoftware) lands on the shared one.
            ViewModelLocator.WinView.KKVoiceEnble = true;
            Assert.True(ViewModelLocator.WinView.KKVoiceEnble);

            // The shared message model keeps what one caller puts in for the next window.
            ViewModelLocator.MessageWin.Message = "hello";
            Assert.Equal("hello", ViewModelLocator.MessageWin.Message);
            Assert.Equal(MessageBoxResult.Cancel, ViewModelLocator.MessageWin.Result);
        }

        [Fact]
        public void SettingsSavedThroughOneSettingConfigAreReadByTheNext()
        {
            var first = new SettingConfigViewModel();
            string file = Path.Combine(ConfigHelper.GetConfigPath(), "system.config");
            File.Delete(file);
            try
            {
                first = new SettingConfigViewModel();
                Assert.False(first.SystemConfig.IsTotray);

                first.UserNickNameHide = true;
                first.SystemConfig.IsTotray = true;
                first.SystemConfig.AutoLogin = true;
                first.SystemConfig.NetworkOperator = 2;
                Assert.True(File.Exists(file));

                var second = new SettingConfigViewModel();
                Assert.True(second.UserNickNameHide);
                Assert.True(second.SystemConfig.IsTotray);
                Assert.True(second.SystemConfig.AutoLogin);
                Assert.Equal(2, second.SystemConfig.NetworkOperator);
                Assert.False(second.SystemConfig.IsTcpPing);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ABrokenSettingsFileLeavesTheDefaults()
        {
            new SettingConfigViewModel();
            string file = Path.Combine(ConfigHelper.GetConfigPath(), "system.config");
            try
            {
                File.WriteAllText(file, "{\"AutoLogin\": tru");
                var config = new SettingConfigViewModel();
                Assert.False(config.SystemConfig.AutoLogin);
                Assert.False(config.SystemConfig.IsTotray);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void OnlyTheFirstHolderOfTheSingleInstanceMutexIsFirst()
        {
            string name = "norlelio-start-" + Guid.NewGuid().ToString("N");
            Assert.False(MutexHelper.SingletonPattern(name));
            Assert.True(MutexHelper.SingletonPattern(name));
            Assert.True(MutexHelper.SingletonPattern(name));

            MutexHelper.UnloadSingletonPattern(name);
            Assert.False(MutexHelper.SingletonPattern(name));
            MutexHelper.UnloadSingletonPattern(name);
        }
    }
}
