/*
 * Declares the state of the privacy settings page: a bool for each setting matching
 * IPrivacySettingsHandler, a background task registration toggle, a command that grants all
 * accesses, and a OneOfPropertiesChanged event. Because it extends IViewModelBase, it also carries
 * IsUIEnabled and property change notification.
 */
using System;
using System.Windows.Input;

namespace MvaUwpApplication.ViewModels
{
    public interface IPrivacySettingsViewModel : IViewModelBase
    {
        event EventHandler OneOfPropertiesChanged;
        ICommand GiveAllAccesses { get; }
        bool RegisterBackgroundTask { get; set; }
        bool MicrophoneAccessForThisDevice { get; set; }
        bool AllowAppsToAccessYourMicrophone { get; set; }
        bool AllowAppToUseMicrophone { get; set; }
        bool AllowAppsToUseVoiceActivation { get; set; }
        bool AllowAppsToUseVoiceActivationWhenDeviceIsLocked { get; set; }
        bool VoiceActivation { get; set; }
        bool VoiceActivationWhenDeviceIsLocked { get; set; }
        /// <summary>
        /// Six of the seven privacy toggles have a read-only Enable flag;
        /// MicrophoneAccessForThisDevice has none of its own.
        /// </summary>
        bool EnablePrivacySettingsToggleSwitches { get; }
        bool EnableAllowAppsToAccessYourMicrophoneToggleSwitch { get; }
        bool EnableAllowAppToUseMicrophoneToggleSwitch { get; }
        bool EnableAllowAppsToUseVoiceActivationToggleSwitch { get; }
        bool EnableAllowAppsToUseVoiceActivationWhenDeviceIsLockedToggleSwitch { get; }
        bool EnableVoiceActivationToggleSwitch { get; }
        bool EnableVoiceActivationWhenDeviceIsLockedToggleSwitch { get; }
    }
}
