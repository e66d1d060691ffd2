// Stand-in for Windows audio: an audio graph whose device input is silence and whose file output
// writes a real WAV file, and a media player that plays a WAV file for its length.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;

namespace Windows.Media.Audio
{
    public enum AudioRenderCategory
    {
        Other,
        ForegroundOnlyMedia,
        BackgroundCapableMedia,
        Communications,
        Alerts,
        SoundEffects,
        GameEffects,
        GameMedia,
        GameChat,
        Speech,
        Movie,
        Media
    }

    public enum AudioGraphCreationStatus
    {
        Success,
        DeviceNotAvailable,
        FormatNotSupported,
        UnknownFailure
    }

    public enum AudioFileNodeCreationStatus
    {
        Success,
        FileNotFound,
        InvalidFileType,
        FormatNotSupported,
        UnknownFailure
    }

    public class AudioGraphSettings
    {
        public AudioGraphSettings(AudioRenderCategory audioRenderCategory) { }
    }

    public class CreateAudioGraphResult
    {
        public AudioGraphCreationStatus Status { get; internal set; }
        public AudioGraph Graph { get; internal set; }
    }

    public class CreateAudioFileOutputNodeResult
    {
        public AudioFileNodeCreationStatus Status { get; internal set; }
        public AudioFileOutputNode FileOutputNode { get; internal set; }
    }

    public interface IAudioNode : IDisposable
    {
    }

    public sealed class AudioGraph : IDisposable
    {
        internal const int SampleRate = 16000;
        private readonly Stopwatch _running = new Stopwatch();

        public static IAsyncOperation<CreateAudioGraphResult> CreateAsync(AudioGraphSettings settings) =>
            Async.Result(new CreateAudioGraphResult { Status = AudioGraphCreationStatus.Success, Graph = new AudioGraph() });

        public IAsyncOperation<CreateAudioFileOutputNodeResult> CreateFileOutputNodeAsync(IStorageFile file) =>
            Async.Result(new CreateAudioFileOutputNodeResult { Status = AudioFileNodeCreationStatus.Success, FileOutputNode = new AudioFileOutputNode(this, file) });

        public void Start() => _running.Start();

        public void Stop() => _running.Stop();

        /// <summary>
        /// How many samples the graph has moved while started.
        /// </summary>
        internal long SamplesProcessed => _running.ElapsedMilliseconds * SampleRate / 1000;

        public void Dispose() => _running.Stop();
    }

    public class AudioDeviceInputNode : IAudioNode
    {
        internal AudioDeviceInputNode(AudioGraph graph) { }

        public void AddOutgoingConnection(IAudioNode destination)
        {
            if (destination is AudioFileOutputNode fileOutput)
            {
                fileOutput.HasInput = true;
            }
        }

        public void Dispose() { }
    }

    public class AudioFileOutputNode : IAudioNode
    {
        private readonly AudioGraph _graph;

        internal AudioFileOutputNode(AudioGraph graph, IStorageFile file)
        {
            _graph = graph;
            File = file;
        }

        public IStorageFile File { get; }

        internal bool HasInput;

        /// <summary>
        /// Writes what reached the node, 16-bit mono PCM: silence for as long as the graph ran
        /// with an input connected.
        /// </summary>
        public IAsyncOperation<Windows.Media.Transcoding.TranscodeFailureReason> FinalizeAsync()
        {
            int dataLength = HasInput ? (int)_graph.SamplesProcessed * 2 : 0;
            using (var writer = new BinaryWriter(global::System.IO.File.Create(File.Path)))
            {
                writer.Write("RIFF".ToCharArray());
                writer.Write(36 + dataLength);
                writer.Write("WAVEfmt ".ToCharArray());
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(AudioGraph.SampleRate);
                writer.Write(AudioGraph.SampleRate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write("data".ToCharArray());
                writer.Write(dataLength);
                writer.Write(new byte[dataLength]);
            }
            return Async.Result(Windows.Media.Transcoding.TranscodeFailureReason.None);
        }

        public void Dispose() { }
    }
}

namespace Windows.Media.Transcoding
{
    public enum TranscodeFailureReason
    {
        None,
        Unknown,
        InvalidProfile,
        CodecNotFound
    }
}

namespace Windows.Media.Playback
{
    using Windows.Media.Core;

    public interface IMediaPlaybackSource
    {
    }

    public sealed class MediaPlayer : IDisposable
    {
        private Timer _timer;

        public bool AutoPlay { get; set; } = true;

        public IMediaPlaybackSource Source { get; set; }

        public event TypedEventHandler<MediaPlayer, object> MediaEnded;

        /// <summary>
        /// Plays the WAV source for its length, then raises MediaEnded.
        /// </summary>
        public void Play()
        {
            var source = (MediaSource)Source;
            _timer = new Timer(_ => MediaEnded?.Invoke(this, null), null, source.Duration, Timeout.InfiniteTimeSpan);
        }

        public void Dispose() => _timer?.Dispose();
    }
}

namespace Windows.Media.Core
{
    using Windows.Media.Playback;

    public sealed class MediaSource : IMediaPlaybackSource, IDisposable
    {
        private MediaSource(TimeSpan duration) { Duration = duration; }

        /// <summary>
        /// From the WAV header: the data chunk's length over the byte rate.
        /// </summary>
        public static MediaSource CreateFromStorageFile(IStorageFile file)
        {
            using (var reader = new BinaryReader(File.OpenRead(file.Path)))
            {
                reader.BaseStream.Seek(28, SeekOrigin.Begin);
                int byteRate = reader.ReadInt32();
                reader.BaseStream.Seek(40, SeekOrigin.Begin);
                int dataLength = reader.ReadInt32();
                return new MediaSource(TimeSpan.FromSeconds((double)dataLength / byteRate));
            }
        }

        public TimeSpan Duration { get; }

        public void Dispose() { }
    }
}
