/*
 * Runs a local TCP API for a single client on the loopback address and answers its commands by
 * querying the UWP app or the capability service. InitializeConnection attaches the server's
 * events, then retries setup and start every 500 ms until each succeeds. Each incoming message is
 * parsed into a SocketRequest and waits until the status context reports the application ready. It
 * is then dispatched by command and answered with a Response carrying the request's Guid. Messages
 * both ways are a SocketMessageType word, a space, a JSON body and the server's terminator, and
 * SendRequestToAllClients uses the same framing to push Request messages out.
 */
using MvaAppShared.Logging;
using MvaAppApiShared.SocketApi;
using MvaNetFrameworkExtensions.Communication.AppService;
using MvaNetFrameworkExtensions.Communication.SocketApi;
using MvaNetFrameworkExtensions.Services;
using SuperSocket.SocketBase.Protocol;
using System;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Windows.Storage;
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Config;
using MvaAppWinSdkShared.Context;
using MvaAppApiShared.Extensions;
using MvaAppApiShared.Settings;
using MvaAppShared;
using MvaAppShared.AppService;
using MvaAppApiShared;
using MvaAppApiShared.Info;

namespace MvaNetFrameworkExtensions.Communication.SocketApi
{
    public class SocketApiService : ISocketApiService
    {
        /// <summary>
        /// Besides receiving requests, its TerminatorChars ends every outgoing message so the
        /// client can find where each one stops.
        /// </summary>
        private readonly TerminatorProtocolServer _server;
        private readonly IMvaAppInfo _mvaAppInfo;
        private readonly ILoggerService _loggerService;
        private readonly IExtensionAppToUwpCommunicationService _extensionAppToUwpCommunicationService;
        private readonly IAppCapabilityService _appCapabilityService;
        private readonly ITaskService _taskService;
        private readonly IStatusContext _statusContext;

        /// <summary>
        /// Set only after both setup and start succeed; a later InitializeConnection call then
        /// returns early instead of attaching the event handlers again.
        /// </summary>
        private bool _isInitialized = false;

        public SocketApiService(TerminatorProtocolServer server,
            IMvaAppInfo mvaAppInfo,
            ILoggerService loggerService,
            IExtensionAppToUwpCommunicationService extensionAppToUwpCommunicationService,
            IAppCapabilityService appCapabilityService,
            ITaskService taskService,
            IStatusContext statusContext)
        {
            _server = server;
            _mvaAppInfo = mvaAppInfo;
            _loggerService = loggerService;
            _extensionAppToUwpCommunicationService = extensionAppToUwpCommunicationService;
            _appCapabilityService = appCapabilityService;
            _taskService = taskService;
            _statusContext = statusContext;
        }

        /// <summary>
        /// Blocks the calling thread until the server is listening; the two retry loops have no
        /// limit, so if setup or start keeps failing this call never returns.
        /// </summary>
        public void InitializeConnection()
        {
            _loggerService.Log("Initializing SocketApiService", MessageSeverity.Verbose);

            if (_isInitialized)
            {
                _loggerService.Log("SocketApiService already initialized", MessageSeverity.Verbose);
                return;
            }

            // Handlers are attached before Start so that sessions and requests arriving right
            // after the server starts are already handled.
            addServerEventHandlers();

            // A false return and an exception logged inside trySetupServer are both retried here
            // every 500 ms.
            while (!trySetupServer())
            {
                _taskService.Delay(500).Wait();
            }

            // Start is tried only after Setup has succeeded, with the same 500 ms retry.
            while (!tryStartServer())
            {
                _taskService.Delay(500).Wait();
            }

            _isInitialized = true;

            _loggerService.Log("SocketApiService started", MessageSeverity.Verbose);
        }

        /// <summary>
        /// Sends request to all clients per client so every client should get the same request
        /// </summary>
        public void SendRequestToAllClients(SocketCommand command, object objectToSend = null)
        {
            // GetAllSessions returns a snapshot, so sessions that connect or close during the loop
            // do not change it; with MaxConnectionNumber set to 1 it holds at most one session.
            var sessionsSnapshot = _server.GetAllSessions();
            foreach (var session in sessionsSnapshot)
            {
                // Built inside the loop, so each session gets its own RequestGuid even though the
                // command and payload are the same.
                var requestMsg = prepareRequestMessage(command, objectToSend);
                // A failed send is retried once after 200 ms, and the result of that second try is
                // not checked.
                if (!session.TrySend(requestMsg))
                {
                    _taskService.Delay(200).Wait();
                    session.TrySend(requestMsg);
                }
            }
        }

