/*
 * Exposes one command, built through the base class in the constructor, that opens the app's local
 * storage folder in the system's file browser.
 */
using MvaAppShared.Logging;
using MvaUwpApplication.Services;
using System;
using System.Windows.Input;
using Windows.ApplicationModel.Core;
using Windows.Storage;
using Windows.System;
using Windows.UI.Core;

namespace MvaUwpApplication.ViewModels
{
    public class AdditionalButtonsViewModel : ViewModelBase, IAdditionalButtonsViewModel
    {
        public ICommand OpenAppLogsCommand { get; private set; }

        public AdditionalButtonsViewModel(ILoggerService loggerService, IApplicationStatusService applicationStatusService, MvaAppShared.ITaskService taskService)
            : base(loggerService, applicationStatusService, taskService) => prepareCommands();

        private void prepareCommands()
        {
            OpenAppLogsCommand = createCommand("Open logs command", async () =>
            {
                // The launch is dispatched at normal priority to the main view's window
                // dispatcher, so it runs on that UI thread whichever thread executes the command.
                await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () => await Launcher.LaunchFolderAsync(ApplicationData.Current.LocalFolder));
            }, null);
        }
    }
}
