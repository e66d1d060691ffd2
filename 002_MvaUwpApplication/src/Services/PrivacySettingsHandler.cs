using MvaAppShared.AppService;
using MvaUwpApplication.Services.Communication;
using System.Threading.Tasks;

namespace MvaUwpApplication.Services
{
    /// <summary>
    /// Every getter and setter forwards to the companion process through the communication service;
    /// no value is cached here. Getters send null as the argument, and setters send the new value,
    /// which is serialized to JSON.
    /// </summary>
    public class PrivacySettingsHandler : IPrivacySettingsHandler
    {
        private readonly IUwpToExtensionCommunicationService _uwpToExtensionAppCommunicationService;

        public PrivacySettingsHandler(IUwpToExtensionCommunicationService uwpToExtensionAppCommunicationService)
        {
            _uwpToExtensionAppCommunicationService = uwpToExtensionAppCommunicationService;
        }

        public Task<bool> MicrophoneAccessForThisDeviceGetAsync()
        {
            return _uwpToExtensionAppCommunicationService.SendRequestAsync<bool>(UwpToNetFrameworkActions.MicrophoneAccessForThisDeviceGet, null);
        }

        public Task MicrophoneAccessForThisDeviceSetAsync(bool newValue)
        {
            return _uwpToExtensionAppCommunicationService.SendRequestAsync(UwpToNetFrameworkActions.MicrophoneAccessForThisDeviceSet, newValue);
        }

        public Task<bool> AllowAppsToAccessYourMicrophoneGetAsync()
        {
            return _uwpToExtensionAppCommunicationService.SendRequestAsync<bool>(UwpToNetFrameworkActions.AllowAppsToAccessYourMicrophoneGet, null);
        }

        public Task AllowAppsToAccessYourMicrophoneSetAsync(bool newValue)
        {
            return _uwpToExtensionAppCommunicationService.SendRequestAsync(UwpToNetFrameworkActions.AllowAppsToAccessYourMicrophoneSet, newValue);
        }

        public Task<bool> AllowAppToUseMicrophoneGetAsync()
        {
            return _uwpToExtensionAppCommunicationService.SendRequestAsync<bool>(UwpToNetFrameworkActions.AllowAppToUseMicrophoneGet, null);
        }

        public Task AllowAppToUseMicrophoneSetAsync(bool newValue)
        {
            return _uwpToExtensionAppCommunicationService.SendRequestAsync(UwpToNetFrameworkActions.AllowAppToUseMicrophoneSet, newValue);
        }

        public Task<bool> AllowAppsToUseVoiceActivationGetAsync()
        {
            return _uwpToExtensionAppCommunicationService.SendRequestAsync<bool>(UwpToNetFrameworkActions.AllowAppsToUseVoiceActivationGet, null);
        }

        public Task AllowAppsToUseVoiceActivationSetAsync(bool newValue)
        {
            return _uwpToExtensionAppCommunicationService.SendRequestAsync(UwpToNetFrameworkActions.AllowAppsToUseVoiceActivationSet, newValue);
        }

        public Task<bool> AllowAppsToUseVoiceActivationWhenDeviceIsLockedGetAsync()
        {
            return _uwpToExtensionAppCommunicationService.SendRequestAsync<bool>(UwpToNetFrameworkActions.AllowAppsToUseVoiceActivationWhenDeviceIsLockedGet, null);
        }

        public Task AllowAppsToUseVoiceActivationWhenDeviceIsLockedSetAsync(bool newValue)
        {
            return _uwpToExtensionAppCommunicationService.SendRequestAsync(UwpToNetFrameworkActions.AllowAppsToUseVoiceActivationWhenDeviceIsLockedSet, newValue);
        }

        public Task<bool> VoiceActivationGetAsync()
        {
            return _uwpToExtensionAppCommunicationService.SendRequestAsync<bool>(UwpToNetFrameworkActions.VoiceActivationGet, null);
        }

        public Task VoiceActivationSetAsync(bool newValue)
        {
            return _uwpToExtensionAppCommunicationService.SendRequestAsync(UwpToNetFrameworkActions.VoiceActivationSet, newValue);
        }

        public Task<bool> VoiceActivationWhenDeviceIsLockedGetAsync()
        {
            return _uwpToExtensionAppCommunicationService.SendRequestAsync<bool>(UwpToNetFrameworkActions.VoiceActivationWhenDeviceIsLockedGet, null);
        }

        public Task VoiceActivationWhenDeviceIsLockedSetAsync(bool newValue)
        {
            return _uwpToExtensionAppCommunicationService.SendRequestAsync(UwpToNetFrameworkActions.VoiceActivationWhenDeviceIsLockedSet, newValue);
        }
    }
}
