/*
 * Declares a disposable wrapper that mirrors the platform ConversationalAgentSession: its three
 * events, its state flags, and its request, audio-device and signal-model operations. Every
 * operation comes in a pair, an IAsyncOperation form and a blocking form with the same result
 * type, so a caller can pick whichever suits its context.
 */
using System;
using System.Collections.Generic;
using Windows.Foundation;
using ConversationalAgentSession = Windows.ApplicationModel.ConversationalAgent.ConversationalAgentSession;

namespace MvaUwpApplication.ConversationalAgent
{
    public interface IConversationalAgentSessionWrapper : IDisposable
    {
        /// <summary>
        /// The event senders are typed as the underlying platform ConversationalAgentSession, not
        /// this wrapper, so handlers receive the platform object.
        /// </summary>
        event TypedEventHandler<ConversationalAgentSession, Windows.ApplicationModel.ConversationalAgent.ConversationalAgentSessionInterruptedEventArgs> SessionInterrupted;
        event TypedEventHandler<ConversationalAgentSession, Windows.ApplicationModel.ConversationalAgent.ConversationalAgentSignalDetectedEventArgs> SignalDetected;
        event TypedEventHandler<ConversationalAgentSession, Windows.ApplicationModel.ConversationalAgent.ConversationalAgentSystemStateChangedEventArgs> SystemStateChanged;
        /// <summary>
        /// Unlike the nullable AgentState on the session handler, this value is never null.
        /// </summary>
        Windows.ApplicationModel.ConversationalAgent.ConversationalAgentState AgentState { get; }
        bool IsIndicatorLightAvailable { get; }
        bool IsInterrupted { get; }

        bool IsInterruptible { get; }
        bool IsScreenAvailable { get; }
        bool IsUserAuthenticated { get; }
        bool IsVoiceActivationAvailable { get; }
        /// <summary>
        /// This is the only settable member; every other state property here is read-only.
        /// </summary>
        bool IsSignalVerificationRequired { get; set; }
        string SignalName { get; }
        IAsyncOperation<Windows.ApplicationModel.ConversationalAgent.ConversationalAgentSessionUpdateResponse> RequestInterruptibleAsync(bool interruptible);

        Windows.ApplicationModel.ConversationalAgent.ConversationalAgentSessionUpdateResponse RequestInterruptible(
            bool interruptible);
        IAsyncOperation<Windows.ApplicationModel.ConversationalAgent.ConversationalAgentSessionUpdateResponse> RequestAgentStateChangeAsync(Windows.ApplicationModel.ConversationalAgent.ConversationalAgentState state);
        Windows.ApplicationModel.ConversationalAgent.ConversationalAgentSessionUpdateResponse RequestAgentStateChange(
            Windows.ApplicationModel.ConversationalAgent.ConversationalAgentState state);

        IAsyncOperation<Windows.ApplicationModel.ConversationalAgent.ConversationalAgentSessionUpdateResponse> RequestForegroundActivationAsync();
        Windows.ApplicationModel.ConversationalAgent.ConversationalAgentSessionUpdateResponse RequestForegroundActivation();
        /// <summary>
        /// The audio client is typed as object, so callers must cast it to the type they expect.
        /// </summary>
        IAsyncOperation<object> GetAudioClientAsync();
        object GetAudioClient();
        /// <summary>
        /// Builds an input node for the session's audio device inside the AudioGraph the caller
        /// passes in.
        /// </summary>
        IAsyncOperation<Windows.Media.Audio.AudioDeviceInputNode> CreateAudioDeviceInputNodeAsync(
            Windows.Media.Audio.AudioGraph graph);
        Windows.Media.Audio.AudioDeviceInputNode CreateAudioDeviceInputNode(Windows.Media.Audio.AudioGraph graph);

        IAsyncOperation<string> GetAudioCaptureDeviceIdAsync();

        string GetAudioCaptureDeviceId();
        IAsyncOperation<string> GetAudioRenderDeviceIdAsync();
        string GetAudioRenderDeviceId();
        /// <summary>
        /// Signal model ids are uint values. SetSignalModelId reports its outcome as a bool, and
        /// GetSupportedSignalModelIds lists the ids the session offers.
        /// </summary>
        IAsyncOperation<uint> GetSignalModelIdAsync();
        uint GetSignalModelId();
        IAsyncOperation<bool> SetSignalModelIdAsync(uint signalModelId);
        bool SetSignalModelId(uint signalModelId);
        IAsyncOperation<IReadOnlyList<uint>> GetSupportedSignalModelIdsAsync();
        IReadOnlyList<uint> GetSupportedSignalModelIds();
    }
}
