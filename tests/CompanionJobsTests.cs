/*
 * Launches the app as a process and checks the companion it starts. The companion's log line and
 * the reply to the app's request should appear in the app's output, it should answer on the
 * socket, and it should exit when the app is killed. SocketApiTests then shares one RunningApp
 * across its tests through IClassFixture. Those tests send commands with SocketClient and check
 * the effects in the registry, the background-task list and local settings. Answer asserts the Ok
 * result before reading the JSON payload, so a failed command fails the test at the call.
 */
using MvaAppApiShared;
using MvaAppApiShared.Info;
using MvaAppApiShared.Settings;
using MvaAppApiShared.SocketApi;
using MvaAppNetFrameworkShared.Services;
using MvaAppWinSdkShared.Context;
using MvaUwpApplication.Services;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using Windows.ApplicationModel.Background;
using Windows.Storage;
using Xunit;

namespace Mva.Tests
{
    /// <summary>
    /// The companion's jobs, run from the app's start command.
    /// </summary>
    public class CompanionJobsTests
    {
        [Fact]
        public void TheAppLaunchesTheCompanionWhichJoinsBothChannelsServesItsSocketAndExitsWithTheApp()
        {
            // Set before launch; the app's output is expected to report this value as allowed.
            new PrivacySettingsService(new RegistryService()).AllowAppsToAccessYourMicrophone = true;
            using (var app = new AppProcess())
            {
                // Its log line reaches the app's log; the app's request reaches it.
                Assert.True(app.WaitFor("SocketApiService started"), app.Output);
                Assert.True(app.WaitFor("\"Allow apps access to your microphone\" is now allowed"), app.Output);

                // The payload is JSON, so the path comes back quoted and is deserialized before
                // the comparison.
                var localPath = SocketClient.Request(SocketCommand.GetLocalPath).SerializedReturnObject;
                Assert.Equal(ApplicationData.Current.LocalFolder.Path, JsonConvert.DeserializeObject<string>(localPath));

                // Killed without the exit command; the companion count is still expected to drop
                // to zero.
                app.Process.Kill();
                Assert.True(AppProcess.Eventually(() => AppProcess.CompanionCount == 0), "the companion exits with the app");
            }
        }
    }

    /// <summary>
    /// Blocks in its constructor until the socket service has started, so tests can send commands
    /// as soon as they get the fixture. xUnit creates one instance per test class and shares it
    /// across that class's tests.
    /// </summary>
    public class RunningApp : AppProcess
    {
        public RunningApp()
        {
            Assert.True(WaitFor("SocketApiService started"), Output);
        }
    }

    /// <summary>
    /// The socket API of one running app and its companion.
    /// </summary>
    public class SocketApiTests : IClassFixture<RunningApp>
    {
        private readonly RunningApp _app;
        private readonly AppSettingsContext _settings = new AppSettingsContext(new LocalSettingsHandler());

        public SocketApiTests(RunningApp app)
        {
            _app = app;
        }

        /// <summary>
        /// Sends the command, requires an Ok result and deserializes the returned JSON as T.
        /// </summary>
        private static T Answer<T>(SocketCommand command, object argument = null)
        {
            var response = SocketClient.Request(command, argument);
            Assert.Equal(SocketResponseResult.Ok, response.Result);
            return JsonConvert.DeserializeObject<T>(response.SerializedReturnObject);
        }

        /// <summary>
        /// Looks the task up by its name in the system's registration list.
        /// </summary>
        private static bool IsTaskRegistered => BackgroundTaskRegistration.AllTasks.Values.Any(task => task.Name == "ConversationalAgentBackgroundTask");

