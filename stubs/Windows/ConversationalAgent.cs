// Stand-in for Windows voice activation: the agent session over the platform's state. The host
// records the last detected keyword; the agent state follows the requested changes.
using System;
using System.Collections.Generic;
using Windows.Foundation;
using Windows.Media.Audio;

namespace Windows.ApplicationModel.ConversationalAgent
{
    public enum ConversationalAgentState
    {
        Inactive,
        Detecting,
        Listening,
        Working,
        Speaking,
        ListeningAndSpeaking
    }

    public enum ConversationalAgentSessionUpdateResponse
    {
        Success,
        Failed
    }

    public class ConversationalAgentSessionInterruptedEventArgs
    {
    }

    public class ConversationalAgentSignalDetectedEventArgs
    {
    }

    public class ConversationalAgentSystemStateChangedEventArgs
    {
    }

    public class ConversationalAgentSignal
    {
        public string SignalName { get; set; }
        public bool IsSignalVerificationRequired { get; set; }
    }

    public sealed class ConversationalAgentSession : IDisposable
    {
        private static readonly object _platformLock = new object();
        private static ConversationalAgentState _agentState = ConversationalAgentState.Inactive;
        private static ConversationalAgentSignal _signal;
        private static uint _signalModelId;

        /// <summary>
        /// What the host's voice activation saw last; null before any keyword.
        /// </summary>
        internal static void KeywordDetected(string signalName)
        {
            lock (_platformLock)
            {
                _signal = new ConversationalAgentSignal { SignalName = signalName };
                _agentState = ConversationalAgentState.Detecting;
            }
        }

        public static IAsyncOperation<ConversationalAgentSession> GetCurrentSessionAsync() => Async.Result(new ConversationalAgentSession());

        /// <summary>
        /// None of these three events is ever raised in this stub, unlike Windows. For example,
        /// Windows raises SignalDetected when the agent's activation signal is detected.
        /// </summary>
        public event TypedEventHandler<ConversationalAgentSession, ConversationalAgentSessionInterruptedEventArgs> SessionInterrupted;
        public event TypedEventHandler<ConversationalAgentSession, ConversationalAgentSignalDetectedEventArgs> SignalDetected;
        public event TypedEventHandler<ConversationalAgentSession, ConversationalAgentSystemStateChangedEventArgs> SystemStateChanged;

        public ConversationalAgentState AgentState
        {
            get { lock (_platformLock) { return _agentState; } }
        }

        public ConversationalAgentSignal Signal
        {
            get { lock (_platformLock) { return _signal; } }
        }

        public bool IsIndicatorLightAvailable => false;
        public bool IsInterrupted => false;
        public bool IsInterruptible { get; private set; } = true;
        public bool IsScreenAvailable => true;
        public bool IsUserAuthenticated => true;
        public bool IsVoiceActivationAvailable => true;

        /// <summary>
        /// The stub accepts any requested state and always reports Success. Windows can refuse a
        /// change and answer Failed.
        /// </summary>
        public ConversationalAgentSessionUpdateResponse RequestAgentStateChange(ConversationalAgentState state)
        {
            lock (_platformLock)
            {
                _agentState = state;
            }
            return ConversationalAgentSessionUpdateResponse.Success;
        }

        public IAsyncOperation<ConversationalAgentSessionUpdateResponse> RequestAgentStateChangeAsync(ConversationalAgentState state) =>
            Async.Result(RequestAgentStateChange(state));

        public ConversationalAgentSessionUpdateResponse RequestForegroundActivation() => ConversationalAgentSessionUpdateResponse.Success;

        public IAsyncOperation<ConversationalAgentSessionUpdateResponse> RequestForegroundActivationAsync() =>
            Async.Result(RequestForegroundActivation());

        public ConversationalAgentSessionUpdateResponse RequestInterruptible(bool interruptible)
        {
            IsInterruptible = interruptible;
            return ConversationalAgentSessionUpdateResponse.Success;
        }

        public IAsyncOperation<ConversationalAgentSessionUpdateResponse> RequestInterruptibleAsync(bool interruptible) =>
            Async.Result(RequestInterruptible(interruptible));

        public AudioDeviceInputNode CreateAudioDeviceInputNode(AudioGraph graph) => new AudioDeviceInputNode(graph);

        public IAsyncOperation<AudioDeviceInputNode> CreateAudioDeviceInputNodeAsync(AudioGraph graph) => Async.Result(CreateAudioDeviceInputNode(graph));

        public string GetAudioCaptureDeviceId() => "default";

        public IAsyncOperation<string> GetAudioCaptureDeviceIdAsync() => Async.Result(GetAudioCaptureDeviceId());

        public string GetAudioRenderDeviceId() => "default";

        public IAsyncOperation<string> GetAudioRenderDeviceIdAsync() => Async.Result(GetAudioRenderDeviceId());

        /// <summary>
        /// There is no audio client here.
        /// </summary>
        public object GetAudioClient() => null;

        public IAsyncOperation<object> GetAudioClientAsync() => Async.Result(GetAudioClient());

        public uint GetSignalModelId()
        {
            lock (_platformLock) { return _signalModelId; }
        }

        public IAsyncOperation<uint> GetSignalModelIdAsync() => Async.Result(GetSignalModelId());

        public bool SetSignalModelId(uint signalModelId)
        {
            lock (_platformLock) { _signalModelId = signalModelId; }
            return true;
        }

        public IAsyncOperation<bool> SetSignalModelIdAsync(uint signalModelId) => Async.Result(SetSignalModelId(signalModelId));

        /// <summary>
        /// The stub reports only the model id last set, or zero. Windows lists every signal model
        /// the platform supports.
        /// </summary>
        public IReadOnlyList<uint> GetSupportedSignalModelIds() => new[] { GetSignalModelId() };

        public IAsyncOperation<IReadOnlyList<uint>> GetSupportedSignalModelIdsAsync() => Async.Result(GetSupportedSignalModelIds());

        public void Dispose()
        {
        }
    }
}
