/*
 * Starts the app as its own process through AppProcess, sends it text commands and checks its
 * output, its local settings and the files in its local folder. Each test holds one process in a
 * using block and waits for output lines with WaitFor. app.Output is passed as the failure
 * message, so a timeout shows everything printed so far. The keyword test writes the task
 * registration and the detection-flow settings into local settings before the process starts, so
 * the app finds them already there.
 */
using MvaAppApiShared.Settings;
using MvaUwpApplication.ConversationalAgent;
using MvaUwpApplication.Services;
using MvaAppWinSdkShared.Context;
using System.IO;
using System.Linq;
using Windows.Storage;
using Xunit;

namespace Mva.Tests
{
    /// <summary>
    /// The app's jobs, run from its start command.
    /// </summary>
    public class AppJobsTests
    {
        /// <summary>
        /// Read fresh on each use; the app's log file and its .wav recordings are looked for in
        /// this folder.
        /// </summary>
        private static string LocalFolder => ApplicationData.Current.LocalFolder.Path;

        [Fact]
        public void StartShowsTheLogStoresTheProcessIdAndLaunchesTheCompanion()
        {
            using (var app = new AppProcess())
            {
                Assert.True(app.WaitFor("Program is ready!"), app.Output);
                Assert.Contains("Loading...", app.Output);
                Assert.Contains("| Version: 1.0.0.0 | Build type: Release (Signed)", app.Output);
                // The id is held as a string in local settings, hence the comparison with
                // Id.ToString().
                Assert.Equal(app.Process.Id.ToString(), ApplicationData.Current.LocalSettings.Values["MainProcessId"]);
                // The companion it launched logs into its log.
                Assert.True(app.WaitFor("Initializing SocketApiService"), app.Output);

                // Reading the file after the ready line checks that the same line also reaches the
                // log on disk, not only the output.
                var log = File.ReadAllText(Path.Combine(LocalFolder, "MvaApplicationOne_logs.txt"));
                Assert.Contains("Program is ready!", log);
            }
        }

        [Fact]
        public void KeywordRunsTheDetectionFlowWhenTheTaskIsRegistered()
        {
            var registerService = new ConversationalAgentBackgroundTaskRegisterService(new RecordingLoggerService());
            registerService.RegisterBackgroundTask(true);
            // One second each for listening and speaking keeps the whole flow short enough to wait
            // for.
            new AppSettingsContext(new LocalSettingsHandler()).DetectionFlowSettings = new DetectionFlowSettings
            {
                PlaySound = true, SaveAudioFile = true, SetListening = true, ListeningTimeInSeconds = 1, SetSpeaking = true, SpeakingTimeInSeconds = 1
            };
            // Taken before the process runs, so the Except further down counts only recordings
            // this run adds.
            var recordings = Directory.GetFiles(LocalFolder, "*.wav");

            using (var app = new AppProcess())
            {
                Assert.True(app.WaitFor("Program is ready!"), app.Output);
                app.Send("keyword Hey Mva");
                Assert.True(app.WaitFor("Signal detected"), app.Output);
                // Sent while the first detection is still being handled, so it is expected to be
                // dropped with the message checked below.
                app.Send("keyword");
                Assert.True(app.WaitFor("Detection handling finished"), app.Output);
                var output = app.Output;
                Assert.Contains("New signal detection during handling last one", output);

                var steps = new[] { "Signal detected: Hey Mva", "Starting recording", "Sound playing finished", "state: Listening", "state: Speaking",
                    "state: Inactive", "Audio saved to", "Agent session disposed", "Detection handling finished" };
                // IndexOf finds each step's first place in the whole output and gives -1 when a
                // step is missing. The sorted positions equal the original ones only if the steps
                // appear in this order, so Speaking logged before Listening would fail the next
                // checks.
                var positions = steps.Select(step => output.IndexOf(step)).ToArray();
                Assert.DoesNotContain(-1, positions);
                Assert.Equal(positions.OrderBy(p => p), positions);
                // Exactly one new recording is expected, although two keywords were sent.
                Assert.Single(Directory.GetFiles(LocalFolder, "*.wav").Except(recordings));

                registerService.RegisterBackgroundTask(false);
                app.Send("keyword");
                // No output line marks a keyword that is not handled, so the test waits a fixed
                // three seconds before counting lines.
                System.Threading.Thread.Sleep(3000);
                Assert.Equal(4, app.Output.Split('\n').Count(line => line.Contains("Detection from background task")));
            }
        }

        [Fact]
        public void SuspendEndsTheSessionAndActivateRelaunchesTheCompanionOnlyAfterIt()
        {
            using (var app = new AppProcess())
            {
                Assert.True(app.WaitFor("SocketApiService started"), app.Output);
                app.Send("activate");
                // Eventually is expected to return false here: within three seconds, an activate
                // sent before any suspend never brings a second companion.
                Assert.False(AppProcess.Eventually(() => AppProcess.CompanionCount > 1, 3));

                app.Send("suspend");
                Assert.True(app.WaitFor("Suspended"), app.Output);
                // Compared with true.Equals, so a missing or non-boolean value reads as not
                // suspended instead of failing a cast.
                Assert.True(AppProcess.Eventually(() => true.Equals(ApplicationData.Current.LocalSettings.Values["IsSuspended"])));
                app.Send("activate");
                // After the suspend, the same activate command is expected to bring the companion
                // count to two.
                Assert.True(AppProcess.Eventually(() => AppProcess.CompanionCount == 2), app.Output);
                Assert.True(AppProcess.Eventually(() => false.Equals(ApplicationData.Current.LocalSettings.Values["IsSuspended"])));

                app.Send("exit");
                // Allows twenty seconds for the exit command to end the process.
                Assert.True(app.Process.WaitForExit(20000));
                Assert.Contains("Exiting!", app.Output);
                Assert.Contains("Exited", app.Output);
            }
        }
    }
}