        [Fact]
        public void EachCommandIsServed()
        {
            Assert.Equal(ApplicationData.Current.LocalFolder.Path, Answer<string>(SocketCommand.GetLocalPath));

            var privacySettings = new PrivacySettings { MicrophoneAccessForThisDevice = true, AllowAppToUseMicrophone = true, VoiceActivationWhenDeviceIsLocked = true };
            Answer<object>(SocketCommand.SetPrivacySettings, privacySettings);
            // Compared as serialized JSON, so every property must round-trip: the three set to
            // true and the rest at their defaults.
            Assert.Equal(JsonConvert.SerializeObject(privacySettings), JsonConvert.SerializeObject(Answer<PrivacySettings>(SocketCommand.GetPrivacySettings)));
            // Checked in the registry as well, not only through the socket.
            Assert.True(new PrivacySettingsService(new RegistryService()).GetVoiceActivationWhenDeviceIsLocked(new MvaApplicationOneInfo()));
            // Setting all capabilities to false is expected to read back as a PrivacySettings with
            // every value at its default.
            Answer<object>(SocketCommand.SetAllCapabilities, false);
            Assert.Equal(JsonConvert.SerializeObject(new PrivacySettings()), JsonConvert.SerializeObject(Answer<PrivacySettings>(SocketCommand.GetPrivacySettings)));

            Answer<object>(SocketCommand.RegisterBgKeywordDetection, true);
            Assert.True(IsTaskRegistered);
            Answer<object>(SocketCommand.RegisterBgKeywordDetection, false);
            Assert.False(IsTaskRegistered);

            // The flow sent over the socket is expected to reach local settings.
            Answer<object>(SocketCommand.SetDetectionFlow, new DetectionFlowSettings { SetListening = true, ListeningTimeInSeconds = 4 });
            Assert.Equal(4u, _settings.ListeningTimeInSeconds);

            Answer<object>(SocketCommand.ResetDetections);
            Assert.Empty(Answer<DateTime[]>(SocketCommand.GetDetectionDateTimes));
            // With the capabilities just turned off, the status is not expected to be Ok.
            Assert.NotEqual(MvaStatusCode.Ok, Answer<MvaStatusCode>(SocketCommand.GetAppStatus));
        }

        [Fact]
        public void AFrameThatIsNoRequestIsDroppedAndAResponseFrameGetsAnError()
        {
            // A body that is not JSON gets no reply, only a log line in the app's output.
            Assert.Null(SocketClient.Send("Request { not json##", 3));
            Assert.True(_app.WaitFor("SocketApiService - cannot get SocketRequest from StringRequestInfo"));
            // A body that is JSON null holds no request either: dropped, and the companion serves on.
            Assert.Null(SocketClient.Send("Request null##", 3));
            Assert.True(_app.WaitFor("The request body holds no SocketRequest"));

            // A well-formed frame marked as a response is answered with Error, with the exception
            // name in the payload.
            var response = SocketClient.Request(SocketCommand.GetLocalPath, type: SocketMessageType.Response);
            Assert.Equal(SocketResponseResult.Error, response.Result);
            Assert.Contains("NotSupportedException", response.SerializedReturnObject);
        }

        [Fact]
        public void AKeywordAfterRegisteringAndSettingTheFlowIsListedAndRecorded()
        {
            // Taken before the keyword, so only the recording it adds is counted.
            var recordings = Directory.GetFiles(ApplicationData.Current.LocalFolder.Path, "*.wav");
            // Reset, so the list holds only this keyword's entry.
            Answer<object>(SocketCommand.ResetDetections);
            Answer<object>(SocketCommand.RegisterBgKeywordDetection, true);
            Answer<object>(SocketCommand.SetDetectionFlow, new DetectionFlowSettings { PlaySound = true, SaveAudioFile = true });

            _app.Send("keyword");

            // Polled through the socket until one detection time is listed.
            Assert.True(AppProcess.Eventually(() => Answer<DateTime[]>(SocketCommand.GetDetectionDateTimes).Length == 1), _app.Output);
            Assert.True(AppProcess.Eventually(() => Directory.GetFiles(ApplicationData.Current.LocalFolder.Path, "*.wav").Except(recordings).Count() == 1), _app.Output);
            // Unregistered, so the other socket tests find no task left over from this one.
            Answer<object>(SocketCommand.RegisterBgKeywordDetection, false);
        }
    }
}
