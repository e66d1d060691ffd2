/*
 * Contract for starting a socket endpoint and broadcasting a command, with an optional object, to
 * all clients.
 */
using MvaAppApiShared.SocketApi;

namespace MvaNetFrameworkExtensions.Communication.SocketApi
{
    public interface ISocketApiService
    {
        void InitializeConnection();

        void SendRequestToAllClients(SocketCommand command, object objectToSend = null);
    }
}
