/*
 * Keeps the registration of the conversational agent background task in line with a requested on
 * or off state. RegisterBackgroundTask compares the wanted state with IsBackgroundTaskRegistered.
 * When the two already agree, it only logs. Otherwise it builds and registers a task on a
 * ConversationalAgentTrigger, or it unregisters every registration that carries the task's name.
 */
using MvaAppShared.Logging;
using System;
using System.Linq;
using Windows.ApplicationModel.Background;

namespace MvaUwpApplication.ConversationalAgent
{
    public class ConversationalAgentBackgroundTaskRegisterService : IConversationalAgentBackgroundTaskRegisterService
    {
        private readonly ILoggerService _loggerService;

        public ConversationalAgentBackgroundTaskRegisterService(ILoggerService loggerService)
        {
            this._loggerService = loggerService;
        }

        public string BackgroundTaskName => "ConversationalAgentBackgroundTask";

        public bool IsBackgroundTaskRegistered { get
            {
                // Registrations are matched by name alone, so any registration in AllTasks with
                // this name counts as the task.
                return BackgroundTaskRegistration.AllTasks.Values.Any(task => task.Name == this.BackgroundTaskName);
            } }

        public void RegisterBackgroundTask(Boolean value)
        {
            if (this.IsBackgroundTaskRegistered == value)
            {
                string action = value ? "register" : "unregister";
                // With value false this logs "No need to unregister background task - already is
                // unregistered"; the "ed" suffix is appended to either verb.
                this._loggerService.Log($"No need to {action} background task - already is {action}ed", MessageSeverity.None);
                return;
            }

            if (!this.IsBackgroundTaskRegistered && value)
            {
                this._loggerService.Log($"Registering new background task: {this.BackgroundTaskName}", MessageSeverity.None);

                var builder = new BackgroundTaskBuilder();
                builder.Name = this.BackgroundTaskName;
                builder.SetTrigger(new ConversationalAgentTrigger());
                builder.Register();

                this._loggerService.Log("Background task registered", MessageSeverity.None);
            }
            else if (this.IsBackgroundTaskRegistered && !value)
            {
                this._loggerService.Log($"Unregistering background task: {this.BackgroundTaskName}", MessageSeverity.None);


                // ToList copies the matching registrations first, so the loop works on a fixed
                // list while entries are unregistered. cancelTask true also cancels an instance
                // that is running.
                BackgroundTaskRegistration.AllTasks.Values.Where(task => task.Name == this.BackgroundTaskName).ToList().ForEach(task =>
                {
                    task.Unregister(cancelTask: true);
                });

                this._loggerService.Log("Background task unregistered", MessageSeverity.None);
            }
        }
    }

}
