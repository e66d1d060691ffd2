/*
 * Builds the state of a status panel for the voice agent. StatusCode runs an ordered list of
 * checks over the session, the keyword model, the privacy settings and the AAR flags, and returns
 * the first failure; every text and colour is derived from that result. The constructor subscribes
 * to privacy changes and starts updateValuesTask without awaiting it. That task fetches the AAR
 * flags and the keyword model from the extension app once, then polls the flags and the session
 * handler every 200 ms for good. Each private setter raises a change with an empty name only when
 * its value actually differs.
 */
using MvaAppApiShared;
using MvaAppApiShared.Extensions;
using MvaAppApiShared.Services;
using MvaAppApiShared.Settings;
using MvaAppShared;
using MvaAppShared.AppService;
using MvaAppShared.Logging;
using MvaAppWinSdkShared.Context;
using MvaUwpApplication.ConversationalAgent;
using MvaUwpApplication.Services;
using MvaUwpApplication.Services.Communication;
using System;
using System.Threading.Tasks;
using Windows.ApplicationModel.ConversationalAgent;
using Windows.UI;
using Windows.UI.Xaml.Media;

namespace MvaUwpApplication.ViewModels
{
    /// <summary>
    /// Most public members are read-only projections of the private backing state below, so
    /// bindings stay in step with a single change notification.
    /// </summary>
    public class MvaStatusViewModel : ViewModelBase, IMvaStatusViewModel
    {
        private readonly IKeywordActivationModelHelper _keywordActivationModelHelper;
        private readonly IPrivacySettingsViewModel _privacySettingsViewModel;
        private readonly IAppSettingsContext _appSettingsContext;
        private readonly IUwpToExtensionCommunicationService _uwpToExtensionAppCommunicationService;
        private readonly IConversationalAgentSessionHandler _conversationalAgentSessionHandler;
        private readonly IStatusContext _statusContext;

        /// <summary>
        /// Null until the first poll copies AgentState from the session handler; while the session
        /// is active, null shows as UNKNOWN in red.
        /// </summary>
        private ConversationalAgentState? _agentStateValue;
        /// <summary>
        /// A latch that is set when the AAR service status goes from not running to running and is
        /// never cleared, so _isRestartRequired stays true for the rest of the run.
        /// </summary>
        private bool _aarServiceStateChanged;
        private bool _aarConfigForcedStateChanged;
        private bool _isSessionDisposedValue;
        private bool _cannotCreateConversationalAgentSessionValue;
        /// <summary>
        /// Both AAR flags start true, so neither blocks StatusCode before the first poll. A first
        /// poll that reports false does not set a latch, because only a false-to-true change does.
        /// </summary>
        private bool _isAarConfigForcedValue = true;
        private bool _isAarServiceRunningValue = true;

        public MvaStatusViewModel(
            ILoggerService loggerService,
            IApplicationStatusService applicationStatusService,
            ITaskService taskService,
            IKeywordActivationModelHelper keywordActivationModelHelper,
            IAppSettingsContext appSettingsContext,
            IPrivacySettingsViewModel privacySettingsViewModel,
            IUwpToExtensionCommunicationService uwpToExtensionAppCommunicationService,
            IConversationalAgentSessionHandler conversationalAgentSessionHandler,
            IStatusContext statusContext)
            : base(loggerService, applicationStatusService, taskService)
        {
            _keywordActivationModelHelper = keywordActivationModelHelper;
            _appSettingsContext = appSettingsContext;
            _privacySettingsViewModel = privacySettingsViewModel;
            _uwpToExtensionAppCommunicationService = uwpToExtensionAppCommunicationService;
            _conversationalAgentSessionHandler = conversationalAgentSessionHandler;
            _statusContext = statusContext;

            // Privacy settings feed most of the StatusCode checks, so any change there refreshes
            // every derived text and colour here.
            _privacySettingsViewModel.OneOfPropertiesChanged += privacySettingsViewModel_OneOfPropertiesChanged;

            // Fire-and-forget: the returned task is not awaited, and its exceptions are caught and
            // logged inside it.
            updateValuesTask();
        }

        private void privacySettingsViewModel_OneOfPropertiesChanged(object sender, EventArgs e)
        {
            // An empty property name is the INotifyPropertyChanged convention for "all
            // properties". It is used here because the status, the texts and the colours all
            // depend on the privacy values.
            onPropertyChanged(string.Empty);
        }

