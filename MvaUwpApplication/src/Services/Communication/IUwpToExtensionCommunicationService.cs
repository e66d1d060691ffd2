/*
 * Declares the sending side of an app service link over an AppServiceConnection. Each request
 * names a UwpToNetFrameworkActions value with optional arguments, and one form returns a typed
 * reply.
 */
using System.Threading.Tasks;
using MvaAppShared.AppService;
using Windows.ApplicationModel.AppService;

namespace MvaUwpApplication.Services.Communication
{
    public interface IUwpToExtensionCommunicationService
    {
        void InitializeConnection(AppServiceConnection connection);
        Task SendRequestAsync(UwpToNetFrameworkActions action, object actionArguments = null);
        Task<T> SendRequestAsync<T>(UwpToNetFrameworkActions action, object actionArguments = null);
    }
}
