using MvaAppApiShared.Settings;
using MvaAppWinSdkShared.Context;
using Newtonsoft.Json;

namespace MvaUwpApplication.Services
{
    /// <summary>
    /// Presents keys and methods to access settings values.
    /// </summary>
    public class AppSettingsContext : IAppSettingsContext
    {
        private readonly ILocalSettingsHandler _localSettingsHandler;

        private const uint DEFAULT_LISTENING_AND_SPEAKING_TIME_SECONDS = 1;

        public AppSettingsContext(ILocalSettingsHandler localSettingsHandler)
        {
            _localSettingsHandler = localSettingsHandler;
        }

        /// <summary>
        /// Gets or sets <see cref="KeywordActivationModel"/> object containing information about keyword activation preferences
        /// </summary>
        public KeywordActivationModel KeywordActivationModel
        {
            get
            {
                // The model is stored as a JSON string under "KeywordActivationModel".
                string keywordActivationModelAsString = _localSettingsHandler.GetValue<string>(AppSettingsNames.KeywordActivationModel);

                try
                {
                    // A missing or empty value and malformed JSON both yield null, so callers must
                    // handle null rather than an exception.
                    return string.IsNullOrEmpty(keywordActivationModelAsString) ?
                        null : JsonConvert.DeserializeObject<KeywordActivationModel>(keywordActivationModelAsString);
                }
                catch
                {
                    return null;
                }
            }
            set
            {
                // Null is ignored, so assigning null never clears the stored model.
                if (value != null)
                {
                    _localSettingsHandler.SetValue<string>(AppSettingsNames.KeywordActivationModel, JsonConvert.SerializeObject(value));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether application should request foreground activation after keyword spotter detection
        /// </summary>
        public bool RequestForegroundActivation
        {
            get { return _localSettingsHandler.GetValue<bool>(AppSettingsNames.RequestForegroundActivation); }
            set { _localSettingsHandler.SetValue<bool>(AppSettingsNames.RequestForegroundActivation, value); }
        }

        /// <summary>
        /// Gets or sets whether audio file should be saved after keyword spotter detected a keyword
        /// </summary>
        public bool SaveAudioFile
        {
            get { return _localSettingsHandler.GetValue<bool>(AppSettingsNames.SaveAudioFile); }
            set { _localSettingsHandler.SetValue<bool>(AppSettingsNames.SaveAudioFile, value); }
        }

        /// <summary>
        /// Gets or sets whether sound should be player after keyword spotter detected a keyword
        /// </summary>
        public bool PlaySound
        {
            get { return _localSettingsHandler.GetValue<bool>(AppSettingsNames.PlaySound); }
            set { _localSettingsHandler.SetValue<bool>(AppSettingsNames.PlaySound, value); }
        }

        /// <summary>
        /// Gets or sets whether application should start listening after activation
        /// </summary>
        public bool SetListening
        {
            get { return _localSettingsHandler.GetValue<bool>(AppSettingsNames.SetListening); }
            set { _localSettingsHandler.SetValue<bool>(AppSettingsNames.SetListening, value); }
        }

        /// <summary>
        /// Gets or sets time interval in seconds indicating for how long application should listen, after external detected keyword event occurs. Use 0 to use default value.
        /// </summary>
        public uint ListeningTimeInSeconds
        {
            // When nothing is stored, the default of 1 second is returned.
            get { return _localSettingsHandler.GetValue(AppSettingsNames.ListeningTimeInSeconds, DEFAULT_LISTENING_AND_SPEAKING_TIME_SECONDS); }
            set { _localSettingsHandler.SetValue<uint>(AppSettingsNames.ListeningTimeInSeconds, value); }
        }

        /// <summary>
        /// Gets or sets whether application should start speaking after activation
        /// </summary>
        public bool SetSpeaking
        {
            get { return _localSettingsHandler.GetValue<bool>(AppSettingsNames.SetSpeaking); }
            set { _localSettingsHandler.SetValue<bool>(AppSettingsNames.SetSpeaking, value); }
        }

        /// <summary>
        /// Gets or sets delay in seconds indicating waiting time before speaking starts. Use 0 to use default value.
        /// </summary>
        public uint SpeakingTimeInSeconds
        {
            // Shares the same 1-second default as ListeningTimeInSeconds.
            get { return _localSettingsHandler.GetValue(AppSettingsNames.SpeakingTimeInSeconds, DEFAULT_LISTENING_AND_SPEAKING_TIME_SECONDS); }
            set { _localSettingsHandler.SetValue<uint>(AppSettingsNames.SpeakingTimeInSeconds, value); }
        }

        /// <summary>
        /// Gets or sets <see cref="DetectionFlowSettings"/> object containing information about detection flow settings
        /// </summary>
        public DetectionFlowSettings DetectionFlowSettings
        {
            // Builds a new snapshot from the individual stored keys on every read; changing the
            // returned object does not change the stored settings until it is assigned back.
            get
            {
                return new DetectionFlowSettings
                {
                    SaveAudioFile = SaveAudioFile,
                    PlaySound = PlaySound,
                    SetListening = SetListening,
                    ListeningTimeInSeconds = ListeningTimeInSeconds,
                    SetSpeaking = SetSpeaking,
                    SpeakingTimeInSeconds = SpeakingTimeInSeconds,
                    RequestForegroundActivation = RequestForegroundActivation
                };
            }
            // A null value leaves all stored settings untouched. Each field is written separately,
            // so the write is not atomic.
            set
            {
                if (value == null)
                    return;
                SaveAudioFile = value.SaveAudioFile;
                PlaySound = value.PlaySound;
                SetListening = value.SetListening;
                ListeningTimeInSeconds = value.ListeningTimeInSeconds;
                SetSpeaking = value.SetSpeaking;
                SpeakingTimeInSeconds = value.SpeakingTimeInSeconds;
                RequestForegroundActivation = value.RequestForegroundActivation;
            }
        }
    }
}
