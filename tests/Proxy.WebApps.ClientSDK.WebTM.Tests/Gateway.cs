using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Proxy.Mono.Transport.PrxNetClient.Asf;
using Xunit;

namespace WebClientTests
{
    /// <summary>
    /// A gateway on loopback (stand-in framing); the test speaks for the host on each connection.
    /// </summary>
    public sealed class Gateway : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<TcpClient> clients = new List<TcpClient>();

        public Gateway()
        {
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public int Port { get; private set; }

        /// <summary>
        /// Takes the next connection and its connect message.
        /// </summary>
        public Peer Accept()
        {
            var accept = listener.AcceptTcpClientAsync();
            if (!accept.Wait(10000))
                throw new TimeoutException("no connection");
            lock (clients)
                clients.Add(accept.Result);
            var peer = new Peer(accept.Result.GetStream());
            BinaryReader r = peer.Read(AsfMessage.Connect).Reader();
            peer.Application = r.ReadString();
            peer.User = r.ReadString();
            peer.Password = r.ReadString();
            return peer;
        }

        public void Dispose()
        {
            lock (clients)
                clients.ForEach(c => c.Dispose());
            listener.Stop();
        }
    }

    public sealed class Peer
    {
        public Peer(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; private set; }
        public string Application, User, Password;

        public AsfFrame Read()
        {
            using (var cts = new CancellationTokenSource(10000))
                return AsfFrame.ReadAsync(Stream, cts.Token).GetAwaiter().GetResult();
        }

        public AsfFrame Read(AsfMessage message)
        {
            AsfFrame frame = Read();
            Assert.Equal(message, frame.Message);
            return frame;
        }

        public void Send(AsfMessage message, MediumType medium = MediumType.None, Action<BinaryWriter> body = null)
        {
            byte[] bytes = AsfFrame.Create(message, medium, body).ToArray();
            lock (this)
                Stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Admits the connection and checks the item it asks for.
        /// </summary>
        public void Admit(ItemNameType itemType, string item)
        {
            Send(AsfMessage.Connected, MediumType.None, w => { w.Write(7L); w.Write(Guid.Empty.ToByteArray()); });
            BinaryReader target = Read(AsfMessage.ReqConnect).Reader();
            Assert.Equal((byte)itemType, target.ReadByte());
            Assert.Equal(item, target.ReadString());
        }
    }

    public static class Until
    {
        public static void True(Func<bool> condition, string what, int milliseconds = 10000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException(what);
                Thread.Sleep(20);
            }
        }
    }
}
