using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Proxy.Mono.Transport.PrxNetClient;
using Proxy.Mono.Transport.PrxNetClient.Asf;
using Proxy.Mono.Transport.TransportTCP;
using Proxy.WebApps.ClientSDK.WebApps;
using Proxy.WebApps.ClientSDK.WebTM;
using Xunit;

namespace WebClientTests
{
    /// <summary>
    /// A web terminal session between a browser's WebSocket and a host behind a gateway on loopback.
    /// </summary>
    public class WebTerminalTests : IDisposable
    {
        private const MediumType Read = MediumType.Asf_MEDIUM_GUI_WEBTMCLIENT_READ;
        private const MediumType Write = MediumType.Asf_MEDIUM_GUI_WEBTMCLIENT_WRITE;
        private readonly Gateway gateway = new Gateway();
        private readonly Browser browser;
        private readonly Task run;

        public WebTerminalTests()
        {
            TransportTCP.Initialize();
            var link = Browser.Link();
            browser = link.browser;
            var webTM = new WebTM("c1", "Tests", "127.0.0.1", "wks", Guid.NewGuid().ToString());
            run = webTM.Run(link.server, "tcp", "127.0.0.1", gateway.Port, "HOST", "bob", "pw", CancellationToken.None);
        }

        public void Dispose()
        {
            browser.Dispose();
            gateway.Dispose();
            Assert.True(run.Wait(10000));
        }

        private Peer Connect()
        {
            Peer host = gateway.Accept();
            Assert.Equal(("cTM", "bob", "pw"), (host.Application, host.User, host.Password));
            host.Admit(ItemNameType.Proxyport, "HOST");
            Assert.Equal((int)ConnectionState.Connecting, browser.Receive(5).GetProperty("state").GetInt32());
            Assert.Equal((int)ConnectionState.Connected, browser.Receive(5).GetProperty("state").GetInt32());
            return host;
        }

        [Fact]
        public void TerminalTextFlowsBothWaysInTheHostsFraming()
        {
            Peer host = Connect();
            host.Send(AsfMessage.ReqStart, Write, w => w.Write(1));
            Assert.Equal(1, browser.Receive(2).GetProperty("decided_protocol_version").GetInt32());
            browser.Send("{\"msg_type\":3}");
            AsfFrame start = host.Read(AsfMessage.ReqStart);
            Assert.Equal((Read, 1), (start.Medium, start.Reader().ReadInt32()));
            Assert.Equal((ushort)1, host.Read(AsfMessage.ActualProtocol).Reader().ReadUInt16());
            Assert.Equal(Write, host.Read(AsfMessage.MediumStart).Medium);
            host.Send(AsfMessage.MediumStart, Read);

            // A long text, a configuration split across two frames and an error after it.
            byte[] text = new CPTerminalDataText(new string('x', 5000)).Serialize();
            byte[] config = new CPTerminalConfiguration(80, 25).Serialize();
            byte[] error = new CPTerminalError(5, "bad").Serialize();
            host.Send(AsfMessage.Data, Read, w => { w.Write(text); w.Write(config, 0, 3); });
            host.Send(AsfMessage.Data, Read, w => { w.Write(config, 3, config.Length - 3); w.Write(error); });
            Assert.Equal(5000, browser.Receive(50).GetProperty("terminal_data_text").GetString().Length);
            Assert.Equal(25, browser.Receive(51).GetProperty("height").GetInt32());
            Assert.Equal("bad", browser.Receive(52).GetProperty("error_text").GetString());

            browser.Send("{\"msg_type\":51,\"width\":132,\"height\":43}");
            Assert.Equal(new CPTerminalConfiguration(132, 43).Serialize(), host.Read(AsfMessage.Data).Payload);
            browser.Send("{\"msg_type\":6}");
            browser.Receive(7);
            browser.Send("{\"msg_type\":53}");
            Assert.Equal(new CPTerminalReset().Serialize(), host.Read(AsfMessage.Data).Payload);

            browser.Send("{\"msg_type\":4}");
            Assert.Equal((int)ConnectionState.Disconnected, browser.Receive(5).GetProperty("state").GetInt32());
            Assert.True(run.Wait(10000));
            Assert.Null(host.Read());
        }

        [Fact]
        public void AHostAskingForAnOlderVersionIsRefusedAndTheBrowserTold()
        {
            Peer host = Connect();
            host.Send(AsfMessage.ReqStart, Write, w => w.Write(0));

            Assert.Equal(PrxNetClientExceptionHRESULT.ErrBadVersion, host.Read(AsfMessage.Error).Reader().ReadInt32());
            var state = browser.Receive(5);
            Assert.Equal(((int)ConnectionState.Disconnected, PrxNetClientExceptionHRESULT.ErrBadVersion),
                (state.GetProperty("state").GetInt32(), state.GetProperty("error_code").GetInt32()));
            Assert.Null(browser.Receive());
        }

