/*
 * Acts as the UWP entry point for the voice-assistant app: it resolves its services from a
 * dependency container, shows the main page and can start the package's full-trust process.
 * Background activations go one of two ways: app service calls from this same package are bound to
 * one of two communication services, and the task named by the background task register service
 * runs keyword detection. On suspension and on exit, it finishes any detection and then disposes
 * the agent session. The application status service's suspended and in-background flags, plus the
 * two deferral fields, are shared state across these handlers.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.ApplicationModel.AppService;
using Windows.ApplicationModel.Background;
using Windows.ApplicationModel.Core;
using Windows.Foundation.Collections;
using Windows.Storage;
using Windows.System.Diagnostics;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;
using MvaUwpApplication.ConversationalAgent;
using MvaAppShared.Logging;
using MvaUwpApplication.DependencyInjection;
using MvaUwpApplication.Services;
using MvaUwpApplication.Services.Communication;
using MvaUwpApplication.Services.Mva;
using MvaAppWinSdkShared.Context;
using MvaAppApiShared.Info;

namespace MvaUwpApplication
{
    /// <summary>
    /// Provides application-specific behavior to supplement the default Application class.
    /// </summary>
    public sealed partial class App : Application
    {
        private readonly IMvaRegistrationService _mvaRegistrationService;
        private readonly ILoggerService _loggerService;
        private readonly IUwpToExtensionCommunicationService _uwpToExtensionAppCommunicationService;
        private readonly IExtensionAppToUwpCommunicationService _extensionAppToUwpCommunicationService;
        private readonly IConversationalAgentSessionHandler _agentSessionHandler;
        private readonly IConversationalAgentBackgroundTaskRegisterService _agentBackgroundTaskRegisterService;
        private readonly IKeywordDetectionHandler _keywordDetectionHandler;
        private readonly IMvaAppInfo _mvaAppInfo;
        private readonly IApplicationStatusService _applicationStatusService;
        private readonly IAppSettingsContext _appSettingsContext;
        private readonly IStatusContext _statusContext;

        /// <summary>
        /// One deferral per app service name keeps that connection's background task alive until
        /// the connection closes or the task is cancelled; each new connection of that kind
        /// replaces the field.
        /// </summary>
        private BackgroundTaskDeferral _appServiceDeferral;
        private BackgroundTaskDeferral _loggerServiceDeferral;

        /// <summary>
        /// Initializes the singleton application object.  This is the first line of authored code
        /// executed, and as such is the logical equivalent of main() or WinMain().
        /// </summary>
        public App()
        {
            // The registration, logger and status context services are resolved first because the
            // constructor uses them before InitializeComponent runs.
            var container = DependencyResolver.GetInstance();

            _mvaRegistrationService = container.Get<IMvaRegistrationService>();
            _loggerService = container.Get<ILoggerService>();
            _statusContext = container.Get<IStatusContext>();

            // The detection-in-progress flag is cleared at process start, so no stale value from
            // an earlier run is seen.
            _statusContext.IsAppDuringDetection = false;

            _mvaRegistrationService.UnlockLimitedAccessFeature();
            InitializeComponent();
            Suspending += onSuspending;

            _uwpToExtensionAppCommunicationService = container.Get<IUwpToExtensionCommunicationService>();
            _extensionAppToUwpCommunicationService = container.Get<IExtensionAppToUwpCommunicationService>();
            _agentSessionHandler = container.Get<IConversationalAgentSessionHandler>();
            _agentBackgroundTaskRegisterService = container.Get<IConversationalAgentBackgroundTaskRegisterService>();
            _keywordDetectionHandler = container.Get<IKeywordDetectionHandler>();
            _mvaAppInfo = container.Get<IMvaAppInfo>();
            _applicationStatusService = container.Get<IApplicationStatusService>();
            _appSettingsContext = container.Get<IAppSettingsContext>();
            // On exit, detection is finished first, and only then is the agent session obtained
            // and released, the same sequence onSuspending uses.
            CoreApplication.Exiting += async (sender, args) =>
            {
                _loggerService.Log("Exiting!", MessageSeverity.Debug);
                await _keywordDetectionHandler.FinishDetectionAsync();
                // The empty using block exists only to dispose the session as soon as it is
                // obtained.
                using (var session = await _agentSessionHandler.GetSessionAsync())
                {}
                _loggerService.Log("Exited", MessageSeverity.Debug);
            };

            Current.EnteredBackground += current_EnteredBackground;
            Current.LeavingBackground += current_LeavingBackground;
        }

        /// <summary>
        /// Invoked when the application is launched normally by the end user.  Other entry points
        /// will be used such as when the application is launched to open a specific file.
        /// </summary>
        /// <param name="e">Details about the launch request and process.</param>
        protected override async void OnLaunched(LaunchActivatedEventArgs e)
        {
            // A normal user launch always starts the full-trust process.
            await activateWindow(forceRunFullTrust: true);
        }

        protected override async void OnActivated(IActivatedEventArgs args)
        {
            base.OnActivated(args);
            // Other activation kinds start the full-trust process only if the app was previously
            // suspended; activateWindow makes that choice.
            await activateWindow(forceRunFullTrust: false);
        }

        private async Task activateWindow(bool forceRunFullTrust)
        {
            // On first activation Content is null, so the pattern match fails and a new Frame is
            // created and installed.
            if (!(Window.Current.Content is Frame rootFrame))
            {
                rootFrame = new Frame();
                rootFrame.NavigationFailed += onNavigationFailed;
                Window.Current.Content = rootFrame;
            }

            // Navigation happens only for an empty frame, so reactivating a running app keeps its
            // current page.
            if (rootFrame.Content == null)
            {
                rootFrame.Navigate(typeof(MainPage));
            }

            Window.Current.Activate();
            CoreApplication.GetCurrentView().TitleBar.ExtendViewIntoTitleBar = false;

            await ApplicationView.GetForCurrentView().TryEnterViewModeAsync(ApplicationViewMode.Default);
            ApplicationView.GetForCurrentView().ShowStandardSystemOverlays();

            // The current process id is stored as a string in local settings on every activation,
            // before any full-trust launch below.
            ApplicationData.Current.LocalSettings.Values["MainProcessId"] = ProcessDiagnosticInfo.GetForCurrentProcess().ProcessId.ToString();

            // Examples: OnLaunched passes true, so the process is always launched; OnActivated
            // after a suspension sees IsApplicationSuspended true and launches; OnActivated while
            // the app is running and not suspended skips the launch.
            if (forceRunFullTrust || _applicationStatusService.IsApplicationSuspended)
            {
                await FullTrustProcessLauncher.LaunchFullTrustProcessForCurrentAppAsync();
            }

            // Clearing the flag means a later OnActivated without an intervening suspension does
            // not relaunch the full-trust process.
            _applicationStatusService.IsApplicationSuspended = false;
        }

        protected override async void OnBackgroundActivated(BackgroundActivatedEventArgs args)
        {
            base.OnBackgroundActivated(args);
            // App service triggers are checked first; otherwise the task is matched by name. A
            // null args fails both tests, and nothing happens.
            if (args?.TaskInstance.TriggerDetails is AppServiceTriggerDetails details)
            {
                handleAppServicesBackgroundTasks(args.TaskInstance, details);
            }
            else if (args?.TaskInstance.Task.Name == _agentBackgroundTaskRegisterService.BackgroundTaskName)
            {
                await handleBackgroundDetection(args.TaskInstance);
            }
        }

        private void handleAppServicesBackgroundTasks(IBackgroundTaskInstance backgroundTaskInstance, AppServiceTriggerDetails details)
        {
            // Calls from any other package family are logged and dropped, and no deferral is taken
            // for them.
            if (details.CallerPackageFamilyName != Package.Current.Id.FamilyName)
            {
                _loggerService.Log($"Unexpected app service call from unknown package: {details.CallerPackageFamilyName}", MessageSeverity.Error);
                return;
            }

            // The connection is routed by app service name; a name matching neither configured
            // service falls through with no deferral and no handler.
            if (details.Name == _mvaAppInfo.UwpToExtensionAppCommunicationServiceName)
            {
                handleApplicationInternalServiceBackgroundTask(backgroundTaskInstance, details);
            }
            else if (details.Name == _mvaAppInfo.ExtensionAppToUwpCommunicationServiceName)
            {
                handleUwpLoggerServiceBackgroundTask(backgroundTaskInstance, details);
            }
        }

        private void handleApplicationInternalServiceBackgroundTask(IBackgroundTaskInstance backgroundTaskInstance, AppServiceTriggerDetails details)
        {
            // The deferral is taken before the connection is handed over, and it is completed by
            // either the cancel handler or the ServiceClosed handler below.
            _appServiceDeferral = backgroundTaskInstance.GetDeferral();
            backgroundTaskInstance.Canceled += appServiceConnection_OnTaskCanceled;

            // From here on, the communication service owns the connection for messaging; this
            // class only tracks when the connection's lifetime ends.
            _uwpToExtensionAppCommunicationService.InitializeConnection(details.AppServiceConnection);

            details.AppServiceConnection.ServiceClosed += appServiceConnection_ServiceClosed;
        }

        private void appServiceConnection_ServiceClosed(AppServiceConnection sender, AppServiceClosedEventArgs args)
        {
            // Ending the connection releases the background task that hosted it.
            _appServiceDeferral.Complete();
        }

        private void appServiceConnection_OnTaskCanceled(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            _appServiceDeferral.Complete();
        }

        private void handleUwpLoggerServiceBackgroundTask(IBackgroundTaskInstance backgroundTaskInstance, AppServiceTriggerDetails details)
        {
            // Mirrors the handling of the other service, using its own deferral field, so the two
            // kinds of connection can be open at the same time.
            _loggerServiceDeferral = backgroundTaskInstance.GetDeferral();
            backgroundTaskInstance.Canceled += loggerServiceConnection_Canceled;

            _extensionAppToUwpCommunicationService.InitializeConnection(details.AppServiceConnection);

            details.AppServiceConnection.ServiceClosed += loggerServiceConnection_ServiceClosed;
        }

        private void loggerServiceConnection_ServiceClosed(AppServiceConnection sender, AppServiceClosedEventArgs args)
        {
            _loggerServiceDeferral.Complete();
        }

        private void loggerServiceConnection_Canceled(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            _loggerServiceDeferral.Complete();
        }

        private async Task handleBackgroundDetection(IBackgroundTaskInstance backgroundTaskInstance)
        {
            // The deferral keeps the background task running for the whole asynchronous detection.
            var deferral = backgroundTaskInstance.GetDeferral();
            _loggerService.Log("Detection from background task", MessageSeverity.Information);
            try
            {
                // Detection uses the current flow settings and activation model from the settings
                // context, read at the moment this task fires.
                await _keywordDetectionHandler.HandleDetectionAsync(
                    _appSettingsContext.DetectionFlowSettings,
                    _appSettingsContext.KeywordActivationModel);
            }
            catch (Exception e)
            {
                // Every exception is caught and logged, so execution always reaches the deferral
                // completion below.
                _loggerService.Log($"Exception during handling keyword detection: {e}", MessageSeverity.Exception);
            }

            _loggerService.Log("Detection from background task finished", MessageSeverity.Information);
            // Completing the deferral ends the background task.
            deferral.Complete();
        }

        /// <summary>
        /// Invoked when navigation to a certain page fails
        /// </summary>
        /// <param name="sender">The Frame which failed navigation</param>
        /// <param name="e">Details about the navigation failure</param>
        private void onNavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            // A failed navigation is only logged at critical level; the frame is left as it is.
            _loggerService.Log($"Failed to load Page {e.SourcePageType.FullName}", MessageSeverity.Critical);
        }

        /// <summary>
        /// Invoked when application execution is being suspended.  Application state is saved
        /// without knowing whether the application will be terminated or resumed with the contents
        /// of memory still intact.
        /// </summary>
        /// <param name="sender">The source of the suspend request.</param>
        /// <param name="e">Details about the suspend request.</param>
        private async void onSuspending(object sender, SuspendingEventArgs e)
        {
            // The suspension deferral holds off suspension until detection has finished and the
            // session has been disposed.
            var deferral = e.SuspendingOperation.GetDeferral();
            _loggerService.Log("Suspending...", MessageSeverity.Debug);

            // Detection is finished before the session is obtained and disposed, the same order
            // the exit handler uses.
            await _keywordDetectionHandler.FinishDetectionAsync();
            using (var session = await _agentSessionHandler.GetSessionAsync())
            {}
            _loggerService.Log("Suspended", MessageSeverity.Debug);
            deferral.Complete();

            // The flag is set after the deferral completes; activateWindow reads it on the next
            // activation to decide whether to relaunch the full-trust process.
            _applicationStatusService.IsApplicationSuspended = true;
        }

        private void current_LeavingBackground(object sender, LeavingBackgroundEventArgs e)
        {
            // Only the status flag changes here; no detection or session work is done when leaving
            // the background.
            _applicationStatusService.IsApplicationInBackground = false;
        }

        private void current_EnteredBackground(object sender, Windows.ApplicationModel.EnteredBackgroundEventArgs e)
        {
            // Only marks the app as in the background for other services that read this flag.
            _applicationStatusService.IsApplicationInBackground = true;
        }
    }
}
