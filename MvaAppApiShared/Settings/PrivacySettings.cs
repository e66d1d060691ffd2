/*
 * Seven privacy flags as bools, matching the settings PrivacySettingsService exposes. The last two
 * are per app, and the two before them apply to all apps.
 */
namespace MvaAppApiShared.Settings
{
    public class PrivacySettings
    {
        public bool MicrophoneAccessForThisDevice { get; set; }
        public bool AllowAppsToAccessYourMicrophone { get; set; }
        public bool AllowAppToUseMicrophone { get; set; }
        public bool AllowAppsToUseVoiceActivation { get; set; }
        public bool AllowAppsToUseVoiceActivationWhenDeviceIsLocked { get; set; }
        public bool VoiceActivation { get; set; }
        public bool VoiceActivationWhenDeviceIsLocked { get; set; }
    }
}
