using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Proxy.Interface.Log;
using Proxy.Utility.FenvoVan;
using Xunit;

public class EvvorioSendMailTests
{
    private sealed class Sink : IParentDiagnosticLogSink
    {
        public readonly List<string> Lines = new List<string>();
        public void WriteLine(string message) { Lines.Add(message); }
    }

    // Answers one SMTP session on the listener and returns the commands and the message data.
    private static async Task<string> ReceiveOneMail(TcpListener listener)
    {
        using (TcpClient client = await listener.AcceptTcpClientAsync())
        using (NetworkStream stream = client.GetStream())
        {
            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
            StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
            StringBuilder received = new StringBuilder();
            await writer.WriteLineAsync("220 localhost ready");
            string line;
            while ((line = await reader.ReadLineAsync()) != null)
            {
                received.AppendLine(line);
                string command = line.ToUpperInvariant();
                if (command.StartsWith("DATA"))
                {
                    await writer.WriteLineAsync("354 go ahead");
                    while ((line = await reader.ReadLineAsync()) != ".")
                    {
                        received.AppendLine(line);
                    }
                    await writer.WriteLineAsync("250 queued");
                }
                else if (command.StartsWith("QUIT"))
                {
                    await writer.WriteLineAsync("221 bye");
                    break;
                }
                else
                {
                    await writer.WriteLineAsync("250 ok");
                }
            }
            return received.ToString();
        }
    }

    [Fact]
    public async Task SendDeliversHtmlMailToTheConfiguredPort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            Task<string> session = ReceiveOneMail(listener);
            Sink sink = new Sink();
            IEvvorioSendMail mail = new EvvorioSendMail
            {
                host = "127.0.0.1",
                port = ((IPEndPoint)listener.LocalEndpoint).Port,
                from = "gateway@example.test",
                to = "admin@example.test",
                subject = "Session alert",
                body = "<b>Host HOST-7 connected</b>",
                Logger = sink,
            };

            mail.Send();
            Assert.Empty(sink.Lines);
            string received = await session;

            Assert.Contains("MAIL FROM:<gateway@example.test>", received);
            Assert.Contains("RCPT TO:<admin@example.test>", received);
            Assert.Contains("Subject: Session alert", received);
            Assert.Contains("text/html", received);
            Assert.Contains("<b>Host HOST-7 connected</b>", received);
        }
        finally
        {
            listener.Stop();
        }
    }

    [Fact]
    public void FailedSendIsLoggedToTheParentSinkAndThrown()
    {
        TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        int port = ((IPEndPoint)closed.LocalEndpoint).Port;
        closed.Stop();
        Sink sink = new Sink();
        EvvorioSendMail mail = new EvvorioSendMail { host = "127.0.0.1", port = port, from = "a@example.test", to = "b@example.test", Logger = sink };

        Assert.Throws<SmtpException>(() => mail.Send());

        Assert.Contains(sink.Lines, l => l.StartsWith("EXCEPTION: "));
    }
}
