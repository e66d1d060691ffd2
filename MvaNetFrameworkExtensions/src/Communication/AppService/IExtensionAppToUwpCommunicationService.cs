using MvaAppShared.AppService;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace MvaNetFrameworkExtensions.Communication.AppService
{
    public interface IExtensionAppToUwpCommunicationService : IAppServiceCommunicationBase
    {
        /// <summary>
        /// Sends request from the NetFramework app to the UWP app. Non deserializable response.
        /// </summary>
        /// <param name="action">Action that should be handled by the UWP app.</param>
        /// <param name="objectToSend">Objet that will be send as the argument of the action. Will be serialized before sent to the UWP application.</param>
        Task SendRequestAsync(NetFrameworkToUwpActions action, object objectToSend = null);

        /// <summary>
        /// Same function as SendRequestAsync before, but the response will be automatically deserialized to the type T, so the caller doesn't need to 
        /// deserialize the response manually. 
        /// </summary>
        /// <typeparam name="T">Type to deserialize the response</typeparam>
        /// <param name="action">Type of action the UWP should handle</param>
        /// <param name="objectToSend">Object that should be send. It will be serialized automatically, before sent. </param>
        Task<T> SendRequestAsync<T>(NetFrameworkToUwpActions action, object objectToSend = null);
    }
}
