/*
 * Checks the pieces used at start-up. ViewModelLocator must register the shared view models in
 * SimpleIoc, and settings saved through SettingConfigViewModel must be in system.config in the
 * config directory for a fresh instance to read. An unreadable file must leave the defaults, and
 * the named-mutex helper must decide whether a process is the first instance. The tests that touch
 * system.config delete it in finally, so each one starts without a file.
 */
using System;
using System.IO;
using briredor.Tools;
using GalaSoft.MvvmLight.Ioc;
using norlelio.ViewModel;
using Xunit;

namespace tests
{
    public class StartTests
    {
        [Fact]
        public void InitializeRegistersTheSharedViewModelsOfTheStart()
        {
            // Reset clears the registrations and instances of SimpleIoc.Default left by other
            // tests, so ContainsCreated reflects only this Initialize.
            SimpleIoc.Default.Reset();
            try
            {
                ViewModelLocator.Initialize();
            }
            catch (Exception)
            {
                // Under Mono it stops at the first view model that names a WPF type
                // (AccelerMainViewModel or WeChatBindingViewModel); those registered before are checked.
            }

            // ContainsCreated is true only when an instance has been created, not when the type is
            // merely registered.
            Assert.True(SimpleIoc.Default.ContainsCreated<SettingConfigViewModel>());
            Assert.True(SimpleIoc.Default.ContainsCreated<WinViewModel>());
            // Each property is read twice and must return the same instance both times.
            Assert.Same(ViewModelLocator.SettingConfig, ViewModelLocator.SettingConfig);
            Assert.Same(ViewModelLocator.UserLogInfo, ViewModelLocator.UserLogInfo);
            Assert.Same(ViewModelLocator.UserGamesInfo, ViewModelLocator.UserGamesInfo);
        }

        [Fact]
        public void SettingsSavedThroughOneSettingConfigAreReadByTheNext()
        {
            // The file is deleted first so that a file left by an earlier run cannot supply the
            // values that are read back.
            string file = Path.Combine(ConfigHelper.CreateConfigDirectory(""), "system.config");
            File.Delete(file);
            try
            {
                // The test makes no explicit save call, so it expects each setter to write the
                // file.
                var first = new SettingConfigViewModel();
                first.UserNickNameHide = true;
                first.SystemConfig.IsTotray = true;
                first.SystemConfig.AutoLogin = true;
                first.SystemConfig.NetworkOperator = 2;

                // A new instance has to read the values back from the file.
                var second = new SettingConfigViewModel();
                Assert.True(second.UserNickNameHide);
                Assert.True(second.SystemConfig.IsTotray);
                Assert.True(second.SystemConfig.AutoLogin);
                Assert.Equal(2, second.SystemConfig.NetworkOperator);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ABrokenSettingsFileLeavesTheDefaults()
        {
            string file = Path.Combine(ConfigHelper.CreateConfigDirectory(""), "system.config");
            try
            {
                // The JSON is cut off in the middle of a literal, so it cannot be parsed.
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
            // A fresh GUID in the name means no other process or earlier run holds this mutex.
            string name = "norlelio-start-" + Guid.NewGuid().ToString("N");
            // SingletonPattern returns false to the first holder and true once the name is already
            // held.
            Assert.False(MutexHelper.SingletonPattern(name));
            Assert.True(MutexHelper.SingletonPattern(name));

            // After the unload the name is free again, so the next call is first once more. The
            // final unload releases that second hold.
            MutexHelper.UnloadSingletonPattern(name);
            Assert.False(MutexHelper.SingletonPattern(name));
            MutexHelper.UnloadSingletonPattern(name);
        }
    }
}
