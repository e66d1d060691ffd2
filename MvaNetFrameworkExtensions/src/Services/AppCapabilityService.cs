/*
 * Presents seven microphone and voice-activation settings as properties that read and write
 * straight through IPrivacySettingsService, with no state of their own. Four of them are plain
 * service properties; the other three pass this application's info to the service. PrivacySettings
 * bundles all seven: reading it takes a snapshot, and assigning it writes each value back in turn.
 */
using MvaAppApiShared.Info;
using MvaAppApiShared.Settings;
using MvaAppNetFrameworkShared.Services;

namespace MvaNetFrameworkExtensions.Services
{
    public class AppCapabilityService : IAppCapabilityService
    {
        private readonly IPrivacySettingsService _privacySettingsService;
        private readonly IMvaAppInfo _mvaAppInfo;

        public AppCapabilityService(IPrivacySettingsService privacySettingsService, IMvaAppInfo mvaAppInfo)
        {
            _privacySettingsService = privacySettingsService;
            _mvaAppInfo = mvaAppInfo;
        }

        public bool MicrophoneAccessForThisDevice
        {
            get => _privacySettingsService.MicrophoneAccessForThisDevice;
            set => _privacySettingsService.MicrophoneAccessForThisDevice = value;
        }

        public bool AllowAppsToAccessYourMicrophone
        {
            get => _privacySettingsService.AllowAppsToAccessYourMicrophone;
            set => _privacySettingsService.AllowAppsToAccessYourMicrophone = value;
        }

        /// <summary>
        /// The call receives _mvaAppInfo, so the app it addresses depends on which IMvaAppInfo is
        /// bound for this package; VoiceActivation and VoiceActivationWhenDeviceIsLocked work the
        /// same way.
        /// </summary>
        public bool AllowAppToUseMicrophone
        {
            get => _privacySettingsService.GetAllowAppToUseMicrophone(_mvaAppInfo);
            set => _privacySettingsService.SetAllowAppToUseMicrophone(_mvaAppInfo, value);
        }

        public bool AllowAppsToUseVoiceActivation
        {
            get => _privacySettingsService.AllowAppsToUseVoiceActivation;
            set => _privacySettingsService.AllowAppsToUseVoiceActivation = value;
        }

        public bool AllowAppsToUseVoiceActivationWhenDeviceIsLocked
        {
            get => _privacySettingsService.AllowAppsToUseVoiceActivationWhenDeviceIsLocked;
            set => _privacySettingsService.AllowAppsToUseVoiceActivationWhenDeviceIsLocked = value;
        }

        public bool VoiceActivation
        {
            get => _privacySettingsService.GetVoiceActivation(_mvaAppInfo);
            set => _privacySettingsService.SetVoiceActivation(_mvaAppInfo, value);
        }

        public bool VoiceActivationWhenDeviceIsLocked
        {
            get => _privacySettingsService.GetVoiceActivationWhenDeviceIsLocked(_mvaAppInfo);
            set => _privacySettingsService.SetVoiceActivationWhenDeviceIsLocked(_mvaAppInfo, value);
        }

        public PrivacySettings PrivacySettings
        {
            // Each read makes seven fresh service calls and returns a new object; changing that
            // object has no effect until it is assigned back to this property.
            get => new PrivacySettings()
            {
                MicrophoneAccessForThisDevice = this.MicrophoneAccessForThisDevice,
                AllowAppsToAccessYourMicrophone = this.AllowAppsToAccessYourMicrophone,
                AllowAppToUseMicrophone = this.AllowAppToUseMicrophone,
                AllowAppsToUseVoiceActivation = this.AllowAppsToUseVoiceActivation,
                AllowAppsToUseVoiceActivationWhenDeviceIsLocked = this.AllowAppsToUseVoiceActivationWhenDeviceIsLocked,
                VoiceActivation = this.VoiceActivation,
                VoiceActivationWhenDeviceIsLocked = this.VoiceActivationWhenDeviceIsLocked
            };

            // Writes happen one at a time in the listed order, so if one throws, the earlier ones
            // stay applied; a null value throws before anything is written.
            set
            {
                this.MicrophoneAccessForThisDevice = value.MicrophoneAccessForThisDevice;
                this.AllowAppsToAccessYourMicrophone = value.AllowAppsToAccessYourMicrophone;
                this.AllowAppToUseMicrophone = value.AllowAppToUseMicrophone;
                this.AllowAppsToUseVoiceActivation = value.AllowAppsToUseVoiceActivation;
                this.AllowAppsToUseVoiceActivationWhenDeviceIsLocked = value.AllowAppsToUseVoiceActivationWhenDeviceIsLocked;
                this.VoiceActivation = value.VoiceActivation;
                this.VoiceActivationWhenDeviceIsLocked = value.VoiceActivationWhenDeviceIsLocked;
            }
        }
    }
}
