/*
 * Declares a disposable recorder that is started against a session wrapper and stopped
 * asynchronously. It hands byte lists to subscribers through DataAvailable or DataDiscarded.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MvaUwpApplication.ConversationalAgent
{
    public interface IConversationalAgentRecorder : IDisposable
    {
        Task StartAsync(IConversationalAgentSessionWrapper session);
        Task StopAsync();
        bool IsRecording { get; }

        event Action<List<byte>> DataDiscarded;
        event Action<List<byte>> DataAvailable;
    }
}
