/*
 * SuperSocket server whose receive filter splits incoming text into messages at ##, and which
 * exposes that string for framing outgoing messages.
 */
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Protocol;

namespace MvaNetFrameworkExtensions.Communication.SocketApi
{
    public class TerminatorProtocolServer : AppServer<BasicAppSession>
    {
        public TerminatorProtocolServer() : base(new TerminatorReceiveFilterFactory(_terminatorChars))
        {
        }

        public string TerminatorChars => _terminatorChars;

        /// <summary>
        /// Static because the base-constructor call cannot use instance members.
        /// </summary>
        private static string _terminatorChars
        {
            get => "##";
        }
    }
}
