// Stand-in for Windows app services: a connection between two processes of one package over
// loopback. The app's host listens on a port it writes to the package's data folder; a client
// opens a connection there, and the host hands it to the app's OnBackgroundActivated.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel.Background;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Windows.ApplicationModel.AppService
{
    public enum AppServiceConnectionStatus
    {
        Success,
        AppNotInstalled,
        AppUnavailable,
        AppServiceUnavailable,
        Unknown
    }

    public enum AppServiceResponseStatus
    {
        Success,
        Failure,
        ResourceLimitsExceeded,
        Unknown
    }

    public enum AppServiceClosedStatus
    {
        Completed,
        Canceled,
        ResourceLimitsExceeded,
        Unknown
    }

    public class AppServiceResponse
    {
        internal AppServiceResponse(AppServiceResponseStatus status, ValueSet message)
        {
            Status = status;
            Message = message;
        }

        public ValueSet Message { get; }
        public AppServiceResponseStatus Status { get; }
    }

    public class AppServiceClosedEventArgs
    {
        public AppServiceClosedStatus Status { get; internal set; }
    }

    public class AppServiceDeferral
    {
        private readonly Action _complete;
        internal AppServiceDeferral(Action complete) { _complete = complete; }
        public void Complete() => _complete();
    }

    public class AppServiceRequest
    {
        private readonly AppServiceConnection _connection;
        private readonly long _id;
        private int _responded;

        internal AppServiceRequest(AppServiceConnection connection, long id, ValueSet message)
        {
            _connection = connection;
            _id = id;
            Message = message;
        }

        public ValueSet Message { get; }

        public IAsyncOperation<AppServiceResponseStatus> SendResponseAsync(ValueSet message)
        {
            if (Interlocked.Exchange(ref _responded, 1) == 1)
            {
                return Async.Result(AppServiceResponseStatus.Failure);
            }
            return Async.Result(_connection.Write(_id, true, message) ? AppServiceResponseStatus.Success : AppServiceResponseStatus.Failure);
        }

        /// <summary>
        /// A request that is left without a response gets an empty one.
        /// </summary>
        internal void RespondIfNot()
        {
            SendResponseAsync(new ValueSet());
        }
    }

    public class AppServiceRequestReceivedEventArgs
    {
        internal bool IsDeferred;

        internal AppServiceRequestReceivedEventArgs(AppServiceRequest request) { Request = request; }

        public AppServiceRequest Request { get; }

        public AppServiceDeferral GetDeferral()
        {
            IsDeferred = true;
            return new AppServiceDeferral(Request.RespondIfNot);
        }
    }

    public sealed class AppServiceConnection : IDisposable
    {
        private readonly ConcurrentDictionary<long, TaskCompletionSource<ValueSet>> _pending = new ConcurrentDictionary<long, TaskCompletionSource<ValueSet>>();
        private readonly object _writeLock = new object();
        private TcpClient _client;
        private StreamWriter _writer;
        private long _lastId;

        public string AppServiceName { get; set; }
        public string PackageFamilyName { get; set; }

        public event TypedEventHandler<AppServiceConnection, AppServiceRequestReceivedEventArgs> RequestReceived;
        public event TypedEventHandler<AppServiceConnection, AppServiceClosedEventArgs> ServiceClosed;

        /// <summary>
        /// Success once the app of the package family has taken the connection; AppUnavailable when
        /// no such app runs.
        /// </summary>
        public IAsyncOperation<AppServiceConnectionStatus> OpenAsync() => Async.Operation(openAsync());

        private async Task<AppServiceConnectionStatus> openAsync()
        {
            var portFile = Path.Combine(Package.DataPathOf(PackageFamilyName), AppServiceHost.PortFileName);
            var client = new TcpClient();
            try
            {
                await client.ConnectAsync(IPAddress.Loopback, int.Parse(File.ReadAllText(portFile)));
                var stream = client.GetStream();
                var writer = new StreamWriter(stream) { AutoFlush = true };
                var reader = new StreamReader(stream);
                await writer.WriteLineAsync(new JObject { ["service"] = AppServiceName, ["caller"] = Package.Current.Id.FamilyName }.ToString(Formatting.None));
                var status = (AppServiceConnectionStatus)Enum.Parse(typeof(AppServiceConnectionStatus), await reader.ReadLineAsync());
                if (status == AppServiceConnectionStatus.Success)
                {
                    Attach(client, reader, writer);
                }
                else
                {
                    client.Close();
                }
                return status;
            }
            catch (Exception)
            {
                client.Close();
                // Any failure gives AppUnavailable, including a package family whose port file is
                // missing; this stub never returns AppNotInstalled, which Windows gives when the
                // target package is not installed.
                return AppServiceConnectionStatus.AppUnavailable;
            }
        }

        public IAsyncOperation<AppServiceResponse> SendMessageAsync(ValueSet message) => Async.Operation(sendMessageAsync(message));

        private async Task<AppServiceResponse> sendMessageAsync(ValueSet message)
        {
            var id = Interlocked.Increment(ref _lastId);
            var response = new TaskCompletionSource<ValueSet>(TaskCreationOptions.RunContinuationsAsynchronously);
            _pending[id] = response;
            if (!Write(id, false, message))
            {
                _pending.TryRemove(id, out _);
                return new AppServiceResponse(AppServiceResponseStatus.Failure, null);
            }
            var answer = await response.Task;
            return new AppServiceResponse(answer == null ? AppServiceResponseStatus.Failure : AppServiceResponseStatus.Success, answer);
        }

        /// <summary>
        /// Closing the socket also ends this side's receive loop, so ServiceClosed fires on the
        /// disposing side too; Windows raises ServiceClosed when the other endpoint closes.
        /// </summary>
        public void Dispose()
        {
            _client?.Close();
        }

        internal void Attach(TcpClient client, StreamReader reader, StreamWriter writer)
        {
            _client = client;
            _writer = writer;
            new Thread(() => receive(reader)) { IsBackground = true, Name = "AppService " + AppServiceName }.Start();
        }

        internal bool Write(long id, bool isResponse, ValueSet message)
        {
            try
            {
                var frame = new JObject { ["id"] = id, ["response"] = isResponse, ["values"] = message.ToJson() };
                lock (_writeLock)
                {
                    _writer.WriteLine(frame.ToString(Formatting.None));
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void receive(StreamReader reader)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var frame = JObject.Parse(line);
                    var id = (long)frame["id"];
                    var values = ValueSet.FromJson((JObject)frame["values"]);
                    if ((bool)frame["response"])
                    {
                        if (_pending.TryRemove(id, out var response))
                        {
                            response.SetResult(values);
                        }
                    }
                    else
                    {
                        Task.Run(() => onRequest(new AppServiceRequest(this, id, values)));
                    }
                }
            }
            catch (Exception)
            {
            }
            foreach (var id in _pending.Keys)
            {
                if (_pending.TryRemove(id, out var response))
                {
                    response.SetResult(null);
                }
            }
            // The status is always Completed in this stub, whereas Windows can also report
            // Canceled or ResourceLimitsExceeded.
            ServiceClosed?.Invoke(this, new AppServiceClosedEventArgs { Status = AppServiceClosedStatus.Completed });
        }

        private void onRequest(AppServiceRequest request)
        {
            var args = new AppServiceRequestReceivedEventArgs(request);
            try
            {
                RequestReceived?.Invoke(this, args);
            }
            finally
            {
                if (!args.IsDeferred)
                {
                    request.RespondIfNot();
                }
            }
        }
    }

    public class AppServiceTriggerDetails
    {
        public string Name { get; internal set; }
        public string CallerPackageFamilyName { get; internal set; }
        public AppServiceConnection AppServiceConnection { get; internal set; }
    }

    /// <summary>
    /// The app's side: listens on loopback and hands each connection to the app.
    /// </summary>
    internal static class AppServiceHost
    {
        public const string PortFileName = "appservice.port";

        public static void Start(Func<IBackgroundTaskInstance, Task> backgroundActivated)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Package.DataFile.WriteText(PortFileName, ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
            new Thread(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    Task.Run(() => accept(client, backgroundActivated));
                }
            }) { IsBackground = true, Name = "AppService host" }.Start();
        }

        private static async Task accept(TcpClient client, Func<IBackgroundTaskInstance, Task> backgroundActivated)
        {
            try
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream);
                var writer = new StreamWriter(stream) { AutoFlush = true };
                var hello = JObject.Parse(await reader.ReadLineAsync());
                var name = (string)hello["service"];
                if (!Package.Current.DeclaresAppService(name))
                {
                    await writer.WriteLineAsync(AppServiceConnectionStatus.AppServiceUnavailable.ToString());
                    client.Close();
                    return;
                }
                var connection = new AppServiceConnection { AppServiceName = name, PackageFamilyName = (string)hello["caller"] };
                var details = new AppServiceTriggerDetails { Name = name, CallerPackageFamilyName = (string)hello["caller"], AppServiceConnection = connection };
                await backgroundActivated(new BackgroundTaskInstance(new BackgroundTaskRegistration(Guid.NewGuid(), name, null), details));
                await writer.WriteLineAsync(AppServiceConnectionStatus.Success.ToString());
                connection.Attach(client, reader, writer);
            }
            catch (Exception)
            {
                client.Close();
            }
        }
    }
}
