/*
 * Builds the app's services, view models and loggers directly in the test process and checks the
 * rules they keep. These are that a message reaches every registered logger, that the page log
 * trims old paragraphs, and that opening the logs hands the local folder to xdg-open. They also
 * cover the order in which the status reports failures, detection-flow headers and settings
 * defaults, the step order of keyword handling, and background-task registration.
 * RecordingLoggerService collects each logged line in _logger.Lines, which the assertions search.
 * FakeCompanion and NoSessionHandler take the place of the companion and the agent session.
 */
using MvaAppApiShared;
using MvaAppApiShared.Services;
using MvaAppApiShared.Settings;
using MvaAppShared;
using MvaAppShared.AppService;
using MvaAppShared.Logging;
using MvaAppWinSdkShared.Context;
using MvaUwpApplication;
using MvaUwpApplication.ConversationalAgent;
using MvaUwpApplication.DependencyInjection;
using MvaUwpApplication.Logging;
using MvaUwpApplication.Services;
using MvaUwpApplication.Services.Communication;
using MvaUwpApplication.ViewModels;
using MvaUwpApplication.Views;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.AppService;
using Windows.ApplicationModel.Background;
using Windows.ApplicationModel.ConversationalAgent;
using Windows.Storage;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Documents;
using Xunit;

namespace Mva.Tests
{
    /// <summary>
    /// The app's logging and open-logs jobs and the rules its jobs rest on, in this process.
    /// </summary>
    public class AppRulesTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so these three are fresh per
        /// test, but the local settings behind _settings are the same storage throughout.
        /// </summary>
        private readonly RecordingLoggerService _logger = new RecordingLoggerService();
        private readonly AppSettingsContext _settings = new AppSettingsContext(new LocalSettingsHandler());
        /// <summary>
        /// Marks the main page as created for every view model and handler given this object.
        /// </summary>
        private readonly ApplicationStatusService _applicationStatus = new ApplicationStatusService { IsMainPageCreated = true };

        /// <summary>
        /// Builds a new model on each read, so no test changes another test's copy.
        /// </summary>
        private static KeywordActivationModel ValidModel => new KeywordActivationModel { DisplayName = "Hey Mva", Guid = "1", CultureInfo = new CultureInfo("en-US") };

        /// <summary>
        /// Expects each block to be a Paragraph whose first inline is a Run; any other block makes
        /// the casts throw.
        /// </summary>
        private static string ParagraphText(Block block) => ((Run)((Paragraph)block).Inlines[0]).Text;

        [Fact]
        public async Task EveryRegisteredLoggerGetsEachMessageAndThePageKeepsAtMost200Paragraphs()
        {
            var resolver = DependencyResolver.GetInstance();
            var page = new RichTextBlock();
            // The resolver is one shared instance, so the dispatcher and page are set on it before
            // the logger service is taken from it.
            resolver.SetMainWindowCoreDispatcher(Window.Current.Dispatcher);
            resolver.SetRichTextBlockLoggerObjects(page, new ScrollViewer());
            // A new Guid makes the text unique, so a match cannot come from an earlier run's log
            // file.
            var text = "Logging job " + Guid.NewGuid();

            resolver.Get<ILoggerService>().Log(text, MessageSeverity.Info);

            var logFile = Path.Combine(ApplicationData.Current.LocalFolder.Path, "MvaApplicationOne_logs.txt");
            // Polled, because the message is expected on the page and in the log file only after a
            // while. EndsWith allows the paragraph to carry text before the message.
            Assert.True(AppProcess.Eventually(() => page.Blocks.Any(block => ParagraphText(block).EndsWith(text)) && File.ReadAllText(logFile).Contains(text)));

            var trimmedPage = new RichTextBlock();
            // A logger of its own over a fresh page, so the count below is not touched by other
            // messages.
            var pageLogger = new RichTextBlockLogger(Window.Current.Dispatcher, trimmedPage, null);
            var blocks = trimmedPage.Blocks;
            for (int i = 1; i <= 201; i++)
            {
                await pageLogger.LogAsync(new LogMessage($"message {i}", MessageSeverity.Info));
            }
            await pageLogger.LogAsync(new LogMessage("not shown", MessageSeverity.None));
            // With 201 Info messages and one None message, 161 blocks starting at message 41 mean
            // two things. Passing 200 paragraphs drops the oldest 40 (201 - 40 = 161), and the
            // None message adds no paragraph.
            Assert.Equal(161, blocks.Count);
            Assert.EndsWith("message 41", ParagraphText(blocks[0]));
        }

