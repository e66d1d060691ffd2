/*
 * Holds a fixed set of string name constants, and each one's value is its own identifier text.
 */
namespace MvaUwpApplication
{
    public class AppSettingsNames
    {
        /// <summary>
        /// nameof yields the identifier itself, so SaveAudioFile equals "SaveAudioFile", and
        /// renaming any constant here also changes its string value.
        /// </summary>
        public const string SaveAudioFile = nameof(SaveAudioFile);
        public const string PlaySound = nameof(PlaySound);
        public const string SetListening = nameof(SetListening);
        public const string ListeningTimeInSeconds = nameof(ListeningTimeInSeconds);
        public const string SetSpeaking = nameof(SetSpeaking);
        public const string SpeakingTimeInSeconds = nameof(SpeakingTimeInSeconds);
        public const string RequestForegroundActivation = nameof(RequestForegroundActivation);
        public const string KeywordActivationModel = nameof(KeywordActivationModel);
    }
}
