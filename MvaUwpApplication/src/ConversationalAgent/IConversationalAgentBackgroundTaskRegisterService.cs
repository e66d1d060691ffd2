/*
 * Declares a named background task whose registration can be read and switched by a bool.
 */
namespace MvaUwpApplication.ConversationalAgent
{
    public interface IConversationalAgentBackgroundTaskRegisterService
    {
        string BackgroundTaskName { get; }
        bool IsBackgroundTaskRegistered { get; }
        void RegisterBackgroundTask(bool value);
    }
}
