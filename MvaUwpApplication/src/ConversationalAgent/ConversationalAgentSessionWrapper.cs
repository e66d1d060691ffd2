/*
 * Forwards every member to the one platform ConversationalAgentSession passed in at construction,
 * so the rest of the app can work against the IConversationalAgentSessionWrapper interface.
 * Events, properties and methods pass straight through to the wrapped session. Nothing is cached
 * or translated, apart from a fallback value for the signal name. Each event has its own lock
 * object, so adding and removing handlers on one event is serialized without blocking the other
 * events. Disposing the wrapper disposes the wrapped session, and
 * ConversationalAgentSessionHandler relies on this when it drops a session.
 */
using System.Collections.Generic;
using Windows.ApplicationModel.ConversationalAgent;
using Windows.Foundation;
using Windows.Media.Audio;

namespace MvaUwpApplication.ConversationalAgent
{
    internal class ConversationalAgentSessionWrapper : IConversationalAgentSessionWrapper
    {
        private readonly ConversationalAgentSession _conversationalAgentSession;

        /// <summary>
        /// One lock per event, used only in that event's add and remove accessors.
        /// </summary>
        private object _sessionInterruptedEventLocker = new object();
        private object _signalDetectedEventLocker = new object();
        private object _systemStateChangedEventLocker = new object();

        /// <summary>
        /// The session is stored as given; the caller must pass a non-null session, because nearly
        /// every member dereferences it directly.
        /// </summary>
        internal ConversationalAgentSessionWrapper(
            ConversationalAgentSession conversationalAgentSession)
        {
            _conversationalAgentSession = conversationalAgentSession;
        }

        /// <summary>
        /// Handlers are attached to the platform session itself. The sender they receive is
        /// therefore the ConversationalAgentSession, not this wrapper. Removing a handler needs a
        /// delegate equal to the one that was added.
        /// </summary>
        public event TypedEventHandler<ConversationalAgentSession, ConversationalAgentSessionInterruptedEventArgs> SessionInterrupted
        {
            add
            {
                lock (_sessionInterruptedEventLocker)
                {
                    _conversationalAgentSession.SessionInterrupted += value;
                }
            }
            remove
            {
                lock (_sessionInterruptedEventLocker)
                {
                    _conversationalAgentSession.SessionInterrupted -= value;
                }
            }
        }
        /// <summary>
        /// Same forwarding pattern as SessionInterrupted, guarded by its own lock.
        /// </summary>
        public event TypedEventHandler<ConversationalAgentSession, ConversationalAgentSignalDetectedEventArgs> SignalDetected
        {
            add
            {
                lock (_signalDetectedEventLocker)
                {
                    _conversationalAgentSession.SignalDetected += value;
                }
            }
            remove
            {
                lock (_signalDetectedEventLocker)
                {
                    _conversationalAgentSession.SignalDetected -= value;
                }
            }
        }
        /// <summary>
        /// Same forwarding pattern again, with its own lock, so subscribing here never waits on the
        /// other two events.
        /// </summary>
        public event TypedEventHandler<ConversationalAgentSession, ConversationalAgentSystemStateChangedEventArgs> SystemStateChanged
        {
            add
            {
                lock (_systemStateChangedEventLocker)
                {
                    _conversationalAgentSession.SystemStateChanged += value;
                }
            }
            remove
            {
                lock (_systemStateChangedEventLocker)
                {
                    _conversationalAgentSession.SystemStateChanged -= value;
                }
            }
        }



        /// <summary>
        /// Each of these properties reads the live value from the platform session on every access.
        /// </summary>
        public ConversationalAgentState AgentState => _conversationalAgentSession.AgentState;
        public bool IsIndicatorLightAvailable => _conversationalAgentSession.IsIndicatorLightAvailable;
        public bool IsInterrupted => _conversationalAgentSession.IsInterrupted;
        public bool IsInterruptible => _conversationalAgentSession.IsInterruptible;
        public bool IsScreenAvailable => _conversationalAgentSession.IsScreenAvailable;
        public bool IsUserAuthenticated => _conversationalAgentSession.IsUserAuthenticated;
        public bool IsVoiceActivationAvailable => _conversationalAgentSession.IsVoiceActivationAvailable;
        public bool IsSignalVerificationRequired
        {
            // Both the getter and the setter go through the session's Signal object, so both need
            // Signal to be non-null.
            get => _conversationalAgentSession.Signal.IsSignalVerificationRequired;
            set => _conversationalAgentSession.Signal.IsSignalVerificationRequired = value;
        }
        /// <summary>
        /// Falls back to the literal "UKNOWN" when either Signal or its SignalName is null, so this
        /// never returns null.
        /// </summary>
        public string SignalName => _conversationalAgentSession.Signal?.SignalName ?? "UKNOWN";


