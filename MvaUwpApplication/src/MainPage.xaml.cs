/*
 * Builds the main page and wires it into the app's shared services, which it pulls from a single
 * dependency resolver instance. The shared status context is marked not ready first, and it is
 * marked ready only once the XAML controls exist, the dispatcher and log controls have been handed
 * to the resolver, the version line is shown and logged, and every remaining service is resolved.
 * At the end the status service learns that the page exists. After that, a window activation
 * handler keeps the status service's activation flag in step with the window.
 */
using MvaAppApiShared.Services;
using MvaAppShared;
using MvaAppShared.Logging;
using MvaAppWinSdkShared.Context;
using MvaUwpApplication.ConversationalAgent;
using MvaUwpApplication.DependencyInjection;
using MvaUwpApplication.Services;
using MvaUwpApplication.Services.Communication;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Windows.ApplicationModel;
using Windows.UI.Core;
using Windows.UI.Xaml;

namespace MvaUwpApplication
{
    public sealed partial class MainPage
    {
        private readonly ILoggerService _loggerService;
        private readonly IUwpToExtensionCommunicationService _uwpToExtensionAppCommunicationService;
        private readonly IConversationalAgentSessionHandler _agentSessionHandler;
        private readonly IApplicationStatusService _applicationStatusService;
        private readonly IKeywordActivationModelHelper _keywordActivationModelHelper;
        private readonly IStatusContext _statusContext;
        private readonly ITaskService _taskService;
        private readonly SemaphoreSlim _uiUpdateSemaphoreSlim;

        [SuppressMessage("Major Code Smell", "S4158:Empty collections should not be accessed or iterated", Justification = "Windows application template")]
        public MainPage()
        {
            var dependencyResolver = DependencyResolver.GetInstance();
            _statusContext = dependencyResolver.Get<IStatusContext>();
            // This is set false before any other work, so readers of the shared status context see
            // the app as not ready until the constructor reaches its end.
            _statusContext.IsApplicationReady = false;
            // The log text block and scroll viewer handed to the resolver below are created by
            // this call, so it must come before that hand-off.
            InitializeComponent();
            dependencyResolver.SetMainWindowCoreDispatcher(Dispatcher);
            // Registered before the first log call, so the page's log shows every message from here on.
            dependencyResolver.SetRichTextBlockLoggerObjects(loggerRichTextBlock, loggerScrollViewer);
            _loggerService = dependencyResolver.Get<ILoggerService>();
            _loggerService.Log($"Loading...", MessageSeverity.Information);
            PackageVersion version = Package.Current.Id.Version;
            // The build type text is a fixed literal and is not read from the build configuration.
            string releaseInformation = "Release (Signed)";
            var versionString = $"Intel SST | Version: {version.Major}.{version.Minor}.{version.Build}.{version.Revision} | Build type: {releaseInformation}";
            footprintTextBlock.Text = versionString;
            _loggerService.Log(versionString, MessageSeverity.Info);

            _uwpToExtensionAppCommunicationService = dependencyResolver.Get<IUwpToExtensionCommunicationService>();
            _agentSessionHandler = dependencyResolver.Get<IConversationalAgentSessionHandler>();
            _applicationStatusService = dependencyResolver.Get<IApplicationStatusService>();
            _keywordActivationModelHelper = dependencyResolver.Get<IKeywordActivationModelHelper>();
            _taskService = dependencyResolver.Get<ITaskService>();
            // An initial and maximum count of one lets at most one holder in at a time.
            _uiUpdateSemaphoreSlim = new SemaphoreSlim(1, 1);
            Window.Current.Activated += window_Activated;

            // The ready flag is set only after every service is resolved and the activation
            // handler is attached.
            _statusContext.IsApplicationReady = true;
            _loggerService.Log($"Program is ready!", MessageSeverity.Information);

            _applicationStatusService.IsMainPageCreated = true;
        }

        private void window_Activated(object sender, WindowActivatedEventArgs e)
        {
            // Any state other than Deactivated, that is CodeActivated or PointerActivated, counts
            // as activated.
            _applicationStatusService.IsMainWindowActivated = !(e.WindowActivationState == CoreWindowActivationState.Deactivated);
        }
    }
}
