/*
 * Shared base for view models: raises property change notices on the main view's dispatcher, wraps
 * actions into commands that disable the UI while they run and log any exception, and offers a
 * wait until the main page reports it has been created.
 */
using MvaAppShared.Logging;
using MvaUwpApplication.Services;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MvaUwpApplication.ViewModels
{
    public abstract class ViewModelBase : IViewModelBase, INotifyPropertyChanged
    {
        protected readonly ILoggerService _loggerService;
        protected readonly IApplicationStatusService _applicationStatusService;
        protected readonly MvaAppShared.ITaskService _taskService;

        private bool _isUIEnabled;

        public ViewModelBase
        (
            ILoggerService loggerService,
            IApplicationStatusService applicationStatusService,
            MvaAppShared.ITaskService taskService
        )
        {
            _loggerService = loggerService;
            _applicationStatusService = applicationStatusService;
            _taskService = taskService;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual async void onPropertyChanged(string propertyName)
        {
            // Marshals the event to the UI thread so bindings can update when a property is set
            // from any thread; being async void, the setter does not wait for it.
            await Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () =>
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            });
        }

        protected void logDebug(string message)
        {
            _loggerService.Log($"{this.GetType().Name}: {message}", MessageSeverity.Trace);
        }

        #region IsUIEnabled
        public bool IsUIEnabled
        {
            get
            {
                return _isUIEnabled;
            }
            set
            {
                _isUIEnabled = value;
                // An empty name tells bindings that all properties changed, so anything bound to
                // this view model refreshes.
                onPropertyChanged(string.Empty);
            }
        }
        #endregion

        protected ICommand createCommand(string commandName, Action actionCommand, Predicate<object> predicate = null)
        {
            return new MvaAppCommand(() =>
            {
                // Disabled before the action and restored in finally, so the UI is re-enabled even
                // when the action throws.
                IsUIEnabled = false;

                try
                {
                    _loggerService.Log($"{commandName} starting", MessageSeverity.Info);
                    actionCommand();
                    _loggerService.Log($"{commandName} finished", MessageSeverity.Info);
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and swallowed, so a failing command never reaches the
                    // caller.
                    _loggerService.Log($"Exception occured while invoking command: {commandName}. Exception: {ex}", MessageSeverity.Error);
                }
                finally
                {
                    IsUIEnabled = true;
                }
            }, predicate);
        }

        protected async Task waitForMainPageCreatingFinishAsync()
        {
            // Returns at once if the page already exists; otherwise checks every 100 ms with no
            // timeout.
            while (!_applicationStatusService.IsMainPageCreated)
            {
                await _taskService.Delay(100);
            }
        }
    }
}
