/*
 * Runs the app and the companion's request handling in the test process and joins them over an
 * app-service channel. The shared Lazy _app creates the App once on the UI dispatcher and starts
 * AppServiceHost. Its callback hands each channel to the App's OnBackgroundActivated on that
 * dispatcher, and then the companion opens its connection. Tests write privacy values straight
 * into the registry through PrivacySettingsService, then check what the app's view models show and
 * what the companion answers. Both tests read _app.Value first, so whichever runs first does the
 * set-up for both.
 */
using Microsoft.Win32;
using MvaAppApiShared.Info;
using MvaAppApiShared.Settings;
using MvaAppNetFrameworkShared.Services;
using MvaAppShared.AppService;
using MvaUwpApplication;
using MvaUwpApplication.Services;
using MvaUwpApplication.Services.Communication;
using MvaUwpApplication.ViewModels;
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Windows.ApplicationModel.Activation;
using Windows.ApplicationModel.AppService;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Xunit;
using AppResolver = MvaUwpApplication.DependencyInjection.DependencyResolver;
using CompanionResolver = MvaNetFrameworkExtensions.DependencyInjection.DependencyResolver;

namespace Mva.Tests
{
    /// <summary>
    /// The app and the companion's request handler in this process, joined over the stand-in's
    /// app-service channel as the host joins them.
    /// </summary>
    public class AppToCompanionTests
    {
        /// <summary>
        /// Lazy&lt;T&gt; runs this factory once, on the first read of Value, and every later read
        /// gets the same App.
        /// </summary>
        private static readonly Lazy<App> _app = new Lazy<App>(() =>
        {
            App app = null;
            // The App is built on the window's dispatcher, and the wait blocks until it exists.
            Window.Current.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => app = new App()).AsTask().Wait();
            // OnBackgroundActivated is protected, so it is looked up by reflection and invoked on
            // the App.
            var onBackgroundActivated = typeof(Application).GetMethod("OnBackgroundActivated", BindingFlags.NonPublic | BindingFlags.Instance);
            AppServiceHost.Start(instance => Window.Current.Dispatcher.RunAsync(CoreDispatcherPriority.Normal,
                () => onBackgroundActivated.Invoke(app, new object[] { new BackgroundActivatedEventArgs(instance) })).AsTask());
            // The companion connects after the host has started, and the wait blocks until its
            // connection set-up completes.
            CompanionResolver.GetInstance().Get<MvaNetFrameworkExtensions.Communication.AppService.IUwpToExtensionAppCommunicationService>().InitializeConnectionAsync().Wait();
            return app;
        });

        /// <summary>
        /// Reads and writes the registry directly, apart from the app and the companion.
        /// </summary>
        private readonly PrivacySettingsService _registry = new PrivacySettingsService(new RegistryService());
        private readonly IMvaAppInfo _appInfo = new MvaApplicationOneInfo();

