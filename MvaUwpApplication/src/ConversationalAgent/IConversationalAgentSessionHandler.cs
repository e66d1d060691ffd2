/*
 * Declares the owner of the current agent session. GetSessionAsync yields a wrapper, the flags and
 * a nullable AgentState report on the session, and the clean and dispose calls end it.
 */
using System.Threading.Tasks;
using Windows.ApplicationModel.ConversationalAgent;

namespace MvaUwpApplication.ConversationalAgent
{
    public interface IConversationalAgentSessionHandler
    {
        ConversationalAgentState? AgentState { get; }
        bool FailedToCreateSession { get; }
        bool IsSessionActive { get; }

        Task CleanCurrentSessionAsync();

        void DisposeSession();
        Task<IConversationalAgentSessionWrapper> GetSessionAsync();
    }
}
