using System;
using System.Net.WebSockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Proxy.Mono.Transport.PrxNetClient.Asf;
using Proxy.WebApps.ClientSDK.WebTM;
using WebClientTests;
using Xunit;

/// <summary>
/// A browser's WebSocket drives a web terminal session through the running Terminal Client, at
/// the address the Test page redirects to, to a host behind a gateway on loopback.
/// </summary>
public class WebTerminalEndpointTests
{
    [Fact]
    public void TheRedirectTargetRunsATerminalSessionPerWebSocket()
    {
        using (var gateway = new Gateway())
        using (var client = new TerminalClientProcess("localhost"))
        {
            string address = Regex.Match(client.ListeningLine(), @"127\.0\.0\.1:\d+").Value;
            string query = "?gateway=127.0.0.1&hostkey=K1&username=" + Convert.ToBase64String(Encoding.UTF8.GetBytes("bob"))
                + "&password=" + Convert.ToBase64String(Encoding.UTF8.GetBytes("p@ss word")) + "&remote=True&minui=False";
            var socket = new ClientWebSocket();
            using (var cts = new CancellationTokenSource(30000))
                socket.ConnectAsync(new Uri("ws://" + address + "/tcp:" + gateway.Port + query), cts.Token).GetAwaiter().GetResult();
            using (var browser = new Browser(socket))
            {
                Peer host = gateway.Accept();
                Assert.Equal(("cTM", "bob", "p@ss word"), (host.Application, host.User, host.Password));
                host.Admit(ItemNameType.Proxyport, "K1");
                browser.Receive(5);
                Assert.Equal(3, browser.Receive(5).GetProperty("state").GetInt32());

                host.Send(AsfMessage.ReqStart, MediumType.Asf_MEDIUM_GUI_WEBTMCLIENT_WRITE, w => w.Write(1));
                browser.Receive(2);
                browser.Send("{\"msg_type\":3}");
                host.Read(AsfMessage.ReqStart);
                host.Read(AsfMessage.ActualProtocol);
                host.Read(AsfMessage.MediumStart);
                host.Send(AsfMessage.MediumStart, MediumType.Asf_MEDIUM_GUI_WEBTMCLIENT_READ);
                host.Send(AsfMessage.Data, MediumType.Asf_MEDIUM_GUI_WEBTMCLIENT_READ, w => w.Write(new CPTerminalDataText("login: ").Serialize()));
                Assert.Equal("login: ", browser.Receive(50).GetProperty("terminal_data_text").GetString());
                browser.Send("{\"msg_type\":50,\"terminal_data_text\":\"bob\\r\"}");
                Assert.Equal(new CPTerminalDataText("bob\r").Serialize(), host.Read(AsfMessage.Data).Payload);

                using (var cts = new CancellationTokenSource(10000))
                    socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", cts.Token).GetAwaiter().GetResult();
                Assert.Null(host.Read());
            }
        }
    }
}