        [Fact]
        public void ARefusedConnectIsReportedWithTheGatewaysErrorText()
        {
            Peer host = gateway.Accept();
            host.Send(AsfMessage.Error, MediumType.None, w => { w.Write(unchecked((int)0x8A0D0306)); w.Write(true); w.Write("refused"); w.Write(""); });

            browser.Receive(5);
            var state = browser.Receive(5);
            Assert.Equal((int)ConnectionState.ConnectFailed, state.GetProperty("state").GetInt32());
            Assert.Equal("The connection was terminated at the host.", state.GetProperty("message").GetString());
        }

        [Fact]
        public void AMessageTheBrowserShouldNotSendIsAnsweredWithAnError()
        {
            Connect();
            browser.Send("{\"width\":1}");
            browser.Send("{\"msg_type\":1}");
            browser.Send("{\"msg_type\":51,\"width\":1,\"height\":1}");

            Assert.Contains("msg_type", browser.Receive(1).GetProperty("error_text").GetString());
            Assert.Contains("Unexpected message type: 1", browser.Receive(1).GetProperty("error_text").GetString());
            // Before the host started the stream there is nowhere to write the terminal's data.
            Assert.Equal(1, browser.Receive().Value.GetProperty("msg_type").GetInt32());
        }
    }

    public class TerminalProtocolTests
    {
        [Fact]
        public void MessagesHaveATypeByteALengthAndTheirFields()
        {
            Assert.Equal(new byte[] { 50, 2, 0, 0, 0, (byte)'a', (byte)'b' }, new CPTerminalDataText("ab").Serialize());
            byte[] config = new CPTerminalConfiguration(80, 25).Serialize();
            Assert.Equal(new byte[] { 51, 8, 0, 0, 0, 80, 0, 0, 0, 25, 0, 0, 0 }, config);
            Assert.Equal((80, 25), (CPTerminalConfiguration.Deserialize(config, 5, 8).width, CPTerminalConfiguration.Deserialize(config, 5, 8).height));
            byte[] error = new CPTerminalError(-2, "é").Serialize();
            Assert.Equal(5 + 8 + 2, error.Length);
            CPTerminalError back = CPTerminalError.Deserialize(error, 5, error.Length - 5);
            Assert.Equal((-2, "é"), (back.error_code, back.error_text));
            Assert.Equal(new byte[] { 53, 0, 0, 0, 0 }, new CPTerminalReset().Serialize());
        }

        [Fact]
        public void ShortOrOverlongPayloadsAreRefused()
        {
            Assert.Throws<ArgumentException>(() => CPTerminalConfiguration.Deserialize(new byte[12], 5, 7));
            byte[] error = new CPTerminalError(1, "abc").Serialize();
            error[9] = 200;
            Assert.Throws<ArgumentException>(() => CPTerminalError.Deserialize(error, 5, error.Length - 5));
            Assert.Throws<ArgumentException>(() => CPTerminalReset.Deserialize(new byte[6], 5, 1));
        }

        [Fact]
        public void ErrorsAreTextFromTheirResultCodeOrAPlainExceptionsMessage()
        {
            Assert.Equal("plain", new WebAppError(new Exception("plain")).ErrorMessage);
            Assert.Equal("The host is busy with another viewer.", new WebAppError(new PrxNetClientException("x", unchecked((int)0xC004C012), true)).ErrorMessage);
            Assert.Equal("Error 0x80004005", new WebAppError(unchecked((int)0x80004005)).ErrorMessage);
            Assert.Equal((0, ""), (new WebAppError((Exception)null).ErrorCode, new WebAppError((Exception)null).ErrorMessage));
        }

        [Fact]
        public void DiffieHellmanSidesAgreeOnTheSecret()
        {
            byte[] p = Convert.FromHexString("FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE65381FFFFFFFFFFFFFFFF");
            byte[] g = { 2 };
            var factory = new DiffieHellmanFactoryImpl();
            using (var a = factory.Create())
            using (var b = factory.Create())
            {
                Assert.Throws<Exception>(() => a.CreateKeyExchange());
                Assert.True(a.Init(p, g, 0) && b.Init(p, g, 0));
                byte[] secret = a.DecryptKeyExchange(b.CreateKeyExchange());
                Assert.Equal(secret, b.DecryptKeyExchange(a.CreateKeyExchange()));
            }
        }
    }
}