        /// <summary>
        /// Returns false both when Setup rejects the config and when it throws, so
        /// InitializeConnection treats both cases as try again.
        /// </summary>
        private bool trySetupServer()
        {
            try
            {
                // Binding to loopback makes the API reachable only from this machine; the port
                // comes from the bound IMvaAppInfo, and only one client connection is accepted.
                IServerConfig serverConfig = new ServerConfig
                {
                    Ip = IPAddress.Loopback.ToString(),
                    Port = _mvaAppInfo.ApiCommunicationPort,
                    MaxConnectionNumber = 1,
                    KeepAliveInterval = 60,
                    KeepAliveTime = 600
                };
                return _server.Setup(serverConfig);
            }
            catch (Exception ex)
            {
                _loggerService.Log($"SocketApiService - cannot set up server: {ex}", MessageSeverity.Error);
                return false;
            }
        }

        private bool tryStartServer()
        {
            try
            {
                return _server.Start();
            }
            catch (Exception ex)
            {
                _loggerService.Log($"SocketApiService - cannot start server: {ex}", MessageSeverity.Error);
                return false;
            }
        }

        /// <summary>
        /// The payload is serialized separately and stored as a string field, so the outer JSON
        /// contains a JSON string; a null objectToSend becomes the text null.
        /// </summary>
        private string prepareRequestMessage(SocketCommand command, object objectToSend)
        {
            var requestBody =
                JsonConvert.SerializeObject(new SocketRequest()
                {
                    RequestGuid = Guid.NewGuid(),
                    Command = command,
                    SerializedObjectToSend = JsonConvert.SerializeObject(objectToSend)
                });
            // For example, a request comes out as the word Request, a space, the JSON body, then
            // ##.
            return $"{SocketMessageType.Request} {requestBody}{_server.TerminatorChars}";
        }

        private void addServerEventHandlers()
        {
            _server.NewRequestReceived += server_NewRequestReceived;
            _server.NewSessionConnected += server_NewSessionConnected;
            _server.SessionClosed += server_SessionClosed;
        }

        private void server_SessionClosed(BasicAppSession session, CloseReason value)
        {
            _loggerService.Log($"SocketApiService - session closed. Reason: {value}", MessageSeverity.Verbose);
        }

        private void server_NewSessionConnected(BasicAppSession session)
        {
            _loggerService.Log($"SocketApiService - new session connected", MessageSeverity.Verbose);
        }

        /// <summary>
        /// This is async void because it is an event handler. A body that cannot be parsed is only
        /// logged and gets no reply, because there is no RequestGuid to answer.
        /// </summary>
        private async void server_NewRequestReceived(BasicAppSession session, StringRequestInfo requestInfo)
        {
            _loggerService.Log($"SocketApiService - new request received", MessageSeverity.Verbose);

            SocketRequest socketRequest;
            try
            {
                socketRequest = getSocketRequest(requestInfo);
            }
            catch (Exception ex)
            {
                _loggerService.Log($"SocketApiService - cannot get SocketRequest from StringRequestInfo: {ex}", MessageSeverity.Error);
                return;
            }

            // Requests that arrive before IsApplicationReady becomes true are held here rather
            // than rejected.
            await waitForApplicationToBeReady();

            await tryHandleRequestAndSendBackMessage(session, requestInfo, socketRequest);

            _loggerService.Log($"SocketApiService - request handling finished", MessageSeverity.Verbose);
        }

        /// <summary>
        /// Json.NET returns null for a body such as the literal null; that case is turned into an
        /// exception so the caller treats it like malformed JSON.
        /// </summary>
        private SocketRequest getSocketRequest(StringRequestInfo requestInfo)
        {
            return JsonConvert.DeserializeObject<SocketRequest>(requestInfo.Body)
                ?? throw new JsonSerializationException("The request body holds no SocketRequest");
        }