        /// <summary>
        /// The checks run in a fixed order and the first failing one wins. For example, if no
        /// session can be created and the microphone is also off, only Fail_CannotCreateSession is
        /// reported.
        /// </summary>
        public MvaStatusCode StatusCode
        {
            get
            {
                if (_cannotCreateConversationalAgentSession)
                {
                    return MvaStatusCode.Fail_CannotCreateSession;
                }

                // This is the same validity check the Model*Text properties use, so the status and
                // the model texts always agree on whether the model is usable.
                if (_keywordActivationModelHelper.IsKeywordActivationModelInvalid(KeywordActivationModel))
                {
                    return MvaStatusCode.Fail_NoOrInvalidKeywordActivationModel;
                }

                if (!_privacySettingsViewModel.MicrophoneAccessForThisDevice)
                {
                    return MvaStatusCode.Fail_MicrophoneAccessForThisDevice;
                }

                if (!_privacySettingsViewModel.AllowAppsToAccessYourMicrophone)
                {
                    return MvaStatusCode.Fail_AllowAppsToAccessYourMicrophone;
                }

                if (!_privacySettingsViewModel.AllowAppToUseMicrophone)
                {
                    return MvaStatusCode.Fail_AllowAppToUseMicrophone;
                }

                if (!_privacySettingsViewModel.AllowAppsToUseVoiceActivation)
                {
                    return MvaStatusCode.Fail_AllowAppsToUseVoiceActivation;
                }

                if (!_privacySettingsViewModel.VoiceActivation)
                {
                    return MvaStatusCode.Fail_DetectWhenDeviceIsLocked;
                }

                if (!_privacySettingsViewModel.RegisterBackgroundTask)
                {
                    return MvaStatusCode.Fail_AmbientRecognitionEnabled;
                }

                // Additional status for mva only
                if (!_isAarConfigForced)
                {
                    return MvaStatusCode.Fail_AarConfigForced;
                }

                if (!_isAarServiceRunning)
                {
                    return MvaStatusCode.Fail_AarServiceRunning;
                }

                // The restart check comes last, so Warning_RestartRequired appears only when every
                // failure check above passes.
                if (_isRestartRequired)
                {
                    // This status is always shown after the other problems are fixed
                    // but it cannot be fixed but restart the application
                    return MvaStatusCode.Warning_RestartRequired;
                }

                return MvaStatusCode.Ok;
            }
        }

        public string MvaStatusCodeText 
        { 
            get
            {
                // The GUI counts as ready only when both this view model and the privacy view
                // model have enabled their UI; see _isGuiReady.
                if (!_isGuiReady)
                {
                    return "Loading...";
                }

                return StatusCode.GetUserFriendlyText();
            }
        }
        public Brush MvaStatusColor
        {
            get
            {
                // The status colour is chosen before readiness is checked, so an Ok or restart
                // status shows green or orange even while the text still reads Loading.
                switch (StatusCode)
                {
                    case MvaStatusCode.Ok:
                        return new SolidColorBrush(Colors.Green);
                    case MvaStatusCode.Warning_RestartRequired:
                        return new SolidColorBrush(Colors.Orange);
                    default:
                        break;
                }

                // Blue marks any failure status seen before the GUI is ready; after that, failures
                // are red.
                if (!_isGuiReady)
                {
                    return new SolidColorBrush(Colors.Blue);
                }

                return new SolidColorBrush(Colors.Red);
            }
        }

        public Brush AgentStateColor
        {
            get
            {
                // A session that is not active is the normal idle case. Black "Waiting for phrase"
                // means the status is Ok or a restart warning; anything else gives red FAIL.
                if (_isSessionDisposed)
                {
                    if (_isAgentStateReadyForPhrase)
                    {
                        return new SolidColorBrush(Colors.Black);
                    }
                    else
                    {
                        return new SolidColorBrush(Colors.Red);
                    }
                }
                else
                {
                    // While a session is active, the colour only tells whether an agent state has
                    // been read yet.
                    if (_agentState == null)
                    {
                        return new SolidColorBrush(Colors.Red);
                    }
                    else
                    {
                        return new SolidColorBrush(Colors.Blue);
                    }

                }
            }
        }

