/*
 * Plays a sound file from the package's Assets folder and returns only after playback ends or
 * fails. A semaphore lets one PlayAsync run at a time, because each run shares the _isPlaying flag
 * with the MediaEnded and MediaFailed handlers, which clear it to end the polling loop. Errors
 * while loading or playing are logged, not thrown.
 */
using MvaAppShared.Logging;
using System;
using System.ComponentModel.Design;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Storage;

namespace MvaUwpApplication.Services
{
    /// <summary>
    /// Allow to play sound.
    /// </summary>
    public class SoundPlayerService : ISoundPlayerService
    {
        private readonly MvaAppShared.Logging.ILoggerService _loggerService;
        private readonly MvaAppShared.ITaskService _taskService;
        /// <summary>
        /// Count of one: concurrent callers wait in line instead of overwriting each other's
        /// _isPlaying.
        /// </summary>
        private readonly SemaphoreSlim _semaphore;

        private bool _isPlaying;

        private string _fileToPlayFolder
        {
            get
            {
                return "Assets";
            }
        }

        private string _fileToPlay
        {
            get
            {
                return "phrase_detected.wav";
            }
        }

        public SoundPlayerService(MvaAppShared.Logging.ILoggerService loggerService, MvaAppShared.ITaskService taskService)
        {
            _loggerService = loggerService;
            _taskService = taskService;
            _semaphore = new SemaphoreSlim(1, 1);
        }

        //play sound from project
        public async Task PlayAsync()
        {
            await _semaphore.WaitAsync();
            MediaPlayer player = new MediaPlayer();

            try
            {
                try
                {
                    // MediaEnded or MediaFailed clears _isPlaying, which ends the wait loop below.
                    player.MediaEnded += player_MediaEnded;
                    player.MediaFailed += player_MediaFailed;
                    // Without autoplay, assigning Source does not start playback, so the flag is
                    // set before the sound can begin.
                    player.AutoPlay = false;

                    _loggerService.Log($"{nameof(SoundPlayerService)}: Loading file from {_fileToPlayFolder} folder", MessageSeverity.Trace);
                    // A missing folder or file throws here; the catch logs it and the caller still
                    // gets a completed task.
                    StorageFolder folder = await Package.Current.InstalledLocation.GetFolderAsync(_fileToPlayFolder);
                    StorageFile file = await folder.GetFileAsync(_fileToPlay);

                    player.Source = MediaSource.CreateFromStorageFile(file);
                    _loggerService.Log($"{nameof(SoundPlayerService)}: file {_fileToPlay} loaded. Starting playback", MessageSeverity.Trace);
                    // Set before playing, so an end or failure that comes at once is not missed.
                    _isPlaying = true;
                    player.Play();
                    _loggerService.Log($"{nameof(SoundPlayerService)}: playback started", MessageSeverity.Trace);

                    // Polls every 50 ms until playback ends or fails.
                    while (_isPlaying)
                    {
                        await _taskService.Delay(50);
                    }
                }
                catch (Exception ex)
                {
                    _loggerService.Log($"{nameof(SoundPlayerService)}: exception occured during playback: {ex.GetType()}: {ex.Message}", MessageSeverity.Error);
                    // Cleared so the flag is not left set for the next call.
                    _isPlaying = false;
                }
            }
            finally
            {
                // Runs after success or failure, so the player is freed and the next waiting
                // caller is released; without the release every later call would block forever.
                player.Dispose();
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Raised when the sound finishes; clearing the flag lets PlayAsync leave its loop at the
        /// next 50 ms check.
        /// </summary>
        private void player_MediaEnded(MediaPlayer sender, object args)
        {
            _isPlaying = false;
            _loggerService.Log($"{nameof(SoundPlayerService)}: playback finished", MessageSeverity.Trace);
        }

        private void player_MediaFailed(MediaPlayer sender, MediaPlayerFailedEventArgs args)
        {
            _isPlaying = false;
            _loggerService.Log($"{nameof(SoundPlayerService)}: playback failed: {args.ErrorMessage}", MessageSeverity.Error);
        }
    }
}
