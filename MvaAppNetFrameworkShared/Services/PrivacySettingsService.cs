/*
 * Reads and writes the seven privacy settings through IRegistryService. Microphone consents go
 * through getConsent and setConsent, and voice activation flags go through getFlag and setFlag.
 * All flags live under HKCU. Per-app settings take an IMvaAppInfo and build their key from its
 * ApplicationUserModelId in two ways: the microphone key uses only the part before '!', and the
 * voice activation key uses the whole ID.
 */
using Microsoft.Win32;
using MvaAppApiShared.Info;

namespace MvaAppNetFrameworkShared.Services
{
    public interface IPrivacySettingsService
    {
        bool MicrophoneAccessForThisDevice { get; set; }
        bool AllowAppsToAccessYourMicrophone { get; set; }
        bool AllowAppsToUseVoiceActivation { get; set; }
        bool AllowAppsToUseVoiceActivationWhenDeviceIsLocked { get; set; }
        bool GetAllowAppToUseMicrophone(IMvaAppInfo mvaAppInfo);
        void SetAllowAppToUseMicrophone(IMvaAppInfo mvaAppInfo, bool value);
        bool GetVoiceActivation(IMvaAppInfo mvaAppInfo);
        void SetVoiceActivation(IMvaAppInfo mvaAppInfo, bool value);
        bool GetVoiceActivationWhenDeviceIsLocked(IMvaAppInfo mvaAppInfo);
        void SetVoiceActivationWhenDeviceIsLocked(IMvaAppInfo mvaAppInfo, bool value);
    }

    /// <summary>
    /// The seven privacy settings, read and written where Windows keeps them in the registry.
    /// Microphone consents are the strings "Allow" and "Deny"; voice activation flags are DWORDs.
    /// A missing value reads as off.
    /// </summary>
    public class PrivacySettingsService : IPrivacySettingsService
    {
        private const string MicrophoneConsentKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\microphone";
        /// <summary>
        /// This key is used only under HKCU, because getFlag and setFlag always pick that hive.
        /// </summary>
        private const string VoiceActivationKey = @"Software\Microsoft\Speech_OneCore\Settings\VoiceActivation";
        private const string AllAppsVoiceActivationKey = VoiceActivationKey + @"\UserPreferenceForAllApps";
        /// <summary>
        /// The trailing backslash lets callers append the full AppUserModelId directly, giving
        /// ...\UserPreferenceForApps\Name_x!App.
        /// </summary>
        private const string AppVoiceActivationKey = VoiceActivationKey + @"\UserPreferenceForApps\";
        private const string ActivationEnabled = "AgentActivationEnabled";
        private const string ActivationOnLockScreenEnabled = "AgentActivationOnLockScreenEnabled";

        private readonly IRegistryService _registryService;

        public PrivacySettingsService(IRegistryService registryService)
        {
            _registryService = registryService;
        }

        public bool MicrophoneAccessForThisDevice
        {
            // This is the same consent key as AllowAppsToAccessYourMicrophone, read under HKLM,
            // which makes it the device-wide switch.
            get => getConsent(RegistryHive.LocalMachine, MicrophoneConsentKey);
            set => setConsent(RegistryHive.LocalMachine, MicrophoneConsentKey, value);
        }

        public bool AllowAppsToAccessYourMicrophone
        {
            // This is the HKCU copy of the device key, so the value is per user and applies to all
            // apps.
            get => getConsent(RegistryHive.CurrentUser, MicrophoneConsentKey);
            set => setConsent(RegistryHive.CurrentUser, MicrophoneConsentKey, value);
        }

        public bool AllowAppsToUseVoiceActivation
        {
            get => getFlag(AllAppsVoiceActivationKey, ActivationEnabled);
            set => setFlag(AllAppsVoiceActivationKey, ActivationEnabled, value);
        }

        public bool AllowAppsToUseVoiceActivationWhenDeviceIsLocked
        {
            get => getFlag(AllAppsVoiceActivationKey, ActivationOnLockScreenEnabled);
            set => setFlag(AllAppsVoiceActivationKey, ActivationOnLockScreenEnabled, value);
        }

        /// <summary>
        /// Per-app microphone consent lives in a subkey of the consent key under HKCU. An ID such
        /// as "Pkg_x!App" gives the subkey "Pkg_x".
        /// </summary>
        public bool GetAllowAppToUseMicrophone(IMvaAppInfo mvaAppInfo) =>
            getConsent(RegistryHive.CurrentUser, appMicrophoneConsentKey(mvaAppInfo));

        public void SetAllowAppToUseMicrophone(IMvaAppInfo mvaAppInfo, bool value) =>
            setConsent(RegistryHive.CurrentUser, appMicrophoneConsentKey(mvaAppInfo), value);

        /// <summary>
        /// Unlike the microphone consent key, this key includes the full ID with its "!App" part.
        /// </summary>
        public bool GetVoiceActivation(IMvaAppInfo mvaAppInfo) =>
            getFlag(AppVoiceActivationKey + mvaAppInfo.ApplicationUserModelId, ActivationEnabled);

        public void SetVoiceActivation(IMvaAppInfo mvaAppInfo, bool value) =>
            setFlag(AppVoiceActivationKey + mvaAppInfo.ApplicationUserModelId, ActivationEnabled, value);

        public bool GetVoiceActivationWhenDeviceIsLocked(IMvaAppInfo mvaAppInfo) =>
            getFlag(AppVoiceActivationKey + mvaAppInfo.ApplicationUserModelId, ActivationOnLockScreenEnabled);

        public void SetVoiceActivationWhenDeviceIsLocked(IMvaAppInfo mvaAppInfo, bool value) =>
            setFlag(AppVoiceActivationKey + mvaAppInfo.ApplicationUserModelId, ActivationOnLockScreenEnabled, value);

        /// <summary>
        /// The per-app consent key is named after the package family, the part of the
        /// AppUserModelId before '!'.
        /// </summary>
        private static string appMicrophoneConsentKey(IMvaAppInfo mvaAppInfo) =>
            MicrophoneConsentKey + @"\" + mvaAppInfo.ApplicationUserModelId.Split('!')[0];

        /// <summary>
        /// Only the exact string Allow counts as on. Deny, a missing key or value (null), and a
        /// non-string value (null after the as cast) all read as false.
        /// </summary>
        private bool getConsent(RegistryHive hive, string keyPath) =>
            _registryService.GetValue(hive, keyPath, "Value") as string == "Allow";

        /// <summary>
        /// The value is written as a string. IRegistryService creates the key if it is absent, so
        /// setting a per-app consent works before the app has a subkey.
        /// </summary>
        private void setConsent(RegistryHive hive, string keyPath, bool value) =>
            _registryService.SetValue(hive, keyPath, "Value", value ? "Allow" : "Deny", RegistryValueKind.String);

        /// <summary>
        /// A DWORD comes back as an int, and only 1 counts as on. Zero, any other number, a missing
        /// value or another type all read as false.
        /// </summary>
        private bool getFlag(string keyPath, string valueName) =>
            _registryService.GetValue(RegistryHive.CurrentUser, keyPath, valueName) is int flag && flag == 1;

        /// <summary>
        /// Flags always go to HKCU and are written as DWORD 1 or 0.
        /// </summary>
        private void setFlag(string keyPath, string valueName, bool value) =>
            _registryService.SetValue(RegistryHive.CurrentUser, keyPath, valueName, value ? 1 : 0, RegistryValueKind.DWord);
    }
}