        /// <summary>
        /// Each synchronous method below has an async counterpart that returns the platform
        /// IAsyncOperation unchanged for callers to await.
        /// </summary>
        public AudioDeviceInputNode CreateAudioDeviceInputNode(AudioGraph graph)
        {
            return _conversationalAgentSession.CreateAudioDeviceInputNode(graph);
        }

        public IAsyncOperation<AudioDeviceInputNode> CreateAudioDeviceInputNodeAsync(AudioGraph graph)
        {
            return _conversationalAgentSession.CreateAudioDeviceInputNodeAsync(graph);
        }

        public void Dispose()
        {
            // If the wrapped session is null this does nothing. Otherwise the platform session is
            // released, and neither it nor this wrapper should be used afterwards.
            _conversationalAgentSession?.Dispose();
        }

        public string GetAudioCaptureDeviceId()
        {
            return _conversationalAgentSession.GetAudioCaptureDeviceId();
        }

        public IAsyncOperation<string> GetAudioCaptureDeviceIdAsync()
        {
            return _conversationalAgentSession.GetAudioCaptureDeviceIdAsync();
        }

        public object GetAudioClient()
        {
            return _conversationalAgentSession.GetAudioClient();
        }

        public IAsyncOperation<object> GetAudioClientAsync()
        {
            return _conversationalAgentSession.GetAudioClientAsync();
        }

        public string GetAudioRenderDeviceId()
        {
            return _conversationalAgentSession.GetAudioRenderDeviceId();
        }

        public IAsyncOperation<string> GetAudioRenderDeviceIdAsync()
        {
            return _conversationalAgentSession.GetAudioRenderDeviceIdAsync();
        }

        public uint GetSignalModelId()
        {
            return _conversationalAgentSession.GetSignalModelId();
        }

        public IAsyncOperation<uint> GetSignalModelIdAsync()
        {
            return _conversationalAgentSession.GetSignalModelIdAsync();
        }

        /// <summary>
        /// Gives the model ids the platform reports as supported, which can be compared against the
        /// LCID-based id that the handler sets.
        /// </summary>
        public IReadOnlyList<uint> GetSupportedSignalModelIds()
        {
            return _conversationalAgentSession.GetSupportedSignalModelIds();
        }

        public IAsyncOperation<IReadOnlyList<uint>> GetSupportedSignalModelIdsAsync()
        {
            return _conversationalAgentSession.GetSupportedSignalModelIdsAsync();
        }

        /// <summary>
        /// Returns the platform's update response unchanged; the wrapper neither checks it nor
        /// reacts to a refusal.
        /// </summary>
        public ConversationalAgentSessionUpdateResponse RequestAgentStateChange(ConversationalAgentState state)
        {
            return _conversationalAgentSession.RequestAgentStateChange(state);
        }

        public IAsyncOperation<ConversationalAgentSessionUpdateResponse> RequestAgentStateChangeAsync(ConversationalAgentState state)
        {
            return _conversationalAgentSession.RequestAgentStateChangeAsync(state);
        }

        public ConversationalAgentSessionUpdateResponse RequestForegroundActivation()
        {
            return _conversationalAgentSession.RequestForegroundActivation();
        }

        public IAsyncOperation<ConversationalAgentSessionUpdateResponse> RequestForegroundActivationAsync()
        {
            return _conversationalAgentSession.RequestForegroundActivationAsync();
        }

        public ConversationalAgentSessionUpdateResponse RequestInterruptible(bool interruptible)
        {
            return _conversationalAgentSession.RequestInterruptible(interruptible);
        }

        public IAsyncOperation<ConversationalAgentSessionUpdateResponse> RequestInterruptibleAsync(bool interruptible)
        {
            return _conversationalAgentSession.RequestInterruptibleAsync(interruptible);
        }

        /// <summary>
        /// Returns false when the platform declines the id. The handler calls the async form on the
        /// raw session and treats false as a failed creation.
        /// </summary>
        public bool SetSignalModelId(uint signalModelId)
        {
            return _conversationalAgentSession.SetSignalModelId(signalModelId);
        }

        public IAsyncOperation<bool> SetSignalModelIdAsync(uint signalModelId)
        {
            return _conversationalAgentSession.SetSignalModelIdAsync(signalModelId);
        }
    }
}