        /// <summary>
        /// Any failure after parsing, including a bad message type word or a failing command, is
        /// answered with an Error response carrying the request's Guid.
        /// </summary>
        private async Task tryHandleRequestAndSendBackMessage(BasicAppSession session, StringRequestInfo requestInfo, SocketRequest socketRequest)
        {
            try
            {
                // The type word is checked only after the body has already been parsed.
                throwExceptionForWrongMessageType(requestInfo);

                _loggerService.Log($"SocketApiService request: {socketRequest.Command}, parameters: {socketRequest.SerializedObjectToSend}", MessageSeverity.Verbose);

                // Commands that return nothing yield the text null as their serialized return
                // object.
                var serializedReturnObject = JsonConvert.SerializeObject(await handleRequest(socketRequest));

                var messageToSendBack = prepareMessageToSendBack(socketRequest, serializedReturnObject);
                _loggerService.Log($"SocketApiService request: {socketRequest.Command}, sending back message with object: {serializedReturnObject}", MessageSeverity.Verbose);
                session.TrySend(messageToSendBack);
            }
            catch (Exception ex)
            {
                _loggerService.Log($"SocketApiService - exception during handling request", MessageSeverity.Error);
                // The exception is serialized by Json.NET into the reply so the client receives
                // its details.
                var messageToSendBack = createExceptionMessageToSendBack(socketRequest, ex);
                session.TrySend(messageToSendBack);
            }
        }

        /// <summary>
        /// Polls every 100 ms with no timeout; when the app is already ready it returns at once
        /// without logging.
        /// </summary>
        private async Task waitForApplicationToBeReady()
        {
            if (_statusContext.IsApplicationReady)
            {
                return;
            }

            _loggerService.Log($"SocketApiService - waiting for application to be ready to process request", MessageSeverity.Verbose);

            while (!_statusContext.IsApplicationReady)
            {
                await _taskService.Delay(100);
            }
        }

        /// <summary>
        /// Key is the word before the body. Request passes, Response throws NotSupportedException,
        /// and a word that is no SocketMessageType name makes Enum.Parse throw ArgumentException.
        /// </summary>
        private void throwExceptionForWrongMessageType(StringRequestInfo requestInfo)
        {
            if ((SocketMessageType)Enum.Parse(typeof(SocketMessageType), requestInfo.Key) == SocketMessageType.Response)
            {
                throw new NotSupportedException("SocketMessageType.Response is not supported socket message type for server!");
            }
        }

        /// <summary>
        /// Query commands return their value. Setter commands break to the final null, and a
        /// command with no case also reaches that null, so it is answered Ok without any action.
        /// </summary>
        private async Task<object> handleRequest(SocketRequest socketRequest)
        {
            switch (socketRequest.Command)
            {
                case SocketCommand.GetLocalPath:
                    return getLocalPath();
                case SocketCommand.GetDetectionDateTimes:
                    return await getDetectionDateTimesAsync();
                case SocketCommand.GetAppStatus:
                    return await getMvaStatusCodeAsync();
                case SocketCommand.GetPrivacySettings:
                    return getPrivacySettings();
                case SocketCommand.SetAllCapabilities:
                    setupAllPrivacySettings(socketRequest);
                    break;
                case SocketCommand.RegisterBgKeywordDetection:
                    await registerBackgroundTask(socketRequest);
                    break;
                case SocketCommand.ResetDetections:
                    await resetDetectionDateTimes();
                    break;
                case SocketCommand.SetDetectionFlow:
                    await setDetectionFlow(socketRequest);
                    break;
                case SocketCommand.SetPrivacySettings:
                    setPrivacySettings(socketRequest);
                    break;
            }

            return null;
        }

        private string getLocalPath()
        {
            return ApplicationData.Current.LocalFolder.Path;
        }

        private Task<DateTime[]> getDetectionDateTimesAsync()
        {
            // Answered by the UWP app over the app-service connection, not computed in this
            // process.
            return _extensionAppToUwpCommunicationService.SendRequestAsync<DateTime[]>(NetFrameworkToUwpActions.GetDetectionDateTimes);
        }

