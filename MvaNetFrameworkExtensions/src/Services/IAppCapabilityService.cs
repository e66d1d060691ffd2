/*
 * Contract for reading and writing microphone and voice activation permission flags and privacy
 * settings. UwpToExtensionAppCommunicationService exposes the seven bool flags to the UWP app
 * through matching Get and Set actions.
 */
using MvaAppApiShared.Settings;

namespace MvaNetFrameworkExtensions.Services
{
    public interface IAppCapabilityService
    {
        bool MicrophoneAccessForThisDevice { get; set; }

        bool AllowAppsToAccessYourMicrophone { get; set; }

        bool AllowAppToUseMicrophone { get; set; }

        bool AllowAppsToUseVoiceActivation { get; set; }

        bool AllowAppsToUseVoiceActivationWhenDeviceIsLocked { get; set; }

        bool VoiceActivation { get; set; }

        bool VoiceActivationWhenDeviceIsLocked { get; set; }

        PrivacySettings PrivacySettings { get; set; }
    }
}