        [Fact]
        public void TheViewModelsShowWhatTheCompanionReadsAndASettingIsWrittenThere()
        {
            // Mixed values, so each toggle in the view model is checked against a value that
            // differs from its neighbours.
            _registry.MicrophoneAccessForThisDevice = true;
            _registry.AllowAppsToAccessYourMicrophone = false;
            _registry.SetAllowAppToUseMicrophone(_appInfo, false);
            _registry.AllowAppsToUseVoiceActivation = true;
            _registry.AllowAppsToUseVoiceActivationWhenDeviceIsLocked = false;
            _registry.SetVoiceActivation(_appInfo, true);
            _registry.SetVoiceActivationWhenDeviceIsLocked(_appInfo, true);
            // UseConfigFile set to 1 under the AAR key is expected to show as In use.
            new RegistryService().SetValue(RegistryHive.LocalMachine, KnownRegsHandler.AarKey, "UseConfigFile", 1, RegistryValueKind.DWord);
            Directory.CreateDirectory(Path.GetDirectoryName(AarConfigService.ConfigurationFilePath));
            // Two entries with the other app's first; only the entry with this app's user model id
            // should become the keyword model, Hey One.
            File.WriteAllText(AarConfigService.ConfigurationFilePath,
                $"[ {{ \"Application\": {{ \"ApplicationUserModelId\": \"Other!App\" }}, \"Model\": {{ \"DisplayName\": \"Hey Other\", \"Guid\": \"2\", \"CultureInfo\": \"en-GB\" }} }}," +
                $"  {{ \"Application\": {{ \"ApplicationUserModelId\": \"{_appInfo.ApplicationUserModelId}\" }}, \"Model\": {{ \"DisplayName\": \"Hey One\", \"Guid\": \"1\", \"CultureInfo\": \"en-US\" }} }} ]");
            try
            {
                var app = _app.Value;
                var resolver = AppResolver.GetInstance();
                var privacy = resolver.Get<IPrivacySettingsViewModel>();
                var status = resolver.Get<IMvaStatusViewModel>();
                resolver.Get<IApplicationStatusService>().IsMainPageCreated = true;

                // Waits until the toggles are enabled before their values are read.
                Assert.True(AppProcess.Eventually(() => privacy.EnablePrivacySettingsToggleSwitches));
                Assert.True(AppProcess.Eventually(() => privacy.MicrophoneAccessForThisDevice && !privacy.AllowAppsToAccessYourMicrophone && !privacy.AllowAppToUseMicrophone
                    && privacy.AllowAppsToUseVoiceActivation && !privacy.AllowAppsToUseVoiceActivationWhenDeviceIsLocked && privacy.VoiceActivation && privacy.VoiceActivationWhenDeviceIsLocked));
                // Setting a toggle in the view model is expected to reach the registry, where it
                // is read back through _registry.
                privacy.AllowAppToUseMicrophone = true;
                Assert.True(AppProcess.Eventually(() => _registry.GetAllowAppToUseMicrophone(_appInfo)));

                Assert.True(AppProcess.Eventually(() => status.KeywordActivationModel?.DisplayName == "Hey One"));
                Assert.Equal("In use", status.IsAarConfigForcedText);
                Assert.True(AppProcess.Eventually(() => status.IsAarServiceRunningText == "Not running"));
            }
            finally
            {
                // Deleted in finally, so the other test finds no configuration file.
                File.Delete(AarConfigService.ConfigurationFilePath);
            }
        }

        [Fact]
        public async Task TheCompanionAnswersEachKindOfActionAndNullForAMalformedSet()
        {
            var app = _app.Value;
            var companion = AppResolver.GetInstance().Get<IUwpToExtensionCommunicationService>();
            // UseConfigFile 0 is expected to read as no AAR configuration in use.
            new RegistryService().SetValue(RegistryHive.LocalMachine, KnownRegsHandler.AarKey, "UseConfigFile", 0, RegistryValueKind.DWord);

            Assert.Null(await companion.SendRequestAsync<KeywordActivationModel>(UwpToNetFrameworkActions.GetApplicationConfiguration));
            Assert.False(await companion.SendRequestAsync<bool>(UwpToNetFrameworkActions.UseAarConfiguration));
            Assert.False(await companion.SendRequestAsync<bool>(UwpToNetFrameworkActions.GetAarServiceStatus));

            // A set request is answered with null and writes the value to the registry.
            Assert.Null(await companion.SendRequestAsync<object>(UwpToNetFrameworkActions.SetVoiceActivation, true));
            Assert.True(_registry.GetVoiceActivation(_appInfo));
            Assert.True(await companion.SendRequestAsync<bool>(UwpToNetFrameworkActions.GetVoiceActivation));

            // A string instead of a bool is expected to leave the value at the true set by the
            // request before, and to be answered with null.
            Assert.Null(await companion.SendRequestAsync<object>(UwpToNetFrameworkActions.SetVoiceActivation, "off"));
            Assert.True(_registry.GetVoiceActivation(_appInfo));
            // An action value of 99, cast to the enum, is expected to get a null answer.
            Assert.Null(await companion.SendRequestAsync<object>((UwpToNetFrameworkActions)99));
        }
    }
}
