/*
 * Logs by sending each message to the UWP app as a Log request over the extension-to-UWP
 * connection.
 */
using MvaAppShared.Logging;
using MvaNetFrameworkExtensions.Communication.AppService;
using MvaAppShared.AppService;

namespace MvaNetFrameworkExtensions.Logging
{
    public class UwpAppLoggerService : ILoggerService
    {
        private readonly IExtensionAppToUwpCommunicationService _extensionAppToUwpCommunicationService;

        public UwpAppLoggerService(IExtensionAppToUwpCommunicationService extensionAppToUwpCommunicationService)
        {
            _extensionAppToUwpCommunicationService = extensionAppToUwpCommunicationService;
            // Started without awaiting, so the constructor returns before the connection is up.
            _extensionAppToUwpCommunicationService.InitializeConnectionAsync();
        }

        public void Log(string message, MessageSeverity severity)
        {
            Log(new LogMessage(message, severity));
        }

        public void Log(LogMessage message)
        {
            // The returned task is neither awaited nor observed, so Log returns at once and a
            // failed send never reaches the caller.
            _extensionAppToUwpCommunicationService.SendRequestAsync(NetFrameworkToUwpActions.Log, message);
        }
    }
}
