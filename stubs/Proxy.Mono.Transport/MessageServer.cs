// Stand-in for the transport's message server: the per-connection server of request targets (RPC,
// database) that a gateway or agent talks to. A peer reaches a listening application in process
// through MessageServerListener.Connect, calls the server's targets through Request and sees
// what the host sent through SentCalls.
using System;
using System.Collections.Generic;
using Proxy.Mono.Common.PrxDataObject;
using Proxy.Mono.Transport.PrxNetClient;

namespace Proxy.Mono.Transport.MsgServer
{
    public class MessageServer
    {
        private readonly Dictionary<int, object> targets = new Dictionary<int, object>();
        private readonly List<RpcClient> sentCalls = new List<RpcClient>();
        private bool closed;

        protected long m_lPutMessageCounter;
        protected long m_lPutMessageDbRowCounter;

        public ConnectionInfo CurrentConnection { get; set; }

        public Dictionary<string, string> ApplicationParameters { get; } = new Dictionary<string, string>();

        public event EventHandler<ConnectedEventArgs> ConnectSucceeded;
        public event EventHandler<DisconnectedEventArgs> Disconnected;

        public bool IsClosed
        {
            get { return closed; }
        }

        public void RegisterRequestTarget(int target, object server)
        {
            targets[target] = server;
        }

        public virtual int Start()
        {
            ConnectSucceeded?.Invoke(this, new ConnectedEventArgs());
            return 0;
        }

        protected virtual void OnDisconnect()
        {
            CloseData(0);
        }

        protected virtual void CloseData(int ErrorCode)
        {
            closed = true;
        }

        /// <summary>
        /// The peer closes the connection.
        /// </summary>
        public void Disconnect()
        {
            OnDisconnect();
            Disconnected?.Invoke(this, new DisconnectedEventArgs(0));
        }

        /// <summary>
        /// The peer calls a method of a request target: an RPC method of target 2, or the rows of
        /// a table of target 1.
        /// </summary>
        public object Request(int target, string method, params object[] args)
        {
            object server;
            if (!targets.TryGetValue(target, out server))
                throw new PrxNetClientException("No request target " + target + ".", false);
            m_lPutMessageCounter++;
            var rpc = server as RpcServer;
            if (rpc != null)
                return rpc.Directory.Invoke(this, method, args);
            var rows = ((DbServer)server).Directory.Query(method);
            m_lPutMessageDbRowCounter += rows.Count;
            return rows;
        }

        internal void Send(RpcClient call)
        {
            lock (sentCalls)
                sentCalls.Add(call);
        }

        /// <summary>
        /// The calls that the host sent to the peer, oldest first.
        /// </summary>
        public List<RpcClient> SentCalls
        {
            get { lock (sentCalls) return new List<RpcClient>(sentCalls); }
        }
    }

    public delegate void AcceptConnectionHandler(MessageServer server);
    public delegate void ListenerErrorHandler(Exception exception);

    /// <summary>
    /// Accepts the connections of the applications it listens for and makes a message server for
    /// each.
    /// </summary>
    public abstract class MessageServerListener
    {
        private static readonly Dictionary<string, MessageServerListener> listening = new Dictionary<string, MessageServerListener>();

        public event AcceptConnectionHandler AcceptConnection;
        public event ListenerErrorHandler Error;

        public int ProtocolVersionForV2Headers { get; set; }

        protected abstract MessageServer CreateMessageServer();

        public void Listen(TransportProtocols protocol, int port, string application)
        {
            lock (listening)
                listening[application] = this;
        }

        public void Stop()
        {
            lock (listening)
            {
                foreach (string app in new List<string>(listening.Keys))
                    if (listening[app] == this)
                        listening.Remove(app);
            }
        }

        public static bool IsListening(string application)
        {
            lock (listening)
                return listening.ContainsKey(application);
        }

