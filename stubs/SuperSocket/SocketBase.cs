// Small working replacement for SuperSocket's SocketBase, which the registry does not serve: a
// TCP server whose requests are text ending at a terminator, "Key Body".
using SuperSocket.SocketBase.Config;
using SuperSocket.SocketBase.Protocol;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SuperSocket.SocketBase.Config
{
    public interface IServerConfig
    {
        string Ip { get; }
        int Port { get; }
        int MaxConnectionNumber { get; }
        /// <summary>
        /// This stub never applies KeepAliveInterval or KeepAliveTime to its sockets, whereas
        /// SuperSocket sets TCP keep-alive from them.
        /// </summary>
        int KeepAliveInterval { get; }
        int KeepAliveTime { get; }
    }

    public class ServerConfig : IServerConfig
    {
        public string Ip { get; set; }
        public int Port { get; set; }
        public int MaxConnectionNumber { get; set; } = 100;
        public int KeepAliveInterval { get; set; } = 60;
        public int KeepAliveTime { get; set; } = 600;
    }
}

namespace SuperSocket.SocketBase.Protocol
{
    public class StringRequestInfo
    {
        public StringRequestInfo(string key, string body)
        {
            Key = key;
            Body = body;
        }

        public string Key { get; }
        public string Body { get; }
    }

    public interface IReceiveFilterFactory<TRequestInfo>
    {
        /// <summary>
        /// Takes what has arrived so far and returns the whole requests in it; the rest stays in
        /// the buffer.
        /// </summary>
        IEnumerable<TRequestInfo> Filter(StringBuilder buffer);
    }

    /// <summary>
    /// A request ends at the terminator; the text before its first space is the key, the rest the
    /// body.
    /// </summary>
    public class TerminatorReceiveFilterFactory : IReceiveFilterFactory<StringRequestInfo>
    {
        private readonly string _terminator;

        public TerminatorReceiveFilterFactory(string terminator)
        {
            _terminator = terminator;
        }

        public IEnumerable<StringRequestInfo> Filter(StringBuilder buffer)
        {
            var requests = new List<StringRequestInfo>();
            int end;
            while ((end = buffer.ToString().IndexOf(_terminator, StringComparison.Ordinal)) >= 0)
            {
                var text = buffer.ToString(0, end);
                buffer.Remove(0, end + _terminator.Length);
                var space = text.IndexOf(' ');
                requests.Add(space < 0 ? new StringRequestInfo(text, string.Empty) : new StringRequestInfo(text.Substring(0, space), text.Substring(space + 1)));
            }
            return requests;
        }
    }
}

namespace SuperSocket.SocketBase
{
    public enum CloseReason
    {
        Unknown,
        ServerShutdown,
        ClientClosing,
        ServerClosing,
        ApplicationError,
        SocketError,
        TimeOut,
        ProtocolError,
        InternalError
    }

    public delegate void SessionHandler<TAppSession>(TAppSession session);

    public delegate void SessionHandler<TAppSession, TParam>(TAppSession session, TParam value);

    public delegate void RequestHandler<TAppSession, TRequestInfo>(TAppSession session, TRequestInfo requestInfo);

    public class AppSession<TAppSession> where TAppSession : AppSession<TAppSession>, new()
    {
        internal TcpClient Client;

        /// <summary>
        /// False when the message could not be sent.
        /// </summary>
        public bool TrySend(string message)
        {
            try
            {
                var bytes = Encoding.UTF8.GetBytes(message);
                lock (this)
                {
                    // This writes synchronously under a lock, whereas SuperSocket queues the data
                    // and returns false when its send queue is full.
                    Client.GetStream().Write(bytes, 0, bytes.Length);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Closing here ends the receive loop, so SessionClosed reports ClientClosing or
        /// SocketError; SuperSocket's Close reports ServerClosing.
        /// </summary>
        public void Close() => Client.Close();
    }

    public class AppServer<TAppSession> where TAppSession : AppSession<TAppSession>, new()
    {
        private readonly IReceiveFilterFactory<StringRequestInfo> _receiveFilterFactory;
        private readonly ConcurrentDictionary<TAppSession, bool> _sessions = new ConcurrentDictionary<TAppSession, bool>();
        private IServerConfig _config;
        private TcpListener _listener;

        public AppServer(IReceiveFilterFactory<StringRequestInfo> receiveFilterFactory)
        {
            _receiveFilterFactory = receiveFilterFactory;
        }

        public event SessionHandler<TAppSession> NewSessionConnected;
        public event RequestHandler<TAppSession, StringRequestInfo> NewRequestReceived;
        public event SessionHandler<TAppSession, CloseReason> SessionClosed;

        /// <summary>
        /// Setup only stores the config and always returns true, whereas SuperSocket's Setup checks
        /// the configuration and can return false.
        /// </summary>
        public bool Setup(IServerConfig config)
        {
            _config = config;
            return true;
        }

        /// <summary>
        /// Listens on the configured address and port; false when it cannot.
        /// </summary>
        public bool Start()
        {
            try
            {
                _listener = new TcpListener(IPAddress.Parse(_config.Ip), _config.Port);
                _listener.Start();
            }
            catch (SocketException)
            {
                return false;
            }
            new Thread(accept) { IsBackground = true, Name = "AppServer" }.Start();
            return true;
        }

        public IEnumerable<TAppSession> GetAllSessions() => _sessions.Keys.ToList();

        private void accept()
        {
            while (true)
            {
                var client = _listener.AcceptTcpClient();
                if (_sessions.Count >= _config.MaxConnectionNumber)
                {
                    client.Close();
                    continue;
                }
                var session = new TAppSession { Client = client };
                _sessions[session] = true;
                new Thread(() => receive(session)) { IsBackground = true, Name = "AppSession" }.Start();
            }
        }

        private void receive(TAppSession session)
        {
            NewSessionConnected?.Invoke(session);
            var reason = CloseReason.ClientClosing;
            var buffer = new StringBuilder();
            // Requests are decoded as UTF-8 here, whereas SuperSocket's
            // TerminatorReceiveFilterFactory built from a terminator alone decodes ASCII.
            var decoder = Encoding.UTF8.GetDecoder();
            var bytes = new byte[4096];
            var chars = new char[4096];
            try
            {
                int count;
                while ((count = session.Client.GetStream().Read(bytes, 0, bytes.Length)) > 0)
                {
                    buffer.Append(chars, 0, decoder.GetChars(bytes, 0, count, chars, 0));
                    foreach (var request in _receiveFilterFactory.Filter(buffer))
                    {
                        NewRequestReceived?.Invoke(session, request);
                    }
                }
            }
            catch (Exception)
            {
                reason = CloseReason.SocketError;
            }
            _sessions.TryRemove(session, out _);
            session.Client.Close();
            SessionClosed?.Invoke(session, reason);
        }
    }
}
