/*
 * Sends requests to the UWP app over the AppService named by IMvaAppInfo. Each request passes the
 * action enum as its int. The generic overload also reads the reply's ReturnedObject JSON back
 * into T.
 */
using MvaAppApiShared.Info;
using MvaAppShared;
using MvaAppShared.AppService;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace MvaNetFrameworkExtensions.Communication.AppService
{
    public class ExtensionAppToUwpCommunicationService : AppServiceCommunicationBase, IExtensionAppToUwpCommunicationService
    {
        private readonly IMvaAppInfo _mvaAppInfo;

        public ExtensionAppToUwpCommunicationService(
            ITaskService taskService,
            IMvaAppInfo mvaAppInfo) : base(taskService)
        {
            _mvaAppInfo = mvaAppInfo;
        }

        public override Task InitializeConnectionAsync()
        {
            return initializeConnectionAsync(_mvaAppInfo.ExtensionAppToUwpCommunicationServiceName);
        }

        /// <summary>
        /// The reply is awaited but its content is discarded.
        /// </summary>
        public Task SendRequestAsync(NetFrameworkToUwpActions action, object objectToSend = null)
        {
            return sendMessageAsync((int)action, objectToSend);
        }

        public async Task<T> SendRequestAsync<T>(NetFrameworkToUwpActions action, object objectToSend = null)
        {
            var returnMessage = await sendMessageAsync((int)action, objectToSend);
            // The reply is expected to hold a ReturnedObject string, the key createReturnMessage
            // writes, and that JSON text is deserialized into T.
            return JsonConvert.DeserializeObject<T>((string)returnMessage.Message["ReturnedObject"]);
        }
    }
}
