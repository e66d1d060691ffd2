/*
 * Declares the detection settings a view binds to, which are the same as IAppSettingsContext
 * without KeywordActivationModel. It adds read-only header strings and Visibility values for the
 * listening and speaking seconds fields.
 */
using MvaAppApiShared.Settings;
using Windows.UI.Xaml;

namespace MvaUwpApplication.ViewModels
{
    public interface IDetectionFlowViewModel
    {
        bool RequestForegroundActivation { get; set; }
        bool SaveAudioFile { get; set; }
        bool PlaySound { get; set; }
        bool SetListening { get; set; }
        uint ListeningTimeInSeconds { get; set; }
        bool SetSpeaking { get; set; }
        uint SpeakingTimeInSeconds { get; set; }
        DetectionFlowSettings DetectionFlowSettings { get; set; }
        string SetListeningHeader { get; }
        string SetSpeakingHeader { get; }
        Visibility ListeningTimeInSecondsVisibility { get; }
        Visibility SpeakingTimeInSecondsVisibility { get; }
    }
}