        [Fact]
        public void TheOpenLogsButtonOpensTheLocalFolderInTheFileBrowser()
        {
            // A fake xdg-open first on the PATH records the folder it is given.
            var bin = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mva-fake-xdg-open")).FullName;
            var opened = Path.Combine(bin, "opened");
            // Removed first, so a file left by an earlier run cannot pass the check.
            File.Delete(opened);
            // The script writes its first argument into the opened file.
            File.WriteAllText(Path.Combine(bin, "xdg-open"), $"#!/bin/sh\necho \"$1\" > \"{opened}\"\n");
            // The script must be executable to be run from PATH. WaitForExit lets chmod finish
            // before the command runs.
            Process.Start("chmod", $"+x \"{Path.Combine(bin, "xdg-open")}\"").WaitForExit();
            var path = Environment.GetEnvironmentVariable("PATH");
            // Put in front, so this script is found before any other xdg-open.
            Environment.SetEnvironmentVariable("PATH", $"{bin}:{path}");
            try
            {
                var view = new AdditionalButtonsView();
                ((IAdditionalButtonsViewModel)view.DataContext).OpenAppLogsCommand.Execute(null);

                // Trim drops the newline that echo writes after the path.
                Assert.True(AppProcess.Eventually(() => File.Exists(opened) && File.ReadAllText(opened).Trim() == ApplicationData.Current.LocalFolder.Path));
            }
            finally
            {
                // Restored in finally, so later tests run with the process's own PATH even when
                // the assertion fails.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        /// <summary>
        /// Answers requests from the Answers dictionary instead of a companion. An action with a
        /// stored value returns it; any other returns default(T), so a bool check reads false until
        /// the test stores true.
        /// </summary>
        private class FakeCompanion : IUwpToExtensionCommunicationService
        {
            public readonly ConcurrentDictionary<UwpToNetFrameworkActions, object> Answers = new ConcurrentDictionary<UwpToNetFrameworkActions, object>();

            public void InitializeConnection(AppServiceConnection connection) { }

            /// <summary>
            /// Requests that expect no answer complete at once and do nothing.
            /// </summary>
            public Task SendRequestAsync(UwpToNetFrameworkActions action, object actionArguments = null) => Task.CompletedTask;

            /// <summary>
            /// The stored object is cast to T, so it must be stored as the type the caller asks
            /// for.
            /// </summary>
            public Task<T> SendRequestAsync<T>(UwpToNetFrameworkActions action, object actionArguments = null) =>
                Task.FromResult(Answers.TryGetValue(action, out var answer) ? (T)answer : default(T));
        }

        /// <summary>
        /// The privacy and status view models share one TaskService, and the same FakeCompanion
        /// serves both the privacy handler and the status view model, so one change to Answers
        /// reaches both.
        /// </summary>
        private MvaStatusViewModel statusViewModel(FakeCompanion companion, ConversationalAgentBackgroundTaskRegisterService backgroundTask)
        {
            var taskService = new TaskService();
            var privacy = new PrivacySettingsViewModel(backgroundTask, new PrivacySettingsHandler(companion), taskService, _logger, _applicationStatus);
            return new MvaStatusViewModel(_logger, _applicationStatus, taskService, new KeywordActivationModelHelper(), _settings, privacy, companion,
                new ConversationalAgentSessionHandler(_logger, _settings), new StatusContext(new LocalSettingsHandler()));
        }

        /// <summary>
        /// Each step fixes the check that fails now and waits for the status to move to the next
        /// failure. The sequence therefore pins the order in which the first failing check is
        /// reported.
        /// </summary>
        [Fact]
        public void TheStatusReportsTheFirstFailureInOrderAndLatchesARestartAfterAnAarRecovery()
        {
            var companion = new FakeCompanion();
            var backgroundTask = new ConversationalAgentBackgroundTaskRegisterService(_logger);
            // Starts unregistered, which is expected to keep the ambient recognition check failing
            // until the registration further down.
            backgroundTask.RegisterBackgroundTask(false);
            // An empty model string is expected to count as no or invalid keyword model.
            new LocalSettingsHandler().SetValue(AppSettingsNames.KeywordActivationModel, "");
            // Stored as false, so the AAR configuration check fails until allow stores true; it
            // must be a bool because of the cast in FakeCompanion.
            companion.Answers[UwpToNetFrameworkActions.UseAarConfiguration] = false;
            var viewModel = statusViewModel(companion, backgroundTask);

            Action<Action, MvaStatusCode> fixThen = (fix, expected) =>
            {
                fix();
                // On timeout, the message shows both the code expected and the code reached.
                Assert.True(AppProcess.Eventually(() => viewModel.StatusCode == expected), $"{expected}, not {viewModel.StatusCode}");
            };
            // Gives a fix that stores true as the answer for one action.
            Func<UwpToNetFrameworkActions, Action> allow = action => () => companion.Answers[action] = true;
            fixThen(() => { }, MvaStatusCode.Fail_NoOrInvalidKeywordActivationModel);
            fixThen(() => _settings.KeywordActivationModel = ValidModel, MvaStatusCode.Fail_MicrophoneAccessForThisDevice);
            fixThen(allow(UwpToNetFrameworkActions.GetMicrophoneAccessForThisDevice), MvaStatusCode.Fail_AllowAppsToAccessYourMicrophone);
            fixThen(allow(UwpToNetFrameworkActions.GetAllowAppsToAccessYourMicrophone), MvaStatusCode.Fail_AllowAppToUseMicrophone);
            fixThen(allow(UwpToNetFrameworkActions.GetAllowAppToUseMicrophone), MvaStatusCode.Fail_AllowAppsToUseVoiceActivation);
            fixThen(allow(UwpToNetFrameworkActions.GetAllowAppsToUseVoiceActivation), MvaStatusCode.Fail_DetectWhenDeviceIsLocked);
            fixThen(allow(UwpToNetFrameworkActions.GetVoiceActivation), MvaStatusCode.Fail_AmbientRecognitionEnabled);
            fixThen(() => backgroundTask.RegisterBackgroundTask(true), MvaStatusCode.Fail_AarConfigForced);
            fixThen(allow(UwpToNetFrameworkActions.UseAarConfiguration), MvaStatusCode.Fail_AarServiceRunning);
            // Both AAR replies were false before they turned true, so the status is expected to
            // stop at RestartRequired instead of Ok.
            fixThen(allow(UwpToNetFrameworkActions.GetAarServiceStatus), MvaStatusCode.Warning_RestartRequired);

            // AAR replies that are true from the first one on latch nothing.
            var healthy = statusViewModel(companion, backgroundTask);
            Assert.True(AppProcess.Eventually(() => healthy.StatusCode == MvaStatusCode.Ok), healthy.StatusCode.ToString());
            // Unregistered again, so later tests start without the task.
            backgroundTask.RegisterBackgroundTask(false);
        }

        [Fact]
        public void DetectionFlowHeadersShowTheTimesOnlyWhenOnAndANullSettingsValueIsDropped()
        {
            var viewModel = new DetectionFlowViewModel(_logger, _settings, _applicationStatus, new TaskService());
            viewModel.SetListening = true;
            viewModel.ListeningTimeInSeconds = 5;
            viewModel.SetSpeaking = false;

            // With listening on, the header carries the time; with speaking off, it carries none
            // and the time field is collapsed.
            Assert.Equal("Set agent state to listening for 5 seconds", viewModel.SetListeningHeader);
            Assert.Equal("Set agent state to speaking", viewModel.SetSpeakingHeader);
            Assert.Equal(Visibility.Collapsed, viewModel.SpeakingTimeInSecondsVisibility);

            // Assigning null is expected to keep the stored settings, with the listening time
            // still 5, and to log the message checked below.
            viewModel.DetectionFlowSettings = null;
            Assert.Equal(5u, _settings.ListeningTimeInSeconds);
            Assert.Contains("DetectionFlowSettings value cannot be null", _logger.Lines);
        }

        [Fact]
        public void AppSettingsGiveTheirDefaultsWhenUnsetAndNoModelForMalformedJson()
        {
            var values = ApplicationData.Current.LocalSettings.Values;
            // With the keys removed, each getter falls back to its default: 1 second for listening
            // and for speaking, and no sound.
            values.Remove(AppSettingsNames.ListeningTimeInSeconds);
            values.Remove(AppSettingsNames.SpeakingTimeInSeconds);
            values.Remove(AppSettingsNames.PlaySound);
            Assert.Equal(1u, _settings.ListeningTimeInSeconds);
            Assert.Equal(1u, _settings.SpeakingTimeInSeconds);
            Assert.False(_settings.PlaySound);

            _settings.KeywordActivationModel = ValidModel;
            // Setting null is expected to keep the model stored before it.
            _settings.KeywordActivationModel = null;
            Assert.Equal("Hey Mva", _settings.KeywordActivationModel.DisplayName);

            // Text that is not JSON is expected to read back as no model instead of throwing.
            values[AppSettingsNames.KeywordActivationModel] = "{ not json";
            Assert.Null(_settings.KeywordActivationModel);
        }

        [Fact]
        public async Task KeywordDetectionRunsItsStepsInOrderAndDropsADetectionDuringAnother()
        {
            // The flag starts false and the app is marked as not suspended, so this detection is
            // handled.
            var statusContext = new StatusContext(new LocalSettingsHandler()) { IsAppDuringDetection = false };
            _applicationStatus.IsApplicationSuspended = false;
            var detections = new DetectionDateTimesCollection(new TimeService());
            var handler = new KeywordDetectionHandler(_logger, new ConversationalAgentRecorder(_logger), new ConversationalAgentSessionHandler(_logger, _settings),
                new TaskService(), new SoundPlayerService(_logger, new TaskService()), _applicationStatus, detections, statusContext);
            // Every step is switched on, so each of them should appear in the log below.
            var settings = new DetectionFlowSettings { RequestForegroundActivation = true, SaveAudioFile = true, PlaySound = true, SetListening = true, SetSpeaking = true };

            // The second argument is passed as null.
            await handler.HandleDetectionAsync(settings, null);

            // The already-in-Listening line after the sound shows that a second request for
            // Listening is skipped.
            var steps = new[] { "Requesting foreground activation", "Requesting new agent session state: Listening", "Starting recording detected signal",
                "Sound playing finished", "Agent is already in state: Listening. No need to change", "Requesting new agent session state: Speaking",
                "Requesting new agent session state: Inactive", "Recording detected signal stopped", "Agent session disposed", "Detection handling finished" };
            // List.IndexOf needs whole-line equality, unlike a substring search; a missing line
            // gives -1.
            var lines = _logger.Lines.ToList();
            var positions = steps.Select(step => lines.IndexOf(step)).ToArray();
            Assert.DoesNotContain(-1, positions);
            Assert.Equal(positions.OrderBy(p => p), positions);
            // One detection time is recorded for the one detection that was handled.
            Assert.Single(detections.DateTimes);
            // The flag is expected to be cleared once handling finishes.
            Assert.False(statusContext.IsAppDuringDetection);

            // Marks a detection as in progress, so the next call is expected to record no time and
            // only log the message.
            statusContext.IsAppDuringDetection = true;
            await handler.HandleDetectionAsync(settings, null);
            Assert.Single(detections.DateTimes);
            Assert.Contains("New signal detection during handling last one", _logger.Lines);
            // Cleared, so later code reading this flag does not find a detection in progress.
            statusContext.IsAppDuringDetection = false;
        }

        /// <summary>
        /// Acts as if session creation failed: no agent state, no active session, and a null
        /// session from GetSessionAsync.
        /// </summary>
        private class NoSessionHandler : IConversationalAgentSessionHandler
        {
            public ConversationalAgentState? AgentState => null;
            public bool FailedToCreateSession => true;
            public bool IsSessionActive => false;
            public Task CleanCurrentSessionAsync() => Task.CompletedTask;
            public void DisposeSession() { }
            public Task<IConversationalAgentSessionWrapper> GetSessionAsync() => Task.FromResult<IConversationalAgentSessionWrapper>(null);
        }

        [Fact]
        public void TheSoundEndsWhenThePlayerFailsAndFinishingADetectionWithoutASessionStillDisposesIt()
        {
            var sound = Path.Combine(Package.Current.InstalledLocation.Path, "Assets", "phrase_detected.wav");
            var wav = File.ReadAllBytes(sound);
            // The asset is overwritten with text that is no WAV file; its bytes are kept, to be
            // written back in finally.
            File.WriteAllText(sound, "no sound");
            try
            {
                // PlayAsync must still complete within ten seconds and log the failure.
                Assert.True(new SoundPlayerService(_logger, new TaskService()).PlayAsync().Wait(10000));
                Assert.Contains("SoundPlayerService: playback failed: The source is no WAV file", _logger.Lines);
            }
            finally
            {
                File.WriteAllBytes(sound, wav);
            }

            var handler = new KeywordDetectionHandler(_logger, new ConversationalAgentRecorder(_logger), new NoSessionHandler(), new TaskService(),
                new SoundPlayerService(_logger, new TaskService()), _applicationStatus, new DetectionDateTimesCollection(new TimeService()), new StatusContext(new LocalSettingsHandler()));
            // Even without a session, finishing a detection is expected to log the dispose line.
            handler.FinishDetectionAsync().Wait();
            Assert.Contains("Agent session disposed", _logger.Lines);
        }

        [Fact]
        public void TheBackgroundTaskIsRegisteredOnceAndUnregistered()
        {
            var service = new ConversationalAgentBackgroundTaskRegisterService(_logger);
            // Counts registrations by task name in the system's list, so a duplicate registration
            // would show as 2.
            Func<int> registrations = () => BackgroundTaskRegistration.AllTasks.Values.Count(task => task.Name == service.BackgroundTaskName);
            // Starts unregistered, whatever an earlier test left.
            service.RegisterBackgroundTask(false);

            service.RegisterBackgroundTask(true);
            // A second register call is expected to add nothing and to log that the task is
            // already registered.
            service.RegisterBackgroundTask(true);
            Assert.True(service.IsBackgroundTaskRegistered);
            Assert.Equal(1, registrations());
            Assert.Contains("No need to register background task - already is registered", _logger.Lines);

            service.RegisterBackgroundTask(false);
            Assert.False(service.IsBackgroundTaskRegistered);
            Assert.Equal(0, registrations());
        }
    }
}
