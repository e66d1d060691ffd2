// Stand-in for Windows audio: an audio graph whose device input is silence and whose file output
// writes a real WAV file, and a media player that plays a WAV file for its length and fails on
// any other file.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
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
        /// <summary>
        /// The render category is ignored here. Windows keeps it on the settings object and uses it
        /// for the graph's audio stream.
        /// </summary>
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

        /// <summary>
        /// Creation always succeeds in this stub. Windows can report a failure status, such as
        /// DeviceNotAvailable, instead of a graph.
        /// </summary>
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

        /// <summary>
        /// Only a file output destination is affected, and it is just marked as having input.
        /// Windows routes the audio to any destination node.
        /// </summary>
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

    public sealed class MediaPlayerFailedEventArgs
    {
        internal MediaPlayerFailedEventArgs(string errorMessage) { ErrorMessage = errorMessage; }

        public string ErrorMessage { get; }
    }

    public sealed class MediaPlayer : IDisposable
    {
        private Timer _timer;

        /// <summary>
        /// AutoPlay is never read in this stub, so setting Source starts nothing and playback
        /// begins only with Play. In Windows, when AutoPlay is true, playback starts as soon as a
        /// source is set.
        /// </summary>
        public bool AutoPlay { get; set; } = true;

        public IMediaPlaybackSource Source { get; set; }

        public event TypedEventHandler<MediaPlayer, object> MediaEnded;

        public event TypedEventHandler<MediaPlayer, MediaPlayerFailedEventArgs> MediaFailed;

        /// <summary>
        /// Plays the WAV source for its length, then raises MediaEnded; a source that is no WAV file
        /// raises MediaFailed at once.
        /// </summary>
        public void Play()
        {
            var duration = ((MediaSource)Source).ReadDuration();
            _timer = new Timer(_ =>
            {
                if (duration == null)
                {
                    MediaFailed?.Invoke(this, new MediaPlayerFailedEventArgs("The source is no WAV file"));
                }
                else
                {
                    MediaEnded?.Invoke(this, null);
                }
            }, null, duration ?? TimeSpan.Zero, Timeout.InfiniteTimeSpan);
        }

        public void Dispose() => _timer?.Dispose();
    }
}

namespace Windows.Media.Core
{
    using Windows.Media.Playback;

    public sealed class MediaSource : IMediaPlaybackSource, IDisposable
    {
        private readonly IStorageFile _file;

        private MediaSource(IStorageFile file) { _file = file; }

        /// <summary>
        /// The file is read when it is played.
        /// </summary>
        public static MediaSource CreateFromStorageFile(IStorageFile file) => new MediaSource(file);

        /// <summary>
        /// From the WAV header: the data chunk's length over the byte rate; null when the file is
        /// no WAV file.
        /// </summary>
        internal TimeSpan? ReadDuration()
        {
            var header = new byte[44];
            using (var stream = File.OpenRead(_file.Path))
            {
                if (stream.Read(header, 0, header.Length) < header.Length || Encoding.ASCII.GetString(header, 0, 4) != "RIFF" || Encoding.ASCII.GetString(header, 8, 4) != "WAVE")
                {
                    return null;
                }
            }
            int byteRate = BitConverter.ToInt32(header, 28);
            int dataLength = BitConverter.ToInt32(header, 40);
            return byteRate > 0 && dataLength >= 0 ? TimeSpan.FromSeconds((double)dataLength / byteRate) : (TimeSpan?)null;
        }

        public void Dispose() { }
    }
}
