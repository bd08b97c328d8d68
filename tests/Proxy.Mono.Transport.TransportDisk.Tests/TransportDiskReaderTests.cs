using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Proxy.Mono.Transport.PrxNetClient;
using Proxy.Mono.Transport.PrxNetClient.Asf;
using Xunit;

namespace Proxy.Mono.Transport.TransportDisk.Tests
{
    /// <summary>
    /// Recordings written by the gateway's recorder, read back through the disk transport.
    /// </summary>
    public class TransportDiskReaderTests : IDisposable
    {
        private readonly string path = Path.Combine(Path.GetTempPath(), "disk-" + Guid.NewGuid().ToString("N") + ".rec");
        private readonly TransportDiskReader reader;
        private Stream stream;

        public TransportDiskReaderTests()
        {
            TransportDiskReader.Initialize();
            reader = (TransportDiskReader)TransportManager.Instance.Create(TransportProtocols.VodNet);
        }

        public void Dispose()
        {
            reader.Close();
            reader.Dispose();
            File.Delete(path);
        }

        /// <summary>
        /// One data frame (its payload the second) every second; the display starts at each given
        /// second.
        /// </summary>
        private void Record(uint seconds, params uint[] starts)
        {
            using (var file = File.Create(path))
            using (var recorder = new AsfRecordingWriter(file, 162))
            {
                for (uint s = 0; s < seconds; s++)
                {
                    if (Array.IndexOf(starts, s) >= 0)
                        recorder.Write(s * 1000, AsfFrame.Create(AsfMessage.MediumStart, MediumType.DISPLAY));
                    recorder.Write(s * 1000, new AsfFrame(AsfMessage.Data, MediumType.DISPLAY, new[] { (byte)s }));
                }
                recorder.Close(seconds * 1000);
            }
        }

        private void Open()
        {
            TransportConnectionAttributes attributes = reader.OpenAsync(TransportProtocols.VodNet, path, 3, null).Result;
            Assert.Equal((path, 3), (attributes.Connection.Address.Name, attributes.Connection.Address.Port));
            stream = reader.GetStream();
        }

        private void Send(AsfMessage message, MediumType medium = MediumType.None, Action<BinaryWriter> body = null)
        {
            byte[] bytes = AsfFrame.Create(message, medium, body).ToArray();
            // Written in two parts, as a stream may carry them.
            stream.Write(bytes, 0, 3);
            stream.Write(bytes, 3, bytes.Length - 3);
        }

        private AsfFrame Read(AsfMessage message)
        {
            Task<AsfFrame> read = AsfFrame.ReadAsync(stream);
            Assert.True(read.Wait(10000), "no " + message);
            Assert.Equal(message, read.Result.Message);
            return read.Result;
        }

        private uint ReadUInt(AsfMessage message)
        {
            return Read(message).Reader().ReadUInt32();
        }

        [Fact]
        public void ARecordingIsPlayedBackUpToThePlayLimitAndToItsEnd()
        {
            Record(3, 0);
            Open();
            Send(AsfMessage.Connect);
            Read(AsfMessage.Connected);
            Send(AsfMessage.ReqConnect, MediumType.None, w => { w.Write((byte)ItemNameType.SESSION_PATH); w.Write(path); });
            Assert.Equal(3000u, ReadUInt(AsfMessage.SessionLength));
            Send(AsfMessage.ReqStart, MediumType.DISPLAY, w => w.Write(162));
            Assert.Equal(162, Read(AsfMessage.ActualProtocol).Reader().ReadUInt16());
            Send(AsfMessage.SetPlayLimit, MediumType.None, w => w.Write(1000u));
            Send(AsfMessage.SetPlayPosition, MediumType.None, w => w.Write(0u));

            Assert.Equal(MediumType.DISPLAY, Read(AsfMessage.MediumStart).Medium);
            Assert.Equal(0u, ReadUInt(AsfMessage.Time));
            Assert.Equal(new byte[] { 0 }, Read(AsfMessage.Data).Payload);
            Assert.Equal(1000u, ReadUInt(AsfMessage.Time));
            Assert.Equal(new byte[] { 1 }, Read(AsfMessage.Data).Payload);

            Task<AsfFrame> held = AsfFrame.ReadAsync(stream);
            Assert.False(held.Wait(300), "played past the limit");
            Send(AsfMessage.SetPlayLimit, MediumType.None, w => w.Write(10000u));
            Assert.True(held.Wait(10000));
            Assert.Equal(2000u, held.Result.Reader().ReadUInt32());
            Assert.Equal(new byte[] { 2 }, Read(AsfMessage.Data).Payload);
            Assert.Equal(3000u, ReadUInt(AsfMessage.Time));
            Read(AsfMessage.EndOfSession);

            reader.Close();
            Assert.Null(AsfFrame.ReadAsync(stream).Result);
            Assert.Throws<TransportClosedException>(() => reader.GetStream());
        }

        [Theory]
        [InlineData(0u, 0)]
        [InlineData(12500u, 12)]
        [InlineData(13000u, 13)]
        [InlineData(99000u, 16)]
        public void APlayPositionStartsAtTheLastDisplayStartBeforeIt(uint position, int first)
        {
            uint[] starts = new uint[17];
            for (uint i = 0; i < starts.Length; i++)
                starts[i] = i;
            Record(17, starts);
            Open();
            Send(AsfMessage.SetPlayLimit, MediumType.None, w => w.Write(uint.MaxValue));
            Send(AsfMessage.SetPlayPosition, MediumType.None, w => w.Write(position));

            Read(AsfMessage.MediumStart);
            Assert.Equal((uint)first * 1000, ReadUInt(AsfMessage.Time));
            Assert.Equal(new[] { (byte)first }, Read(AsfMessage.Data).Payload);
        }

        /// <summary>
        /// The reader refuses before it returns a task.
        /// </summary>
        private void OpenWith(TransportProtocols protocol)
        {
            reader.OpenAsync(protocol, path, 0, null);
        }

        [Fact]
        public void OpeningIsRefusedForAMissingFileAnotherProtocolOrASecondTime()
        {
            var missing = Assert.Throws<PrxNetClientException>(() => OpenWith(TransportProtocols.VodNet));
            Assert.Equal(-1073430527, missing.HResult);
            Record(1, 0);
            Assert.Throws<UnknownProtocolException>(() => OpenWith(TransportProtocols.TCP));
            Open();
            Assert.True(reader.Connected);
            Assert.Throws<PrxNetClientException>(() => OpenWith(TransportProtocols.VodNet));
        }
    }
}
