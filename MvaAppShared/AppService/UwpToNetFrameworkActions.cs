/*
 * Actions the store app sends to the helper. Three of them query configuration and the AAR
 * service, and the rest get or set privacy settings.
 */
namespace MvaAppShared.AppService
{
    /// <summary>
    /// Requests the app sends to the companion.
    /// </summary>
    public enum UwpToNetFrameworkActions
    {
        GetApplicationConfiguration,
        UseAarConfiguration,
        GetAarServiceStatus,
        /// <summary>
        /// The Get and Set groups each cover the seven IPrivacySettingsService settings, in the
        /// same order in both groups.
        /// </summary>
        GetMicrophoneAccessForThisDevice,
        GetAllowAppsToAccessYourMicrophone,
        GetAllowAppToUseMicrophone,
        GetAllowAppsToUseVoiceActivation,
        GetAllowAppsToUseVoiceActivationWhenDeviceIsLocked,
        GetVoiceActivation,
        GetVoiceActivationWhenDeviceIsLocked,
        SetMicrophoneAccessForThisDevice,
        SetAllowAppsToAccessYourMicrophone,
        SetAllowAppToUseMicrophone,
        SetAllowAppsToUseVoiceActivation,
        SetAllowAppsToUseVoiceActivationWhenDeviceIsLocked,
        SetVoiceActivation,
        SetVoiceActivationWhenDeviceIsLocked
    }
}
