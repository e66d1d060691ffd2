/*
 * Sends requests from the UWP app to the extension app over the base class's app service
 * connection and can deserialize a JSON reply into a type the caller chooses. Sending waits,
 * polling every half second, until the connection is non-null. Requests arriving on this
 * connection are not expected and are only logged as errors.
 */
using MvaAppShared.AppService;
using MvaAppShared.Logging;
using System;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;

namespace MvaUwpApplication.Services.Communication
{
    public class UwpToExtensionAppCommunicationService : CommunicationServiceBase, IUwpToExtensionCommunicationService
    {
        private readonly ILoggerService _loggerService;

        public UwpToExtensionAppCommunicationService(ILoggerService loggerService)
        {
            _loggerService = loggerService;
        }

        public Task SendRequestAsync(UwpToNetFrameworkActions action, object actionArguments = null)
        {
            return sendRequestAsync(action, actionArguments);
        }

        public async Task<T> SendRequestAsync<T>(UwpToNetFrameworkActions action, object actionArguments = null)
        {
            var response = await sendRequestAsync(action, actionArguments);
            // The reply must hold a ReturnedObject string of JSON; for example, T of bool with
            // "true" gives true.
            return JsonConvert.DeserializeObject<T>((string)response.Message["ReturnedObject"]);
        }

        private Task<AppServiceResponse> sendRequestAsync(UwpToNetFrameworkActions action, object actionArguments)
        {
            var request = createRequestMessage((int)action, actionArguments);
            return sendMessageAsync(request);
        }

        private async Task<AppServiceResponse> sendMessageAsync(ValueSet request)
        {
            // There is no timeout: if the connection is never set, the returned task never
            // completes.
            while (_connection == null)
            {
                await Task.Delay(500);
            }

            return await _connection.SendMessageAsync(request);
        }

        protected override void connection_RequestReceived(AppServiceConnection sender, AppServiceRequestReceivedEventArgs args)
        {
            var deferral = args.GetDeferral();
            try
            {
                _loggerService.Log("Unexpected message came to UwpToExtensionAppCommunicationService!", MessageSeverity.Error);
            }
            finally
            {
                deferral.Complete();
            }
        }
    }
}
