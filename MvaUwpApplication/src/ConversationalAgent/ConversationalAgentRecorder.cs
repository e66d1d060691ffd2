/*
 * _audioGraph being non-null is the recording state, and IsRecording only tests it. StartAsync
 * builds a graph that feeds the session's audio input into a file node and stores it. StopAsync
 * and Dispose both go through stopRecordingAsync, which finalizes and reads the file and clears
 * that state. One semaphore guards every change of state, so a start and a stop cannot interleave.
 * Events are raised only after the semaphore is released.
 */
using MvaAppShared.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Media.Audio;
using Windows.Storage;

namespace MvaUwpApplication.ConversationalAgent
{
    /// <summary>
    /// Records the session's audio input from StartAsync to StopAsync into a WAV file in the local
    /// folder. A stopped recording raises DataAvailable with the file's bytes; one that is disposed
    /// while still recording is deleted and raises DataDiscarded.
    /// </summary>
    public class ConversationalAgentRecorder : IConversationalAgentRecorder
    {
        private readonly ILoggerService _loggerService;
        /// <summary>
        /// Allows one holder at a time. Both StartAsync and stopRecordingAsync take it, so the two
        /// graph fields always change together.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);

        /// <summary>
        /// These fields are non-null from the end of a successful StartAsync until the next stop.
        /// </summary>
        private AudioGraph _audioGraph;
        private AudioFileOutputNode _fileOutputNode;

        public ConversationalAgentRecorder(ILoggerService loggerService)
        {
            _loggerService = loggerService;
        }

        public event Action<List<byte>> DataDiscarded;
        public event Action<List<byte>> DataAvailable;

        public bool IsRecording => _audioGraph != null;

        public async Task StartAsync(IConversationalAgentSessionWrapper session)
        {
            await _semaphoreSlim.WaitAsync().ConfigureAwait(false);
            try
            {
                // A second start while recording returns without touching the running graph.
                if (IsRecording)
                {
                    return;
                }

                var graphResult = await AudioGraph.CreateAsync(new AudioGraphSettings(AudioRenderCategory.Speech));
                if (graphResult.Status != AudioGraphCreationStatus.Success)
                {
                    throw new InvalidOperationException($"Cannot create audio graph: {graphResult.Status}");
                }

                // The file name has second precision. GenerateUniqueName adds a suffix when two
                // recordings start in the same second.
                var file = await ApplicationData.Current.LocalFolder.CreateFileAsync($"detection_{DateTime.Now:yyyyMMdd_HHmmss}.wav", CreationCollisionOption.GenerateUniqueName);
                var fileResult = await graphResult.Graph.CreateFileOutputNodeAsync(file);
                if (fileResult.Status != AudioFileNodeCreationStatus.Success)
                {
                    // The graph is not stored in _audioGraph yet, so it is disposed here because
                    // no other path would release it.
                    graphResult.Graph.Dispose();
                    throw new InvalidOperationException($"Cannot create audio file output: {fileResult.Status}");
                }

                // The session wrapper creates the input node on this graph. Its output is then
                // wired to the file node.
                var inputNode = await session.CreateAudioDeviceInputNodeAsync(graphResult.Graph);
                inputNode.AddOutgoingConnection(fileResult.FileOutputNode);

                // The fields are set only after every node exists, so a throw above leaves
                // IsRecording false.
                _audioGraph = graphResult.Graph;
                _fileOutputNode = fileResult.FileOutputNode;
                _audioGraph.Start();
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        public async Task StopAsync()
        {
            // DataAvailable is raised after stopRecordingAsync has released the semaphore, so a
            // handler can start a new recording.
            var data = await stopRecordingAsync().ConfigureAwait(false);
            if (data != null)
            {
                DataAvailable?.Invoke(data);
            }
        }

        public void Dispose()
        {
            // The path is read before stopping, because stopRecordingAsync clears _fileOutputNode.
            var path = _fileOutputNode?.File.Path;
            // Dispose is synchronous, so it blocks on the async stop.
            var data = stopRecordingAsync().GetAwaiter().GetResult();
            if (data != null)
            {
                // The bytes are already in data, so after the file is deleted, handlers get the
                // bytes only.
                File.Delete(path);
                DataDiscarded?.Invoke(data);
            }
        }

        /// <summary>
        /// Null when nothing was being recorded.
        /// </summary>
        private async Task<List<byte>> stopRecordingAsync()
        {
            await _semaphoreSlim.WaitAsync().ConfigureAwait(false);
            try
            {
                if (!IsRecording)
                {
                    return null;
                }

                // The graph stops before the file is finalized, so the file is complete when the
                // graph is disposed and the file is read below.
                _audioGraph.Stop();
                await _fileOutputNode.FinalizeAsync();
                _audioGraph.Dispose();
                // The path is kept before the fields are cleared, for the log line and the read
                // that follow.
                var path = _fileOutputNode.File.Path;
                _audioGraph = null;
                _fileOutputNode = null;

                _loggerService.Log($"Audio saved to {path}", MessageSeverity.Info);
                // The whole file is read into memory, so a long recording is held in memory in
                // full.
                return File.ReadAllBytes(path).ToList();
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }
    }
}
