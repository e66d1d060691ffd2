/*
 * Lazily creates and caches a single platform conversational agent session, wrapped in an
 * IConversationalAgentSessionWrapper, for the rest of the app. GetSessionAsync runs creation
 * through a one-slot semaphore, so concurrent callers share one prepareAgentAsync run and then get
 * the same cached wrapper. Creation gets the current platform session, applies a signal model id
 * taken from the keyword activation settings, and asks for the session not to be interruptible.
 * Any failure leaves the cache null and sets FailedToCreateSession. DisposeSession and
 * CleanCurrentSessionAsync empty the cache, so the next GetSessionAsync builds a new session.
 */
using MvaAppShared.Logging;
using MvaUwpApplication.Services;
using System;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel.ConversationalAgent;

namespace MvaUwpApplication.ConversationalAgent
{
    public class ConversationalAgentSessionHandler : IConversationalAgentSessionHandler
    {
        private readonly ILoggerService _loggerService;
        private readonly IAppSettingsContext _appSettingsContext;
        /// <summary>
        /// One slot only, so at most one caller at a time checks and fills the cache in
        /// GetSessionAsync.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim;

        private IConversationalAgentSessionWrapper _cachedAgentSession;


        public ConversationalAgentSessionHandler(
            ILoggerService loggerService, IAppSettingsContext appSettingsContext)
        {
            _loggerService = loggerService;
            _appSettingsContext = appSettingsContext;
            _semaphoreSlim = new SemaphoreSlim(1, 1);
        }

        /// <summary>
        /// True whenever a wrapper is cached; it does not query the platform session itself.
        /// </summary>
        public bool IsSessionActive => _cachedAgentSession != null;

        public ConversationalAgentState? AgentState
        {
            get
            {
                try
                {
                    // Any exception from reading the state is swallowed, so callers get null both
                    // when no session is cached and when the read fails.
                    return _cachedAgentSession?.AgentState;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Recomputed on each creation attempt, so a later successful attempt clears it; while a
        /// session stays cached the flag is not touched.
        /// </summary>
        public bool FailedToCreateSession { get; private set; } = false;

        public async Task<IConversationalAgentSessionWrapper> GetSessionAsync()
        {
            await _semaphoreSlim.WaitAsync().ConfigureAwait(false);
            try
            {
                // Create only when empty; after a failure the cache stays null, so the next call
                // tries again.
                if (_cachedAgentSession == null)
                {
                    _cachedAgentSession = await prepareAgentAsync().ConfigureAwait(false);
                    FailedToCreateSession = _cachedAgentSession == null;
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                _loggerService.Log($"UnauthorizedAccessException thrown. Possible cause: EnableLUA value is not set to 1. " +
                        $"Use MvaHelper to fix. Full exception:{Environment.NewLine}{ex}", MessageSeverity.Error);
                FailedToCreateSession = true;
            }
            catch (Exception ex)
            {
                _loggerService.Log($"Cannot create ConversationalAgentSession. " +
                    $"Exception:{Environment.NewLine}{ex}." +
                    $"{Environment.NewLine}InnerException: {ex.InnerException}", MessageSeverity.Error);
                FailedToCreateSession = true;
            }
            finally
            {
                _semaphoreSlim.Release();
            }

            // Returns null after any failure, so callers must check the result or
            // FailedToCreateSession.
            return _cachedAgentSession;
        }

        public void DisposeSession()
        {
            if (_cachedAgentSession != null)
            {
                _cachedAgentSession.Dispose();
                _cachedAgentSession = null;
            }
        }

        public async Task CleanCurrentSessionAsync()
        {
            if(_cachedAgentSession != null)
            {
                // The state change is requested on the still-live session; DisposeSession then
                // releases it and empties the cache.
                await _cachedAgentSession.RequestAgentStateChangeAsync(ConversationalAgentState.Inactive);
                DisposeSession();
            }
        }

        private async Task<IConversationalAgentSessionWrapper> prepareAgentAsync()
        {
            ConversationalAgentSession agentSession = await ConversationalAgentSession.GetCurrentSessionAsync();
            if (agentSession == null)
            {
                _loggerService.Log("Cannot get Current Agent Session", MessageSeverity.Error);
                return null;
            }


            var conversationalAgentSessionWrapper = new ConversationalAgentSessionWrapper(agentSession);

            var keywordActivationModel = _appSettingsContext.KeywordActivationModel;
            if (keywordActivationModel?.CultureInfo != null)
            {
                try
                {
                    // The culture's LCID is cast to uint and used directly as the signal model id,
                    // so an LCID of 1033 requests model 1033.
                    var modelId = (uint)keywordActivationModel.CultureInfo.LCID;

                    _loggerService.Log($"Setting model id for Agent Session: {modelId}");

                    // A false result is turned into an ArgumentException, so the catch below
                    // handles a declined id the same way as an ArgumentException from the call.
                    if (!await agentSession.SetSignalModelIdAsync(modelId))
                    {
                        throw new ArgumentException($"The system declined the signal model id {modelId}");
                    }
                }
                catch (ArgumentException)
                {
                    // Disposing the wrapper also disposes the platform session it holds, so the
                    // rejected session is released before null is returned.
                    conversationalAgentSessionWrapper.Dispose();
                    FailedToCreateSession = true;

                    _loggerService.Log($"Cannot set Voice Assistant language (Signal ModelId)", MessageSeverity.Error);

                    return null;
                }
            }
            else
            {
                // With no culture, no model id is set, but the session is still prepared and
                // returned.
                _loggerService.Log($"Keyword Activation Model - language not set!", MessageSeverity.Error);
            }


            _loggerService.Log("Requesting interruptible");

            // The returned update response is not checked.
            await conversationalAgentSessionWrapper.RequestInterruptibleAsync(false);

            _loggerService.Log("Requesting interruptible finished");

            return conversationalAgentSessionWrapper;
        }

    }
}
