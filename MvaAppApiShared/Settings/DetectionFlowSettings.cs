/*
 * Options for the flow after a detection. Each Set flag has a matching time in seconds, which is
 * unsigned and so cannot be negative.
 */
namespace MvaAppApiShared.Settings
{
    public class DetectionFlowSettings
    {
        public bool SaveAudioFile { get; set; }
        public bool PlaySound { get; set; }
        public bool SetListening { get; set; }
        public uint ListeningTimeInSeconds { get; set; }
        public bool SetSpeaking { get; set; }
        public uint SpeakingTimeInSeconds { get; set; }
        public bool RequestForegroundActivation { get; set; }
    }
}
