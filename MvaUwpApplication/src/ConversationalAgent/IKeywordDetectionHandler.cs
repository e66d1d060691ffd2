/*
 * Declares a two-step detection flow: HandleDetectionAsync acts on settings and the keyword model,
 * and FinishDetectionAsync ends it.
 */
using System.Threading.Tasks;
using MvaAppApiShared.Settings;

namespace MvaUwpApplication.ConversationalAgent
{
    public interface IKeywordDetectionHandler
    {
        Task HandleDetectionAsync(DetectionFlowSettings settings,
            KeywordActivationModel keywordActivationModel);

        Task FinishDetectionAsync();
    }
}
