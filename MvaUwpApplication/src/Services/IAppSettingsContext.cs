/*
 * Declares the app's detection settings: flags for foreground activation, saving audio and playing
 * sound, listening and speaking toggles each with a uint seconds value, plus flow settings and the
 * keyword model.
 */
using MvaAppApiShared.Settings;

namespace MvaUwpApplication.Services
{
    public interface IAppSettingsContext
    {
        bool RequestForegroundActivation { get; set; }
        bool SaveAudioFile { get; set; }
        bool PlaySound { get; set; }
        bool SetListening { get; set; }
        uint ListeningTimeInSeconds { get; set; }
        bool SetSpeaking { get; set; }
        uint SpeakingTimeInSeconds { get; set; }
        DetectionFlowSettings DetectionFlowSettings { get; set; }
        KeywordActivationModel KeywordActivationModel { get; set; }
    }
}
