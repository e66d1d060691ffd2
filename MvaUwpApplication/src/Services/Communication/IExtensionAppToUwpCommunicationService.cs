/*
 * Declares the receiving side of an app service link, set up from a given AppServiceConnection.
 */
using Windows.ApplicationModel.AppService;

namespace MvaUwpApplication.Services.Communication
{
    public interface IExtensionAppToUwpCommunicationService
    {
        void InitializeConnection(AppServiceConnection connection);
    }
}
