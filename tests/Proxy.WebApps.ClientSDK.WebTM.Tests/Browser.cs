using System;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace WebClientTests
{
    /// <summary>
    /// The browser's end of a web app's WebSocket: JSON messages out and in, with time limits.
    /// </summary>
    public sealed class Browser : IDisposable
    {
        public Browser(WebSocket socket)
        {
            Socket = socket;
        }

        public WebSocket Socket { get; private set; }

        /// <summary>
        /// A WebSocket over loopback: the browser's end and the server's.
        /// </summary>
        public static (Browser browser, WebSocket server) Link()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var client = new TcpClient();
            client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            TcpClient server = listener.AcceptTcpClient();
            listener.Stop();
            return (new Browser(WebSocket.CreateFromStream(client.GetStream(), false, null, TimeSpan.Zero)),
                    WebSocket.CreateFromStream(server.GetStream(), true, null, TimeSpan.Zero));
        }

        public void Send(string json)
        {
            using (var cts = new CancellationTokenSource(10000))
                Socket.SendAsync(Encoding.UTF8.GetBytes(json), WebSocketMessageType.Text, true, cts.Token).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The next message, or null when the server closes.
        /// </summary>
        public JsonElement? Receive()
        {
            var buffer = new byte[65536];
            int length = 0;
            using (var cts = new CancellationTokenSource(10000))
            {
                WebSocketReceiveResult result;
                do
                {
                    result = Socket.ReceiveAsync(new ArraySegment<byte>(buffer, length, buffer.Length - length), cts.Token).GetAwaiter().GetResult();
                    length += result.Count;
                } while (!result.EndOfMessage);
                if (result.MessageType == WebSocketMessageType.Close)
                    return null;
            }
            return JsonDocument.Parse(Encoding.UTF8.GetString(buffer, 0, length)).RootElement;
        }

        /// <summary>
        /// The next message, which must be of the type; returns it.
        /// </summary>
        public JsonElement Receive(int msgType)
        {
            JsonElement msg = Receive() ?? throw new Exception("closed");
            Assert.Equal(msgType, msg.GetProperty("msg_type").GetInt32());
            return msg;
        }

        public void Dispose()
        {
            Socket.Dispose();
        }
    }
}
