/*
 * Declares read-only status for display. Four values, the status code, the agent state,
 * IsAarConfigForced and IsAarServiceRunning, each pair a text with a Brush colour. The keyword
 * model's name, guid and lcid are shown as text only, next to the raw StatusCode.
 */
using MvaAppApiShared;
using MvaAppApiShared.Settings;
using Windows.UI.Xaml.Media;

namespace MvaUwpApplication.ViewModels
{
    public interface IMvaStatusViewModel
    {
        MvaStatusCode StatusCode { get; }
        string MvaStatusCodeText { get; }
        Brush MvaStatusColor { get; }

        string AgentStateText { get; }

        Brush AgentStateColor { get; }

        string IsAarConfigForcedText { get; }

        Brush IsAarConfigForcedColor { get; }

        string IsAarServiceRunningText { get; }

        Brush IsAarServiceRunningColor { get; }

        KeywordActivationModel KeywordActivationModel { get; }

        string ModelNameText { get; }
        string ModelGuidText { get; }
        string ModelLcidText { get; }
    }
}
