/*
 * Runs one keyword detection through a fixed sequence of steps on the conversational agent
 * session, each gated by a flag in DetectionFlowSettings: foreground activation, starting audio
 * recording, playing a sound, timed Listening and Speaking states, then Inactive and stopping the
 * recording. HandleDetectionAsync drops overlapping detections using the IsAppDuringDetection flag
 * on the status context, adds an entry to the detection collection for each accepted one, and
 * disposes the session and clears the flag in its finally block. FinishDetectionAsync is a
 * separate path that stops the recorder, sets the session Inactive if one exists, and disposes the
 * session.
 */
using MvaAppApiShared.Settings;
using MvaAppShared;
using MvaAppShared.Logging;
using MvaAppWinSdkShared.Context;
using MvaUwpApplication.Services;
using System;
using System.Threading.Tasks;
using Windows.ApplicationModel.ConversationalAgent;

namespace MvaUwpApplication.ConversationalAgent
{
    public class KeywordDetectionHandler : IKeywordDetectionHandler
    {
        private readonly ILoggerService _loggerService;
        private readonly IConversationalAgentRecorder _agentRecorder;
        private readonly IConversationalAgentSessionHandler _sessionHandler;
        private readonly ITaskService _taskService;
        private readonly ISoundPlayerService _soundPlayerService;
        private readonly IApplicationStatusService _applicationStatusService;
        private readonly IDetectionDateTimesCollection _detectionDateTimesCollection;
        /// <summary>
        /// Holds the IsAppDuringDetection flag, which this class sets before handling a detection
        /// and clears in the finally block afterwards.
        /// </summary>
        private readonly IStatusContext _statusContext;

        public KeywordDetectionHandler(
            ILoggerService loggerService,
            IConversationalAgentRecorder agentRecorder,
            IConversationalAgentSessionHandler sessionHandler,
            ITaskService taskService,
            ISoundPlayerService soundPlayerService,
            IApplicationStatusService applicationStatusService,
            IDetectionDateTimesCollection detectionDateTimesCollection,
            IStatusContext statusContext)
        {
            _loggerService = loggerService;
            _agentRecorder = agentRecorder;
            _sessionHandler = sessionHandler;
            _taskService = taskService;
            _soundPlayerService = soundPlayerService;
            _applicationStatusService = applicationStatusService;
            _detectionDateTimesCollection = detectionDateTimesCollection;
            _statusContext = statusContext;
        }

        public async Task HandleDetectionAsync(DetectionFlowSettings settings, KeywordActivationModel keywordActivationModel)
        {
            // A detection that arrives while another is being handled is logged and dropped, not
            // queued. The flag is set before the first await, so a call that starts while this one
            // is awaiting sees it set.
            if (_statusContext.IsAppDuringDetection)
            {
                _loggerService.Log("New signal detection during handling last one", MessageSeverity.Warning);
                return;
            }
            else
            {
                _statusContext.IsAppDuringDetection = true;
                // Only accepted detections are added; dropped ones never reach this line.
                incrementListOfDetections();
            }
            try
            {
                // If the session is null, reading SignalName throws and control goes to the catch
                // block, which stops the recording, followed by the finally block.
                var agentSession = await _sessionHandler.GetSessionAsync();
                var signalName = agentSession.SignalName;
                _loggerService.Log("Signal detected: " + signalName, MessageSeverity.Info);

                // Steps run strictly in order, each awaited before the next; a step whose setting
                // is off completes at once. An exception from any step skips the rest, including
                // the Inactive request.
                await requestForegroundActivation(settings, agentSession);
                await startSavingAudioFile(settings, agentSession);
                await playSoundAsync(settings);
                await setListening(settings, agentSession);
                await setSpeaking(settings, agentSession);
                await requestStateChangeAsync(agentSession, ConversationalAgentState.Inactive);
                await stopSavingAudioFile(settings);
            }
            catch (Exception exception)
            {
                _loggerService.Log($"Problem during handling phrase detection: {exception}", MessageSeverity.Error);
                // A step that failed after recording started leaves the recorder running; it is
                // stopped before the session is disposed.
                await stopSavingAudioFile(settings);
            }
            finally
            {
                // Runs on both success and failure. The flag is cleared only after the session is
                // disposed, so a new detection cannot begin while the old session is still held.
                disposeSession();
                _statusContext.IsAppDuringDetection = false;
            }
            
            _loggerService.Log("Detection handling finished", MessageSeverity.Trace);
        }

        private void incrementListOfDetections()
        {
            _detectionDateTimesCollection.AddNew();
        }

        public async Task FinishDetectionAsync()
        {
            // Unlike stopSavingAudioFile, this stops the recorder regardless of settings, and its
            // exceptions are not caught here.
            await _agentRecorder.StopAsync();
            var agentSession = await _sessionHandler.GetSessionAsync();
            // A null session skips the Inactive request, but disposeSession still runs.
            if (agentSession != null)
            {
                await agentSession.RequestAgentStateChangeAsync(ConversationalAgentState.Inactive);
            }
            disposeSession();
        }

        /// <summary>
        /// Every exception is logged as a warning and swallowed, so a failed state change never
        /// aborts the detection flow. Callers that wait afterwards still wait the full time.
        /// </summary>
        private async Task requestStateChangeAsync(IConversationalAgentSessionWrapper agentSession, ConversationalAgentState newState)
        {
            try
            {
                // Skips the request when the session already reports the target state, e.g. a
                // Listening request right after foreground activation has set Listening.
                if (agentSession.AgentState == newState)
                {
                    _loggerService.Log($"Agent is already in state: {newState}. No need to change", MessageSeverity.Trace);
                    return;
                }

                _loggerService.Log($"Requesting new agent session state: {newState}", MessageSeverity.Trace);
                await agentSession.RequestAgentStateChangeAsync(newState);
                _loggerService.Log($"Agent state set: {newState}", MessageSeverity.Trace);
            }
            catch (Exception exception)
            {
                _loggerService.Log($"Exception thrown during requesting changing agent state: {exception}", MessageSeverity.Warning);
            }
        }

