/*
 * Binds detection-flow options to the shared app settings context. Each property reads and writes
 * straight through to that context, so no values are cached here and the stored settings stay the
 * single source. Setters of the simple values raise no notification when the value is unchanged.
 * Header text and visibility are derived from the listening and speaking settings. The UI is
 * enabled only after the main page finishes being created.
 */
using MvaAppApiShared.Settings;
using MvaAppShared;
using MvaAppShared.Logging;
using MvaUwpApplication.Services;
using System;
using System.Threading.Tasks;
using Windows.UI.Xaml;

namespace MvaUwpApplication.ViewModels
{
    public class DetectionFlowViewModel : ViewModelBase, IDetectionFlowViewModel
    {
        /// <summary>
        /// Shared settings store; every bindable property below is a pass-through to it.
        /// </summary>
        private readonly IAppSettingsContext _appSettingsContext;

        public DetectionFlowViewModel(ILoggerService loggerService, IAppSettingsContext appSettingsContext, IApplicationStatusService applicationStatusService, ITaskService taskService)
            : base(loggerService, applicationStatusService, taskService)
        {
            _appSettingsContext = appSettingsContext;
            // The returned task is not awaited, so the constructor returns immediately and
            // IsUIEnabled becomes true later, once the main page has finished being created.
            updateUI();
        }

        public bool RequestForegroundActivation
        {
            get => _appSettingsContext.RequestForegroundActivation;
            set
            {
                // Compares against the currently stored value, so setting the same value again
                // raises no change notification.
                if (value != RequestForegroundActivation)
                {
                    _appSettingsContext.RequestForegroundActivation = value;
                    onPropertyChanged(nameof(RequestForegroundActivation));
                }
            }
        }

        public bool SaveAudioFile
        {
            get => _appSettingsContext.SaveAudioFile;
            set
            {
                if (value != SaveAudioFile)
                {
                    _appSettingsContext.SaveAudioFile = value;
                    onPropertyChanged(nameof(SaveAudioFile));
                }
            }
        }

        public bool PlaySound
        {
            get => _appSettingsContext.PlaySound;
            set
            {
                if (value != PlaySound)
                {
                    _appSettingsContext.PlaySound = value;
                    onPropertyChanged(nameof(PlaySound));
                }
            }
        }

        public bool SetListening
        {
            get => _appSettingsContext.SetListening;
            set
            {
                if (value != SetListening)
                {
                    _appSettingsContext.SetListening = value;
                    // An empty property name tells bindings that every property changed.
                    // SetListeningHeader and ListeningTimeInSecondsVisibility are computed from
                    // this value and raise no notifications of their own, so they need this
                    // refresh.
                    onPropertyChanged(string.Empty);
                }
            }
        }

        public uint ListeningTimeInSeconds
        {
            get => _appSettingsContext.ListeningTimeInSeconds;
            set
            {
                if (value != ListeningTimeInSeconds)
                {
                    _appSettingsContext.ListeningTimeInSeconds = value;
                    // Refreshes all bindings so the listening header picks up the new seconds
                    // count.
                    onPropertyChanged(string.Empty);
                }
            }
        }

        public bool SetSpeaking
        {
            get => _appSettingsContext.SetSpeaking;
            set
            {
                if (value != SetSpeaking)
                {
                    _appSettingsContext.SetSpeaking = value;
                    onPropertyChanged(string.Empty);
                }
            }
        }

        public uint SpeakingTimeInSeconds
        {
            get => _appSettingsContext.SpeakingTimeInSeconds;
            set
            {
                if (value != SpeakingTimeInSeconds)
                {
                    _appSettingsContext.SpeakingTimeInSeconds = value;
                    onPropertyChanged(string.Empty);
                }
            }
        }

        public DetectionFlowSettings DetectionFlowSettings
        {
            get => _appSettingsContext.DetectionFlowSettings;
            set
            {
                // A null is logged as an error and ignored, leaving the previous settings in
                // place; there is no equality check, so any non-null assignment refreshes all
                // bindings.
                if (value == null)
                {
                    _loggerService.Log("DetectionFlowSettings value cannot be null", MessageSeverity.Error);
                    return;
                }
                _appSettingsContext.DetectionFlowSettings = value;
                onPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// For example, with SetListening true and 30 seconds this yields "Set agent state to
        /// listening for 30 seconds"; with SetListening false the time part is dropped.
        /// </summary>
        public string SetListeningHeader => $"Set agent state to listening{(SetListening ? $" for {ListeningTimeInSeconds} seconds" : string.Empty)}";

        public string SetSpeakingHeader => $"Set agent state to speaking{(SetSpeaking ? $" for {SpeakingTimeInSeconds} seconds" : string.Empty)}";

        /// <summary>
        /// Collapsed hides the seconds input entirely, so it takes no layout space while listening
        /// is off.
        /// </summary>
        public Visibility ListeningTimeInSecondsVisibility => SetListening ? Visibility.Visible : Visibility.Collapsed;
        public Visibility SpeakingTimeInSecondsVisibility => SetSpeaking ? Visibility.Visible : Visibility.Collapsed;

        private async Task updateUI()
        {
            // The UI stays disabled until this wait completes, so controls cannot be used while
            // the main page is still being built.
            await waitForMainPageCreatingFinishAsync();
            IsUIEnabled = true;
        }
    }
}
