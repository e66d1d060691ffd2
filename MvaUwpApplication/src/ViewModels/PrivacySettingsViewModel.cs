/*
 * Mirrors seven microphone and voice-activation privacy settings, which it reads through a privacy
 * settings handler, and exposes a switch for registering a background task. The constructor builds
 * a command and starts a loop. The loop waits for the main page to finish being created, loads the
 * initial values, enables the UI, and then re-reads all seven settings in rounds of at least 200
 * ms. Setters do not write the backing fields: they ask the handler to change the setting. A field
 * changes only when a later poll reads a different value, and that raises a notification with an
 * empty name so every binding refreshes. The Enable* properties chain the settings so that each
 * switch is usable only when the settings it depends on are on.
 */
using MvaAppShared;
using MvaAppShared.Logging;
using MvaUwpApplication.ConversationalAgent;
using MvaUwpApplication.Services;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MvaUwpApplication.ViewModels
{
    public class PrivacySettingsViewModel : ViewModelBase, IPrivacySettingsViewModel
    {
        /// <summary>
        /// Raised after every onPropertyChanged call with empty arguments, so subscribers learn
        /// that something changed but not which property.
        /// </summary>
        public event EventHandler OneOfPropertiesChanged;
        public ICommand GiveAllAccesses { get; private set; }
        /// <summary>
        /// Reads its value live from the registration service instead of a cached field. The
        /// polling loop never updates it, so the setter raises its own notification after asking
        /// the service to change registration.
        /// </summary>
        public bool RegisterBackgroundTask
        {
            get
            {
                return _backgroundTaskRegisterService.IsBackgroundTaskRegistered;
            }
            set
            {
                if (value != RegisterBackgroundTask)
                {
                    _backgroundTaskRegisterService.RegisterBackgroundTask(value);
                    onPropertyChanged(nameof(RegisterBackgroundTask));
                }
            }
        }
        public bool MicrophoneAccessForThisDevice
        {
            get { return _microphoneAccessForThisDevice; }
            // The handler call is not awaited, so the getter keeps returning the old cached value
            // until the polling loop reads the new one. Repeated sets before that poll compare
            // against the stale value and call the handler again.
            set
            {
				if (value != MicrophoneAccessForThisDevice)
                {
                    _privacySettingsHandler.MicrophoneAccessForThisDeviceSetAsync(value);
                }
            }
        }
        public bool AllowAppsToAccessYourMicrophone
        {
            get { return _allowAppsToAccessYourMicrophone; }
            set
            {
                if (value != AllowAppsToAccessYourMicrophone)
                {
                    _privacySettingsHandler.AllowAppsToAccessYourMicrophoneSetAsync(value);
                }
            }
        }
        public bool AllowAppToUseMicrophone
        {
            get { return _allowAppToUseMicrophone; }
            set
            {
                if (value != AllowAppToUseMicrophone)
                {
                    _privacySettingsHandler.AllowAppToUseMicrophoneSetAsync(value);
                }
            }
        }
        public bool AllowAppsToUseVoiceActivation
        {
            get { return _allowAppsToUseVoiceActivation; }
            set
            {
                if (value != AllowAppsToUseVoiceActivation)
                {
                    _privacySettingsHandler.AllowAppsToUseVoiceActivationSetAsync(value);
                }
            }
        }
        public bool AllowAppsToUseVoiceActivationWhenDeviceIsLocked
        {
            get { return _allowAppsToUseVoiceActivationWhenDeviceIsLocked; }
            set
            {
                if (value != AllowAppsToUseVoiceActivationWhenDeviceIsLocked)
                {
                    _privacySettingsHandler.AllowAppsToUseVoiceActivationWhenDeviceIsLockedSetAsync(value);
                }
            }
        }
        public bool VoiceActivation
        {
            get { return _voiceActivation; }
            set
            {
                if (value != VoiceActivation)
                {
                    _privacySettingsHandler.VoiceActivationSetAsync(value);
                }
            }
        }
        public bool VoiceActivationWhenDeviceIsLocked
        {
            get { return _voiceActivationWhenDeviceIsLocked; }
            set
            {
                if (value != VoiceActivationWhenDeviceIsLocked)
                {
                    _privacySettingsHandler.VoiceActivationWhenDeviceIsLockedSetAsync(value);
                }
            }
        }
        /// <summary>
        /// True only when the base IsUIEnabled flag and the private flag are both set. Every
        /// toggle-switch Enable* property below depends on this one.
        /// </summary>
        public bool EnablePrivacySettingsToggleSwitches
        {
            get { return IsUIEnabled && _enablePrivacySettingsToggleSwitches; }
            // Compares against the combined getter rather than the field alone. The empty property
            // name refreshes all bindings, because every dependent Enable* value may change with
            // it.
            private set
			{
				if (value != EnablePrivacySettingsToggleSwitches)
				{
					_enablePrivacySettingsToggleSwitches = value;
					onPropertyChanged(string.Empty);
				}
			}
        }
        /// <summary>
        /// Gating chain: if microphone access for the device is off, this property and every
        /// Enable* property built on it are false, whatever the other settings say.
        /// </summary>
        public bool EnableAllowAppsToAccessYourMicrophoneToggleSwitch
        {
            get { return EnablePrivacySettingsToggleSwitches && MicrophoneAccessForThisDevice; }
        }
        public bool EnableAllowAppToUseMicrophoneToggleSwitch
        {
            get { return EnableAllowAppsToAccessYourMicrophoneToggleSwitch && AllowAppsToAccessYourMicrophone; }
        }
        /// <summary>
        /// Uses the same condition as the app-level microphone switch, so both become enabled
        /// together.
        /// </summary>
        public bool EnableAllowAppsToUseVoiceActivationToggleSwitch
        {
            get { return EnableAllowAppsToAccessYourMicrophoneToggleSwitch && AllowAppsToAccessYourMicrophone; }
        }
        public bool EnableAllowAppsToUseVoiceActivationWhenDeviceIsLockedToggleSwitch
        {
            get { return EnableAllowAppsToUseVoiceActivationToggleSwitch && AllowAppsToUseVoiceActivation; }
        }
        /// <summary>
        /// Requires the locked-device switch to be enabled and the app to be allowed to use the
        /// microphone. The ordering of this chain is therefore not the visual order of the
        /// properties.
        /// </summary>
        public bool EnableVoiceActivationToggleSwitch
        {
            get { return EnableAllowAppsToUseVoiceActivationWhenDeviceIsLockedToggleSwitch && AllowAppToUseMicrophone; }
        }
        /// <summary>
        /// For example, with device access, app access, voice activation for apps, locked-device
        /// activation for apps, app microphone use and VoiceActivation all true, this is true.
        /// Turning VoiceActivation off makes it false while EnableVoiceActivationToggleSwitch stays
        /// true.
        /// </summary>
        public bool EnableVoiceActivationWhenDeviceIsLockedToggleSwitch
        {
            get { return EnableVoiceActivationToggleSwitch && VoiceActivation && AllowAppsToUseVoiceActivationWhenDeviceIsLocked; }
        }

        private readonly IConversationalAgentBackgroundTaskRegisterService _backgroundTaskRegisterService;
        private readonly IPrivacySettingsHandler _privacySettingsHandler;
        /// <summary>
        /// These seven fields hold the values last read by the polling loop. They all start false,
        /// so any setting that is on triggers a notification on the first read.
        /// </summary>
        private bool _microphoneAccessForThisDevice;
        private bool _allowAppsToAccessYourMicrophone;
        private bool _allowAppToUseMicrophone;
        private bool _allowAppsToUseVoiceActivation;
        private bool _allowAppsToUseVoiceActivationWhenDeviceIsLocked;
        private bool _voiceActivation;
        private bool _voiceActivationWhenDeviceIsLocked;
        private bool _enablePrivacySettingsToggleSwitches;

        public PrivacySettingsViewModel(
             IConversationalAgentBackgroundTaskRegisterService backgroundTaskRegisterService,
             IPrivacySettingsHandler privacySettingsHandler,
             ITaskService taskService,
             ILoggerService loggerService,
             IApplicationStatusService applicationStatusService)
             : base(loggerService, applicationStatusService, taskService)
        {
            _backgroundTaskRegisterService = backgroundTaskRegisterService;
            _privacySettingsHandler = privacySettingsHandler;

            prepareCommands();

            // Not awaited: the constructor returns at the loop's first real await, and the loop
            // keeps running for the lifetime of the object.
            updateLoopAsync();
        }
        protected override void onPropertyChanged(string propertyName)
        {
            base.onPropertyChanged(propertyName);
            // Forwards every notification, including the empty-name refreshes from polling, to
            // OneOfPropertiesChanged.
            OneOfPropertiesChanged?.Invoke(this, EventArgs.Empty);
        }

        private void prepareCommands()
        {
            // Sets all seven settings in order through their setters, which skip any value whose
            // cached copy is already true. Because the cached fields do not change until the next
            // poll, none of these calls is held back by the Enable* chain.
            GiveAllAccesses = createCommand("Give all accesses", () =>
            {
                MicrophoneAccessForThisDevice = true;
                AllowAppsToAccessYourMicrophone = true;
                AllowAppToUseMicrophone = true;
                AllowAppsToUseVoiceActivation = true;
                AllowAppsToUseVoiceActivationWhenDeviceIsLocked = true;
                VoiceActivation = true;
                VoiceActivationWhenDeviceIsLocked = true;
            });
        }
        private async Task updateLoopAsync()
        {
            try
            {
                // Initial values are loaded only after main page creation finishes. The UI flags
                // are raised only after that load, so the switches never show the default false
                // values as real settings.
                await waitForMainPageCreatingFinishAsync();
                await initialPrivacySettingsValueSetAsync();
                // The UI flag comes first because the private setter compares against a getter
                // that also checks IsUIEnabled.
                IsUIEnabled = true;
				EnablePrivacySettingsToggleSwitches = true;
            }
            catch (Exception ex)
            {
                _loggerService.Log($"Exception during preparing PrivacySettingsViewModel : {ex}", MessageSeverity.Error);
            }
            try
            {
                while (true)
                {
                    // Each round takes at least 200 ms, or as long as the slowest of the seven
                    // reads. The first exception from any read ends the loop for good, after one
                    // log entry.
                    await Task.WhenAll(
                        _taskService.Delay(200),
                        updateMicrophoneAccessForThisDeviceStatusAsync(),
                        updateAllowAppsToAccessYourMicrophoneStatusAsync(),
                        updateAllowAppToUseMicrophoneStatusAsync(),
                        updateAllowAppsToUseVoiceActivationStatusAsync(),
                        updateAllowAppsToUseVoiceActivationWhenDeviceIsLockedStatusAsync(),
                        updateVoiceActivationStatusAsync(),
                        updateVoiceActivationWhenDeviceIsLockedStatus());
                }
            }
            catch (Exception ex)
            {
                _loggerService.Log($"Exception during PrivacySettingsViewModel updating loop:{ex}", MessageSeverity.Error);
            }
        }
        /// <summary>
        /// Runs the same seven reads the loop uses, concurrently, and completes when all of them
        /// finish.
        /// </summary>
        private Task initialPrivacySettingsValueSetAsync()
        {
            return Task.WhenAll(
                updateMicrophoneAccessForThisDeviceStatusAsync(),
                updateAllowAppsToAccessYourMicrophoneStatusAsync(),
                updateAllowAppToUseMicrophoneStatusAsync(),
                updateAllowAppsToUseVoiceActivationStatusAsync(),
                updateAllowAppsToUseVoiceActivationWhenDeviceIsLockedStatusAsync(),
                updateVoiceActivationStatusAsync(),
                updateVoiceActivationWhenDeviceIsLockedStatus());
        }
        private async Task updateMicrophoneAccessForThisDeviceStatusAsync()
        {
            // Saves the old value so that a notification and a debug line are produced only when a
            // read actually changes the setting. The same pattern repeats in the six update
            // methods below.
            bool microphoneAccessForThisDevice = _microphoneAccessForThisDevice;
            _microphoneAccessForThisDevice = await _privacySettingsHandler.MicrophoneAccessForThisDeviceGetAsync();
            if (_microphoneAccessForThisDevice != microphoneAccessForThisDevice)
            {
                // The empty name refreshes every binding, because this value feeds several Enable*
                // properties as well as its own.
                onPropertyChanged(string.Empty);
                logDebug($"\"Microphone access to this device\" is now {transformBoolToAllowedOrDenied(MicrophoneAccessForThisDevice)}");
            }
        }
        private async Task updateAllowAppsToAccessYourMicrophoneStatusAsync()
        {
            bool allowAppsToAccessYourMicrophone = _allowAppsToAccessYourMicrophone;
            // Turning this off, for example, disables every switch downstream in the Enable* chain
            // at the next refresh.
            _allowAppsToAccessYourMicrophone = await _privacySettingsHandler.AllowAppsToAccessYourMicrophoneGetAsync();
            if (_allowAppsToAccessYourMicrophone != allowAppsToAccessYourMicrophone)
            {
                onPropertyChanged(string.Empty);
                logDebug($"\"Allow apps access to your microphone\" is now {transformBoolToAllowedOrDenied(AllowAppsToAccessYourMicrophone)}");
            }
        }
        private async Task updateAllowAppToUseMicrophoneStatusAsync()
        {
            bool allowAppToUseMicrophone = _allowAppToUseMicrophone;
            // This value gates EnableVoiceActivationToggleSwitch and everything that depends on
            // it.
            _allowAppToUseMicrophone = await _privacySettingsHandler.AllowAppToUseMicrophoneGetAsync();
            if (_allowAppToUseMicrophone != allowAppToUseMicrophone)
            {
                onPropertyChanged(string.Empty);
                logDebug($"Application microphone access is now {transformBoolToAllowedOrDenied(AllowAppToUseMicrophone)}");
            }
        }
        private async Task updateAllowAppsToUseVoiceActivationStatusAsync()
        {
            bool allowAppsToUseVoiceActivation = _allowAppsToUseVoiceActivation;
            // Feeds EnableAllowAppsToUseVoiceActivationWhenDeviceIsLockedToggleSwitch.
            _allowAppsToUseVoiceActivation = await _privacySettingsHandler.AllowAppsToUseVoiceActivationGetAsync();
            if (_allowAppsToUseVoiceActivation != allowAppsToUseVoiceActivation)
            {
                onPropertyChanged(string.Empty);
                logDebug($"\"Allow apps to use voice activation\" is now {transformBoolToAllowedOrDenied(AllowAppsToUseVoiceActivation)}");
            }
        }
        private async Task updateAllowAppsToUseVoiceActivationWhenDeviceIsLockedStatusAsync()
        {
            bool allowAppsToUseVoiceActivationWhenDeviceIsLocked = _allowAppsToUseVoiceActivationWhenDeviceIsLocked;
            // This value is required by EnableVoiceActivationWhenDeviceIsLockedToggleSwitch.
            _allowAppsToUseVoiceActivationWhenDeviceIsLocked = await _privacySettingsHandler.AllowAppsToUseVoiceActivationWhenDeviceIsLockedGetAsync();
            if (_allowAppsToUseVoiceActivationWhenDeviceIsLocked != allowAppsToUseVoiceActivationWhenDeviceIsLocked)
            {
                onPropertyChanged(string.Empty);
                logDebug($"\"Allow apps to use voice activation when device is locked\" is now {transformBoolToAllowedOrDenied(AllowAppsToUseVoiceActivationWhenDeviceIsLocked)}");
            }
        }
        private async Task updateVoiceActivationStatusAsync()
        {
            bool voiceActivation = _voiceActivation;
            // This value is required by EnableVoiceActivationWhenDeviceIsLockedToggleSwitch.
            _voiceActivation = await _privacySettingsHandler.VoiceActivationGetAsync();
            if (_voiceActivation != voiceActivation)
            {
                onPropertyChanged(string.Empty);
                logDebug($"Application voice activation access is now {transformBoolToAllowedOrDenied(VoiceActivation)}");
            }
        }
        private async Task updateVoiceActivationWhenDeviceIsLockedStatus()
        {
            bool voiceActivationWhenDeviceIsLocked = _voiceActivationWhenDeviceIsLocked;
            // No Enable* property reads this value; it only drives its own binding and the debug
            // log.
            _voiceActivationWhenDeviceIsLocked = await _privacySettingsHandler.VoiceActivationWhenDeviceIsLockedGetAsync();
            if (_voiceActivationWhenDeviceIsLocked != voiceActivationWhenDeviceIsLocked)
            {
                onPropertyChanged(string.Empty);
                logDebug($"Application voice activation access when device is locked is now {transformBoolToAllowedOrDenied(VoiceActivationWhenDeviceIsLocked)}");
            }
        }
        /// <summary>
        /// Turns a setting into the word used in the debug log lines: true becomes "allowed" and
        /// false becomes "denied".
        /// </summary>
        private string transformBoolToAllowedOrDenied(bool access)
        {
            return access ? "allowed" : "denied";
        }
    }
}
