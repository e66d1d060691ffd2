/*
 * Declares async getter and setter pairs for seven microphone and voice activation privacy
 * settings. Each Get returns the current bool, and each Set takes the new value.
 */
using System.Threading.Tasks;

namespace MvaUwpApplication.Services
{
    public interface IPrivacySettingsHandler
    {
        /// <summary>
        /// Each setting has its own Get and Set members rather than a shared keyed call, so adding
        /// a setting means adding both members here.
        /// </summary>
        Task<bool> MicrophoneAccessForThisDeviceGetAsync();
        Task MicrophoneAccessForThisDeviceSetAsync(bool newValue);
        Task<bool> AllowAppsToAccessYourMicrophoneGetAsync();
        Task AllowAppsToAccessYourMicrophoneSetAsync(bool newValue);
        Task<bool> AllowAppToUseMicrophoneGetAsync();
        Task AllowAppToUseMicrophoneSetAsync(bool newValue);
        Task<bool> AllowAppsToUseVoiceActivationGetAsync();
        Task AllowAppsToUseVoiceActivationSetAsync(bool newValue);
        Task<bool> AllowAppsToUseVoiceActivationWhenDeviceIsLockedGetAsync();
        Task AllowAppsToUseVoiceActivationWhenDeviceIsLockedSetAsync(bool newValue);
        Task<bool> VoiceActivationGetAsync();
        Task VoiceActivationSetAsync(bool newValue);
        Task<bool> VoiceActivationWhenDeviceIsLockedGetAsync();
        Task VoiceActivationWhenDeviceIsLockedSetAsync(bool newValue);
    }
}