        private Task<MvaStatusCode> getMvaStatusCodeAsync()
        {
            return _extensionAppToUwpCommunicationService.SendRequestAsync<MvaStatusCode>(NetFrameworkToUwpActions.GetStatusCode);
        }

        private PrivacySettings getPrivacySettings()
        {
            return _appCapabilityService.PrivacySettings;
        }

        /// <summary>
        /// The payload is one JSON boolean, for example true, which is written to all seven
        /// settings in turn; a payload that is not a boolean throws and becomes an Error reply.
        /// </summary>
        private void setupAllPrivacySettings(SocketRequest socketRequest)
        {
            var deserializedParameter = JsonConvert.DeserializeObject<bool>(socketRequest.SerializedObjectToSend);

            _appCapabilityService.MicrophoneAccessForThisDevice = deserializedParameter;
            _appCapabilityService.AllowAppsToAccessYourMicrophone = deserializedParameter;
            _appCapabilityService.AllowAppToUseMicrophone = deserializedParameter;
            _appCapabilityService.AllowAppsToUseVoiceActivation = deserializedParameter;
            _appCapabilityService.AllowAppsToUseVoiceActivationWhenDeviceIsLocked = deserializedParameter;
            _appCapabilityService.VoiceActivation = deserializedParameter;
            _appCapabilityService.VoiceActivationWhenDeviceIsLocked = deserializedParameter;
        }

        /// <summary>
        /// The boolean payload is passed on to the UWP app as the parameter of the
        /// register-background-task action.
        /// </summary>
        private Task registerBackgroundTask(SocketRequest socketRequest)
        {
            var deserializedParameter = JsonConvert.DeserializeObject<bool>(socketRequest.SerializedObjectToSend);
            return _extensionAppToUwpCommunicationService.SendRequestAsync(NetFrameworkToUwpActions.SendingRegisterBackgroundTask, deserializedParameter);
        }

        private Task resetDetectionDateTimes()
        {
            return _extensionAppToUwpCommunicationService.SendRequestAsync(NetFrameworkToUwpActions.ClearDetectionDateTimes);
        }

        /// <summary>
        /// Deserializing before forwarding means JSON that cannot be read as DetectionFlowSettings
        /// fails here and gets an Error reply.
        /// </summary>
        private Task setDetectionFlow(SocketRequest socketRequest)
        {
            var detectionFlow = JsonConvert.DeserializeObject<DetectionFlowSettings>(socketRequest.SerializedObjectToSend);
            return _extensionAppToUwpCommunicationService.SendRequestAsync(NetFrameworkToUwpActions.SendingDetectionFlowSettings, detectionFlow);
        }

        /// <summary>
        /// A payload of null deserializes to null, which makes the PrivacySettings setter throw.
        /// </summary>
        private void setPrivacySettings(SocketRequest socketRequest)
        {
            var privacySettings = JsonConvert.DeserializeObject<PrivacySettings>(socketRequest.SerializedObjectToSend);
            _appCapabilityService.PrivacySettings = privacySettings;
        }

        /// <summary>
        /// The request's RequestGuid is echoed as Guid so the client can pair each reply with its
        /// request.
        /// </summary>
        private string prepareMessageToSendBack(SocketRequest request, string serializedReturnObject)
        {
            var requestBody =
                JsonConvert.SerializeObject(new SocketResponse()
                {
                    Guid = request.RequestGuid,
                    Result = SocketResponseResult.Ok,
                    SerializedReturnObject = serializedReturnObject
                });

            return $"{SocketMessageType.Response} {requestBody}{_server.TerminatorChars}";
        }

        /// <summary>
        /// Same shape as a success reply, but Result is Error and the return object is the
        /// serialized exception.
        /// </summary>
        private string createExceptionMessageToSendBack(SocketRequest request, Exception ex)
        {
            var requestBody =
                JsonConvert.SerializeObject(new SocketResponse()
                {
                    Guid = request.RequestGuid,
                    Result = SocketResponseResult.Error,
                    SerializedReturnObject = JsonConvert.SerializeObject(ex)
                });

            return $"{SocketMessageType.Response} {requestBody}{_server.TerminatorChars}";
        }
    }
}
