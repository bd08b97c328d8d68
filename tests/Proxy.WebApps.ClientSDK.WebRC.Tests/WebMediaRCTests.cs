using System;
using System.IO;
using System.Threading;
using Proxy.Mono.Common.MediaDataStream;
using Proxy.Mono.Transport.PrxNetClient;
using Proxy.Mono.Transport.PrxNetClient.Asf;
using Proxy.WebApps.ClientSDK.WebApps;
using Proxy.WebApps.ClientSDK.WebRC;
using Xunit;

namespace WebClientTests
{
    /// <summary>
    /// The video relay: the host's media packets through a gateway on loopback.
    /// </summary>
    public class WebMediaRCTests : IDisposable
    {
        private readonly Gateway gateway = new Gateway();
        private readonly WebMediaRC media = new WebMediaRC("Tests", "127.0.0.1");

        public WebMediaRCTests()
        {
            Screens.Initialize();
        }

        public void Dispose()
        {
            media.Close();
            gateway.Dispose();
        }

        private Peer Connect()
        {
            media.ConnectToHostViaGateway("tcp", "127.0.0.1", gateway.Port, "host-1", "user", "pw", true, null, null, "Tester");
            Peer host = gateway.Accept();
            Assert.Equal("cMP4", host.Application);
            host.Admit(ItemNameType.relay, "host-1");
            Until.True(() => media.State == ConnectionState.Connected, "connected");
            return host;
        }

        [Fact]
        public void TheHostsMediaPacketsAreReadInTheVersionDecided()
        {
            Peer host = Connect();
            host.Send(AsfMessage.ReqStart, MediumType.Stream31, w => w.Write(3));
            media.SendReqStart();
            AsfFrame start = host.Read(AsfMessage.ReqStart);
            Assert.Equal((MediumType.Stream30, 3), (start.Medium, start.Reader().ReadInt32()));
            Assert.Equal((ushort)3, host.Read(AsfMessage.ActualProtocol).Reader().ReadUInt16());
            Assert.Equal(MediumType.Stream31, host.Read(AsfMessage.MediumStart).Medium);

            host.Send(AsfMessage.ActualProtocol, MediumType.Stream30, w => w.Write((ushort)3));
            host.Send(AsfMessage.MediumStart, MediumType.Stream30);
            var packets = new MemoryStream();
            new PacketVideoData(1, PacketVideoData.MediaFlags.KeyFrame, 10, 10, new byte[] { 1, 2, 3 }).Serialize(new BinaryWriter(packets));
            new PacketMediaError(5, "stopped").Serialize(new BinaryWriter(packets));
            byte[] bytes = packets.ToArray();
            host.Send(AsfMessage.Data, MediumType.Stream30, w => w.Write(bytes, 0, 7));
            host.Send(AsfMessage.Data, MediumType.Stream30, w => w.Write(bytes, 7, bytes.Length - 7));

            using (var cts = new CancellationTokenSource(10000))
            {
                var video = (PacketVideoData)media.ReadIncomingMedia(cts.Token).GetAwaiter().GetResult();
                Assert.Equal(new byte[] { 1, 2, 3 }, video.Data);
                Assert.Equal(5, ((PacketMediaError)media.ReadIncomingMedia(cts.Token).GetAwaiter().GetResult()).ErrorCode);
            }
        }

        [Fact]
        public void ReadingEndsWithNullOnceTheHostsStreamHasStopped()
        {
            Peer host = Connect();
            host.Send(AsfMessage.ReqStart, MediumType.Stream31, w => w.Write(3));
            media.SendReqStart();
            host.Read(AsfMessage.ReqStart);
            host.Send(AsfMessage.ActualProtocol, MediumType.Stream30, w => w.Write((ushort)3));
            host.Send(AsfMessage.MediumStart, MediumType.Stream30);
            host.Send(AsfMessage.Data, MediumType.Stream30, w => new PacketMediaError(5, "stopped").Serialize(w));

            using (var cts = new CancellationTokenSource(10000))
            {
                Assert.IsType<PacketMediaError>(media.ReadIncomingMedia(cts.Token).GetAwaiter().GetResult());
                Assert.Null(media.ReadIncomingMedia(cts.Token).GetAwaiter().GetResult());
            }
        }

        [Fact]
        public void AHostAskingForAnOlderVersionIsRefused()
        {
            EventErrorArgs failure = null;
            media.GeneralFailureError += (s, e) => failure = e;
            Peer host = Connect();
            host.Send(AsfMessage.ReqStart, MediumType.Stream31, w => w.Write(2));

            Assert.Equal(PrxNetClientExceptionHRESULT.ErrBadVersion, host.Read(AsfMessage.Error).Reader().ReadInt32());
            Until.True(() => failure != null, "failure");
            Assert.Equal(PrxNetClientExceptionHRESULT.ErrBadVersion, failure.ErrorCode);
        }
    }
}
