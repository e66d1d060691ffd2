using MvaAppApiShared.SocketApi;
using MvaAppShared.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mva.Tests
{
    /// <summary>
    /// The app run from its start command, its standard input and output at hand.
    /// </summary>
    public class AppProcess : IDisposable
    {
        public static readonly string PackageRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "..", "..", "..", "..", "MvaUwpApplication", "bin", new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name, "net48"));

        private readonly ConcurrentQueue<string> _output = new ConcurrentQueue<string>();

        public AppProcess()
        {
            Process = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(PackageRoot, "MvaUwpApplication.exe")}\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            Process.OutputDataReceived += (sender, e) => { if (e.Data != null) _output.Enqueue(e.Data); };
            Process.BeginOutputReadLine();
        }

        public Process Process { get; }

        public string Output => string.Join("\n", _output);

        public void Send(string command) => Process.StandardInput.WriteLine(command);

        public bool WaitFor(string text, int seconds = 20) => Eventually(() => Output.Contains(text), seconds);

        public static bool Eventually(Func<bool> condition, int seconds = 10)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                if (stopwatch.Elapsed.TotalSeconds > seconds)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }

        /// <summary>
        /// The companion processes running now.
        /// </summary>
        public static int CompanionCount => Directory.GetDirectories("/proc").Count(folder =>
        {
            try
            {
                return File.ReadAllText(Path.Combine(folder, "cmdline")).Contains("MvaNetFrameworkExtensions.exe");
            }
            catch (Exception)
            {
                return false;
            }
        });

        public void Dispose()
        {
            // The companion is let start fully, so that it sees the app it belongs to; then the app is
            // asked to exit. The bounded wait does not wait for the output, which the companion shares.
            WaitFor("SocketApiService started");
            if (!Process.HasExited)
            {
                Send("exit");
            }
            if (!Process.WaitForExit(20000))
            {
                Process.Kill();
            }
            if (!Eventually(() => CompanionCount == 0))
            {
                // A companion relaunched while another runs waits for the socket port for ever.
                Process.Start("pkill", "-9 -f MvaNetFrameworkExtensions.exe").WaitForExit();
            }
        }
    }

    public static class SocketClient
    {
        /// <summary>
        /// Sends one frame to the companion's socket API and returns the answer, null when none
        /// comes.
        /// </summary>
        public static string Send(string frame, int seconds = 20)
        {
            // The server takes one client at a time: a connection closed before any answer came was
            // turned away while the last client's session was closing, and is tried again.
            for (int attempt = 0; ; attempt++)
            {
                using (var client = new TcpClient("127.0.0.1", new MvaAppApiShared.Info.MvaApplicationOneInfo().ApiCommunicationPort))
                {
                    var stream = client.GetStream();
                    var bytes = Encoding.UTF8.GetBytes(frame);
                    stream.Write(bytes, 0, bytes.Length);
                    var answer = new StringBuilder();
                    var buffer = new byte[4096];
                    while (!answer.ToString().EndsWith("##"))
                    {
                        // Mono restarts a blocking receive that a signal interrupts, so its own
                        // timeout may never come: the wait is bounded here instead.
                        var read = stream.ReadAsync(buffer, 0, buffer.Length);
                        int count;
                        try
                        {
                            if (!read.Wait(seconds * 1000))
                            {
                                return null;
                            }
                            count = read.Result;
                        }
                        catch (AggregateException)
                        {
                            count = 0;
                        }
                        if (count == 0)
                        {
                            break;
                        }
                        answer.Append(Encoding.UTF8.GetString(buffer, 0, count));
                    }
                    if (answer.Length > 0 || attempt == 20)
                    {
                        return answer.ToString();
                    }
                }
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Sends the request in a frame of the given type; the answer is a response to it.
        /// </summary>
        public static SocketResponse Request(SocketCommand command, object argument = null, SocketMessageType type = SocketMessageType.Request)
        {
            var request = new SocketRequest { RequestGuid = Guid.NewGuid(), Command = command, SerializedObjectToSend = JsonConvert.SerializeObject(argument) };
            var answer = Send($"{type} {JsonConvert.SerializeObject(request)}##");
            var response = JsonConvert.DeserializeObject<SocketResponse>(answer.Substring("Response ".Length, answer.Length - "Response ".Length - 2));
            Assert.Equal(request.RequestGuid, response.Guid);
            return response;
        }
    }

    public class RecordingLoggerService : ILoggerService
    {
        public readonly ConcurrentQueue<LogMessage> Messages = new ConcurrentQueue<LogMessage>();

        public void Log(string message, MessageSeverity severity = MessageSeverity.Default) => Log(new LogMessage(message, severity));

        public void Log(LogMessage message) => Messages.Enqueue(message);

        public string[] Lines => Messages.Select(m => m.Message).ToArray();
    }
}
