// Stand-in for Windows background tasks: registrations kept per package on disk, and the task
// instance the host hands to OnBackgroundActivated.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation;

namespace Windows.ApplicationModel.Background
{
    public interface IBackgroundTrigger
    {
    }

    public class ConversationalAgentTrigger : IBackgroundTrigger
    {
    }

    public enum BackgroundTaskCancellationReason
    {
        Abort,
        Terminating,
        LoggingOff,
        ServicingUpdate,
        IdleTask,
        Uninstall,
        ConditionLoss,
        SystemPolicy,
        QuietHoursEntered,
        ExecutionTimeExceeded,
        ResourceRevocation,
        EnergySaver
    }

    public delegate void BackgroundTaskCanceledEventHandler(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason);

    public class BackgroundTaskDeferral
    {
        /// <summary>
        /// Complete does nothing in this stub, unlike Windows, where it tells the system that the
        /// background task's asynchronous work is done.
        /// </summary>
        public void Complete() { }
    }

    public interface IBackgroundTaskRegistration
    {
        Guid TaskId { get; }
        string Name { get; }
        void Unregister(bool cancelTask);
    }

    public class BackgroundTaskRegistration : IBackgroundTaskRegistration
    {
        private const string FileName = "backgroundtasks.json";

        internal BackgroundTaskRegistration(Guid taskId, string name, string trigger)
        {
            TaskId = taskId;
            Name = name;
            Trigger = trigger;
        }

        public Guid TaskId { get; }
        public string Name { get; }

        /// <summary>
        /// The trigger's type name.
        /// </summary>
        internal string Trigger { get; }

        /// <summary>
        /// The package's registrations, read from its data folder.
        /// </summary>
        public static IReadOnlyDictionary<Guid, IBackgroundTaskRegistration> AllTasks =>
            Package.DataFile.Read(FileName).Properties().ToDictionary(
                p => Guid.Parse(p.Name),
                p => (IBackgroundTaskRegistration)new BackgroundTaskRegistration(Guid.Parse(p.Name), (string)p.Value["name"], (string)p.Value["trigger"]));

        /// <summary>
        /// cancelTask is ignored here. Windows also cancels a running instance of the task when it
        /// is true.
        /// </summary>
        public void Unregister(bool cancelTask)
        {
            Package.DataFile.Update(FileName, json => json.Remove(TaskId.ToString()));
        }

        internal static BackgroundTaskRegistration Add(string name, IBackgroundTrigger trigger)
        {
            var registration = new BackgroundTaskRegistration(Guid.NewGuid(), name, trigger.GetType().Name);
            Package.DataFile.Update(FileName, json => json[registration.TaskId.ToString()] = new JObject { ["name"] = name, ["trigger"] = registration.Trigger });
            return registration;
        }
    }

    public class BackgroundTaskBuilder
    {
        private IBackgroundTrigger _trigger;

        public string Name { get; set; }

        public void SetTrigger(IBackgroundTrigger trigger) => _trigger = trigger;

        public BackgroundTaskRegistration Register() => BackgroundTaskRegistration.Add(Name, _trigger);
    }

    public interface IBackgroundTaskInstance
    {
        IBackgroundTaskRegistration Task { get; }
        object TriggerDetails { get; }
        event BackgroundTaskCanceledEventHandler Canceled;
        BackgroundTaskDeferral GetDeferral();
    }

    internal class BackgroundTaskInstance : IBackgroundTaskInstance
    {
        public BackgroundTaskInstance(IBackgroundTaskRegistration task, object triggerDetails)
        {
            Task = task;
            TriggerDetails = triggerDetails;
        }

        public IBackgroundTaskRegistration Task { get; }
        public object TriggerDetails { get; }
        public event BackgroundTaskCanceledEventHandler Canceled;
        public BackgroundTaskDeferral GetDeferral() => new BackgroundTaskDeferral();
    }
}

namespace Windows.ApplicationModel.Activation
{
    using Windows.ApplicationModel.Background;

    public enum ActivationKind
    {
        Launch,
        VoiceCommand = 16
    }

    public enum ApplicationExecutionState
    {
        NotRunning,
        Running,
        Suspended,
        Terminated,
        ClosedByUser
    }

    public interface IActivatedEventArgs
    {
        ActivationKind Kind { get; }
        ApplicationExecutionState PreviousExecutionState { get; }
    }

    public class LaunchActivatedEventArgs : IActivatedEventArgs
    {
        public ActivationKind Kind { get; internal set; } = ActivationKind.Launch;
        public ApplicationExecutionState PreviousExecutionState { get; internal set; }
    }

    public class BackgroundActivatedEventArgs
    {
        internal BackgroundActivatedEventArgs(IBackgroundTaskInstance taskInstance) { TaskInstance = taskInstance; }
        public IBackgroundTaskInstance TaskInstance { get; }
    }
}
