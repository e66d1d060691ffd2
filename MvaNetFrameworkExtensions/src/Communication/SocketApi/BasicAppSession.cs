/*
 * Session type the socket server creates for each client, adding nothing to SuperSocket's base
 * session.
 */
using SuperSocket.SocketBase;

namespace MvaNetFrameworkExtensions.Communication.SocketApi
{
    public class BasicAppSession : AppSession<BasicAppSession>
    { }
}