        /// <summary>
        /// A peer connects to a listening application: the server is made, accepted and started.
        /// </summary>
        public static MessageServer Connect(string application, PeerInfo peer, string reference = "")
        {
            MessageServerListener listener;
            lock (listening)
            {
                if (!listening.TryGetValue(application, out listener))
                    throw new PrxNetClientException("Nothing listens for " + application + ".", true);
            }
            MessageServer server;
            try
            {
                server = listener.CreateMessageServer();
            }
            catch (Exception ex)
            {
                listener.Error?.Invoke(ex);
                throw;
            }
            server.CurrentConnection = new ConnectionInfo { Application = application, Reference = reference ?? "", Peer = peer ?? new PeerInfo() };
            listener.AcceptConnection?.Invoke(server);
            server.Start();
            return server;
        }
    }

    /// <summary>
    /// The RPC methods a host offers, by name. A method gets the message server it was called
    /// through and the call's arguments.
    /// </summary>
    public class RpcDirectory
    {
        private readonly Dictionary<string, Func<MessageServer, object[], object>> methods = new Dictionary<string, Func<MessageServer, object[], object>>();

        public void Register(string name, Func<MessageServer, object[], object> method)
        {
            lock (methods)
                methods[name] = method;
        }

        public object Invoke(MessageServer server, string name, object[] args)
        {
            Func<MessageServer, object[], object> method;
            lock (methods)
            {
                if (!methods.TryGetValue(name, out method))
                    throw new PrxNetClientException("Unknown RPC method " + name + ".", false);
            }
            return method(server, args);
        }
    }

    /// <summary>
    /// The tables a host offers, by name, each a source of rows.
    /// </summary>
    public class DbDirectory
    {
        private readonly Dictionary<string, Func<IEnumerable<object>>> tables = new Dictionary<string, Func<IEnumerable<object>>>();

        public void Register(string table, Func<IEnumerable<object>> rows)
        {
            lock (tables)
                tables[table] = rows;
        }

        public ICollection<string> Tables
        {
            get { lock (tables) return new List<string>(tables.Keys); }
        }

        public List<object> Query(string table)
        {
            Func<IEnumerable<object>> rows;
            lock (tables)
            {
                if (!tables.TryGetValue(table, out rows))
                    throw new PrxNetClientException("Unknown table " + table + ".", false);
            }
            return new List<object>(rows());
        }
    }

    public class RpcServer
    {
        public RpcServer(RpcDirectory directory)
        {
            Directory = directory;
        }

        public RpcDirectory Directory { get; private set; }
    }

    public class DbServer
    {
        public DbServer(DbDirectory directory)
        {
            Directory = directory;
        }

        public DbDirectory Directory { get; private set; }
    }

    /// <summary>
    /// A call that the host makes on the peer of a message server.
    /// </summary>
    public class RpcClient
    {
        private readonly MessageServer server;
        private readonly List<object> parameters = new List<object>();
        private object[] results;

        public RpcClient(MessageServer server, uint rpcId)
        {
            this.server = server;
            RpcId = rpcId;
        }

        public uint RpcId { get; private set; }

        public object[] Params
        {
            get { return parameters.ToArray(); }
        }

        public void AddParam(object value)
        {
            parameters.Add(value);
        }

        public void AddOutParam(object placeholder)
        {
            parameters.Add(placeholder);
        }

        public void InvokeNoWait()
        {
            server.Send(this);
        }

        /// <summary>
        /// The parameters as the peer answered them (as sent until it answers).
        /// </summary>
        public object ResultParams
        {
            get { return results ?? Params; }
        }

        /// <summary>
        /// The peer's answer.
        /// </summary>
        public void SetResult(object[] values)
        {
            results = values;
        }
    }

    /// <summary>
    /// The message server of a clipboard connection; it carries the data object being exchanged.
    /// </summary>
    public partial class ClipboardMessageServer : MessageServer
    {
        public ProxyDataObject DataObject { get; set; }
        public bool DataObjectUsesMessageServer { get; set; }
    }
}