        private async Task startSavingAudioFile(DetectionFlowSettings settings, IConversationalAgentSessionWrapper agentSession)
        {
            if (settings.SaveAudioFile)
            {
                try
                {
                    _loggerService.Log("Starting recording detected signal", MessageSeverity.Trace);
                    await _agentRecorder.StartAsync(agentSession);
                    _loggerService.Log("Recording detected signal started", MessageSeverity.Trace);

                    // Holds the flow for one second after recording starts, before the sound
                    // plays. Both catch blocks swallow their exceptions, so the flow continues
                    // without a recording.
                    await _taskService.Delay(1000);
                }
                catch (UnauthorizedAccessException)
                {
                    _loggerService.Log("Recording audio file cannot start because application is not allowed to use microphonee", MessageSeverity.Error);
                }
                catch (Exception exception)
                {
                    _loggerService.Log($"Problem occured while tried to start recording. Exception: {exception}", MessageSeverity.Error);
                }
            }
        }

        /// <summary>
        /// Exceptions from PlayAsync are not caught here; they reach the catch in
        /// HandleDetectionAsync and skip the Listening, Speaking and Inactive steps.
        /// </summary>
        private async Task playSoundAsync(DetectionFlowSettings settings)
        {
            if (settings.PlaySound)
            {
                _loggerService.Log("Starting playing sound", MessageSeverity.Trace);
                await _soundPlayerService.PlayAsync();
                _loggerService.Log("Sound playing finished", MessageSeverity.Trace);
            }
        }

        /// <summary>
        /// Returns the task directly instead of awaiting it; setSpeaking follows the same pattern.
        /// </summary>
        private Task setListening(DetectionFlowSettings settings, IConversationalAgentSessionWrapper agentSession)
        {
            if (settings.SetListening)
                return setStateAndWaitAsync(agentSession, ConversationalAgentState.Listening, settings.ListeningTimeInSeconds);
            else
                return Task.CompletedTask;
        }

        private Task setSpeaking(DetectionFlowSettings settings, IConversationalAgentSessionWrapper agentSession)
        {
            if (settings.SetSpeaking)
                return setStateAndWaitAsync(agentSession, ConversationalAgentState.Speaking, settings.SpeakingTimeInSeconds);
            else
                return Task.CompletedTask;
        }

        /// <summary>
        /// Requests the state, then waits, so the agent stays in that state for at least
        /// timeSeconds unless a later step changes it.
        /// </summary>
        private async Task setStateAndWaitAsync(IConversationalAgentSessionWrapper agentSession, ConversationalAgentState state, uint timeSeconds)
        {
            _loggerService.Log(
                $"Setting agent state to {state} to at least {timeSeconds} seconds", MessageSeverity.Trace);

            await requestStateChangeAsync(agentSession, state);
            // Seconds become milliseconds in uint arithmetic: a ListeningTimeInSeconds of 5 gives
            // a 5000 ms delay, and 0 gives a zero delay.
            await _taskService.Delay(timeSeconds * 1000);
        }

        private async Task stopSavingAudioFile(DetectionFlowSettings settings)
        {
            // The recorder is also stopped when it is still recording even though SaveAudioFile is
            // off, so a recording is not left running. Only UnauthorizedAccessException is caught
            // here; any other exception goes to the catch in HandleDetectionAsync, or from there to
            // its caller.
            if (settings.SaveAudioFile || _agentRecorder.IsRecording)
            {
                try
                {
                    _loggerService.Log("Stopping recording detected signal", MessageSeverity.Trace);
                    await _agentRecorder.StopAsync();
                    _loggerService.Log("Recording detected signal stopped", MessageSeverity.Trace);
                }
                catch (UnauthorizedAccessException)
                {
                    _loggerService.Log("Recording audio file cannot be stopped because application is not allowed to use microphonee",
                        MessageSeverity.Error);
                }
            }
        }

        private async Task requestForegroundActivation(DetectionFlowSettings settings,
            IConversationalAgentSessionWrapper agentSession)
        {
            // The request is made only when the setting is on and the app is not in the
            // foreground. Listening is requested first, then foreground activation; an exception
            // from RequestForegroundActivationAsync is not caught here.
            if (settings.RequestForegroundActivation && _applicationStatusService.IsAppNotInForeground)
            {
                _loggerService.Log("Requesting foreground activation", MessageSeverity.Trace);

                await requestStateChangeAsync(agentSession, ConversationalAgentState.Listening);
                await agentSession.RequestForegroundActivationAsync();

                _loggerService.Log("Foreground activation requested", MessageSeverity.Trace);
            }
            else if (settings.RequestForegroundActivation)
            {
                _loggerService.Log("No need to request foreground activation - app is already in foreground", MessageSeverity.Trace);
            }
        }

        /// <summary>
        /// Shared by HandleDetectionAsync and FinishDetectionAsync, so both paths end by releasing
        /// the session through the session handler.
        /// </summary>
        private void disposeSession()
        {
            _loggerService.Log("Disposing agent session", MessageSeverity.Trace);
            _sessionHandler.DisposeSession();
            _loggerService.Log("Agent session disposed", MessageSeverity.Trace);
        }
    }
}
