/*
 * Reads and writes seven microphone and voice-activation privacy switches by sending one named
 * action per operation to the companion process through a single communication service. Each
 * switch has a getter that returns Task<bool> and a setter that returns a plain Task, and each
 * pair uses a Get action and a Set action of the same name. The service's Task is returned
 * directly without awaiting, so any delay or exception from the service reaches the caller
 * unchanged. No call order is required, because nothing is kept here between calls.
 */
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
        /// <summary>
        /// The only dependency; every method routes its request through this one instance, which is
        /// assigned once in the constructor.
        /// </summary>
        private readonly IUwpToExtensionCommunicationService _uwpToExtensionAppCommunicationService;

        public PrivacySettingsHandler(IUwpToExtensionCommunicationService uwpToExtensionAppCommunicationService)
        {
            _uwpToExtensionAppCommunicationService = uwpToExtensionAppCommunicationService;
        }

        /// <summary>
        /// The generic overload produces the Task&lt;bool&gt; that carries the companion's answer
        /// for this switch.
        /// </summary>
        public Task<bool> MicrophoneAccessForThisDeviceGetAsync()
        {
            return _uwpToExtensionAppCommunicationService.SendRequestAsync<bool>(UwpToNetFrameworkActions.GetMicrophoneAccessForThisDevice, null);
        }

        /// <summary>
        /// The non-generic overload is used, so the returned Task carries no value back to the
        /// caller.
        /// </summary>
        public Task MicrophoneAccessForThisDeviceSetAsync(bool newValue)
        {
            return _uwpToExtensionAppCommunicationService.SendRequestAsync(UwpToNetFrameworkActions.SetMicrophoneAccessForThisDevice, newValue);
        }

        public Task<bool> AllowAppsToAccessYourMicrophoneGetAsync()
        {
            return _uwpToExtensionAppCommunicationService.SendRequestAsync<bool>(UwpToNetFrameworkActions.GetAllowAppsToAccessYourMicrophone, null);
        }

        public Task AllowAppsToAccessYourMicrophoneSetAsync(bool newValue)
        {
            return _uwpToExtensionAppCommunicationService.SendRequestAsync(UwpToNetFrameworkActions.SetAllowAppsToAccessYourMicrophone, newValue);
        }

        public Task<bool> AllowAppToUseMicrophoneGetAsync()
        {
            return _uwpToExtensionAppCommunicationService.SendRequestAsync<bool>(UwpToNetFrameworkActions.GetAllowAppToUseMicrophone, null);
        }

        public Task AllowAppToUseMicrophoneSetAsync(bool newValue)
        {
            return _uwpToExtensionAppCommunicationService.SendRequestAsync(UwpToNetFrameworkActions.SetAllowAppToUseMicrophone, newValue);
        }

        /// <summary>
        /// The all-apps switch and its device-locked variant are separate actions, so setting one
        /// here does not set the other.
        /// </summary>
        public Task<bool> AllowAppsToUseVoiceActivationGetAsync()
        {
            return _uwpToExtensionAppCommunicationService.SendRequestAsync<bool>(UwpToNetFrameworkActions.GetAllowAppsToUseVoiceActivation, null);
        }

        public Task AllowAppsToUseVoiceActivationSetAsync(bool newValue)
        {
            return _uwpToExtensionAppCommunicationService.SendRequestAsync(UwpToNetFrameworkActions.SetAllowAppsToUseVoiceActivation, newValue);
        }

        public Task<bool> AllowAppsToUseVoiceActivationWhenDeviceIsLockedGetAsync()
        {
            return _uwpToExtensionAppCommunicationService.SendRequestAsync<bool>(UwpToNetFrameworkActions.GetAllowAppsToUseVoiceActivationWhenDeviceIsLocked, null);
        }

        public Task AllowAppsToUseVoiceActivationWhenDeviceIsLockedSetAsync(bool newValue)
        {
            return _uwpToExtensionAppCommunicationService.SendRequestAsync(UwpToNetFrameworkActions.SetAllowAppsToUseVoiceActivationWhenDeviceIsLocked, newValue);
        }

        /// <summary>
        /// These actions are distinct from the AllowAppsToUseVoiceActivation ones above, even
        /// though the names are close.
        /// </summary>
        public Task<bool> VoiceActivationGetAsync()
        {
            return _uwpToExtensionAppCommunicationService.SendRequestAsync<bool>(UwpToNetFrameworkActions.GetVoiceActivation, null);
        }

        public Task VoiceActivationSetAsync(bool newValue)
        {
            return _uwpToExtensionAppCommunicationService.SendRequestAsync(UwpToNetFrameworkActions.SetVoiceActivation, newValue);
        }

        public Task<bool> VoiceActivationWhenDeviceIsLockedGetAsync()
        {
            return _uwpToExtensionAppCommunicationService.SendRequestAsync<bool>(UwpToNetFrameworkActions.GetVoiceActivationWhenDeviceIsLocked, null);
        }

        /// <summary>
        /// Each switch follows the same pattern: a Get action sent with a null argument, and a Set
        /// action sent with the new value.
        /// </summary>
        public Task VoiceActivationWhenDeviceIsLockedSetAsync(bool newValue)
        {
            return _uwpToExtensionAppCommunicationService.SendRequestAsync(UwpToNetFrameworkActions.SetVoiceActivationWhenDeviceIsLocked, newValue);
        }
    }
}