        public string AgentStateText
        {
            get
            {
                if (_isSessionDisposed)
                {
                    if (_isAgentStateReadyForPhrase)
                    {
                        return "Waiting for phrase";
                    }
                    else
                    {
                        return "FAIL";
                    }
                }
                else
                {
                    if (_agentState == null)
                    {
                        return "UNKNOWN";
                    }
                    else
                    {
                        return _agentState.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// This property evaluates StatusCode, so it repeats the whole chain of checks each time it
        /// is read.
        /// </summary>
        private bool _isAgentStateReadyForPhrase
        {
            get
            {
                return StatusCode == MvaStatusCode.Ok ||
                    StatusCode == MvaStatusCode.Warning_RestartRequired;
            }
        }

        /// <summary>
        /// The backing value is written by updateIsAarConfigForcedAsync on every poll, but it
        /// notifies only on change.
        /// </summary>
        private bool _isAarConfigForced
        {
            get { return _isAarConfigForcedValue; }
            set
            {
                if (_isAarConfigForcedValue != value)
                {
                    // This tests the old value before the assignment. Trace: polls of false,
                    // false, true leave the value unchanged on the second poll and then set
                    // _aarConfigForcedStateChanged on the third.
                    if (!_isAarConfigForcedValue)
                    {
                        _aarConfigForcedStateChanged = true;
                    }

                    _isAarConfigForcedValue = value;
                    onPropertyChanged(string.Empty);
                }
            }
        }
        public string IsAarConfigForcedText
        {
            get
            {
                if (!_isAarConfigForced)
                {
                    return "Not in use";
                }

                return "In use";
            }
        }
        public Brush IsAarConfigForcedColor
        {
            get
            {
                if (!_isAarConfigForced)
                {
                    return new SolidColorBrush(Colors.Red);
                }

                return new SolidColorBrush(Colors.Black);
            }
        }
        /// <summary>
        /// This follows the same pattern as _isAarConfigForced, with its own latch
        /// _aarServiceStateChanged.
        /// </summary>
        private bool _isAarServiceRunning
        {
            get { return _isAarServiceRunningValue; }
            set
            {
                if (_isAarServiceRunningValue != value)
                {
                    // The latch is set only when the old value is false, which means the service
                    // has just started after being reported as not running.
                    if (!_isAarServiceRunningValue)
                    {
                        _aarServiceStateChanged = true;
                    }

                    _isAarServiceRunningValue = value;
                    onPropertyChanged(string.Empty);
                }
            }
        }
        public string IsAarServiceRunningText
        {
            get
            {
                if (!_isAarServiceRunning)
                {
                    return "Not running";
                }

                return "Running";
            }
        }
        public Brush IsAarServiceRunningColor
        {
            get
            {
                if (!_isAarServiceRunning)
                {
                    return new SolidColorBrush(Colors.Red);
                }

                return new SolidColorBrush(Colors.Black);
            }
        }

        /// <summary>
        /// The model is stored in the app settings context rather than in a field, so the getter
        /// always reflects whatever that context holds.
        /// </summary>
        public KeywordActivationModel KeywordActivationModel 
        {
            get
            {
                return _appSettingsContext.KeywordActivationModel;
            }
            private set
            {
                // Comparing through the helper skips the settings write and the notification when
                // the fetched model equals the stored one.
                if (!_keywordActivationModelHelper.AreEqual(this.KeywordActivationModel, value))
                {
                    _appSettingsContext.KeywordActivationModel = value;
                    // The status and the model's texts and colour depend on it too.
                    onPropertyChanged(string.Empty);
                }
            }
        }
        public string ModelNameText
        {
            get
            {
                // When the helper deems the model invalid, this placeholder is returned and none
                // of the model's own members are read.
                if (_keywordActivationModelHelper.IsKeywordActivationModelInvalid(KeywordActivationModel))
                {
                    return "Not set or invalid";
                }

                return KeywordActivationModel.DisplayName;
            }
        }
        public string ModelGuidText
        {
            get
            {
                if (_keywordActivationModelHelper.IsKeywordActivationModelInvalid(KeywordActivationModel))
                {
                    return "Not set or invalid";
                }

                return KeywordActivationModel.Guid;
            }
        }
        public string ModelLcidText
        {
            get
            {
                if (_keywordActivationModelHelper.IsKeywordActivationModelInvalid(KeywordActivationModel))
                {
                    return "Not set or invalid";
                }

                return KeywordActivationModel.CultureInfo.DisplayName;
            }
        }

        /// <summary>
        /// Written only from updateAgentStateAsync, once per poll.
        /// </summary>
        private Windows.ApplicationModel.ConversationalAgent.ConversationalAgentState? _agentState
        {
            get { return _agentStateValue; }
            set
            {
                if (_agentStateValue != value)
                {
                    _agentStateValue = value;
                    onPropertyChanged(string.Empty);
                }
            }
        }
        /// <summary>
        /// This holds the negation of the handler's IsSessionActive. It starts false, so an active
        /// session is assumed until the first poll.
        /// </summary>
        private bool _isSessionDisposed
        {
            get { return _isSessionDisposedValue; }
            set
            {
                if (_isSessionDisposedValue != value)
                {
                    _isSessionDisposedValue = value;
                    onPropertyChanged(string.Empty);
                }
            }
        }

        /// <summary>
        /// Mirrors the handler's FailedToCreateSession; when true, it overrides every other status
        /// check.
        /// </summary>
        private bool _cannotCreateConversationalAgentSession
        {
            get { return _cannotCreateConversationalAgentSessionValue; }
            set
            {
                if (_cannotCreateConversationalAgentSessionValue != value)
                {
                    _cannotCreateConversationalAgentSessionValue = value;
                    onPropertyChanged(string.Empty);
                }
            }
        }

        /// <summary>
        /// True once either AAR latch has fired. Since the latches are never cleared, the warning
        /// persists until the application restarts.
        /// </summary>
        private bool _isRestartRequired => 
            _aarServiceStateChanged ||
            _aarConfigForcedStateChanged;

        /// <summary>
        /// IsUIEnabled is set to true in updateValuesTask only after the main page has been
        /// created.
        /// </summary>
        private bool _isGuiReady => 
            IsUIEnabled && _privacySettingsViewModel.IsUIEnabled;


        /// <summary>
        /// The method has two phases with separate try blocks. A failure while preparing is logged,
        /// and polling still starts. A failure inside the loop ends all polling for good.
        /// </summary>
        private async Task updateValuesTask()
        {
            try
            {
                await waitForMainPageCreatingFinishAsync();
                IsUIEnabled = true;

                // The three initial fetches run concurrently, and Task.WhenAll rethrows the first
                // failure into the catch below.
                await Task.WhenAll(
                    updateIsAarConfigForcedAsync(),
                    updateIsAarServiceRunningAsync(),
                    updateKeywordActivationModel());

                // Outside detection, a session is obtained and released straight away. Polling
                // then reads the handler's FailedToCreateSession and IsSessionActive.
                if (!_statusContext.IsAppDuringDetection)
                {
                    await _conversationalAgentSessionHandler.GetSessionAsync();
                    _conversationalAgentSessionHandler.DisposeSession();
                }
            }
            catch (Exception ex)
            {
                _loggerService.Log($"Exception during {nameof(MvaStatusViewModel)} prepare: {ex}", MessageSeverity.Error);
            }

            try
            {
                // The loop has no exit condition; it ends only when an exception reaches the
                // catch.
                do
                {
                    // Each pass lasts at least 200 ms, or as long as the slowest request if that
                    // takes longer. The keyword model is not refreshed here and is fetched only
                    // once.
                    await Task.WhenAll(
                        _taskService.Delay(200),
                        updateIsAarConfigForcedAsync(),
                        updateIsAarServiceRunningAsync(),
                        updateAgentStateAsync());
                } while (true);
            }
            catch (Exception ex)
            {
                // After this, none of the polled values change again.
                _loggerService.Log($"Exception during {nameof(MvaStatusViewModel)} update loop: {ex}", MessageSeverity.Error);
            }
        }

        /// <summary>
        /// The extension app's reply is routed through the KeywordActivationModel setter, which
        /// writes it to the settings context only when it differs.
        /// </summary>
        private async Task updateKeywordActivationModel()
        {
            KeywordActivationModel = await _uwpToExtensionAppCommunicationService.SendRequestAsync<KeywordActivationModel>(
                UwpToNetFrameworkActions.GetApplicationConfiguration);
        }

        /// <summary>
        /// Going through the property setter applies the change check and the restart latch.
        /// </summary>
        private async Task updateIsAarConfigForcedAsync()
        {
            _isAarConfigForced = await _uwpToExtensionAppCommunicationService.SendRequestAsync<bool>(
                UwpToNetFrameworkActions.UseAarConfiguration);
        }
        private async Task updateIsAarServiceRunningAsync()
        {
            _isAarServiceRunning = await _uwpToExtensionAppCommunicationService.SendRequestAsync<bool>(
                UwpToNetFrameworkActions.GetAarServiceStatus);
        }
        /// <summary>
        /// The three handler values are copied on a thread-pool thread. Each setter notifies only
        /// on change, so steady polls raise no notifications.
        /// </summary>
        private Task updateAgentStateAsync()
        {
            return Task.Run(() =>
            {
                _agentState = _conversationalAgentSessionHandler.AgentState;
                _cannotCreateConversationalAgentSession = _conversationalAgentSessionHandler.FailedToCreateSession;
                _isSessionDisposed = !_conversationalAgentSessionHandler.IsSessionActive;
            });
        }
    }
}
