// Stand-in for the gateway and the host behind it, which the web terminal (024's WebTM, through the
// transport stand-in's ClientSession) connects to; neither is in the repository. It listens on the
// loopback port given on its command line (0: any free port, printed) and speaks the transport
// stand-in's framing (AsfFrame) as the client side expects it. It signs in the accounts of
// Gateway.json beside the program (a wrong user or password is refused with ERROR_LOGON_FAILURE)
// and admits the host keys listed there (another key, or an application other than the terminal's
// "cTM", gets ERROR_NOT_FOUND). For each admitted connection it plays the host's terminal with a
// real `sh`: started at the viewer's first terminal configuration with its width and height as
// COLUMNS and LINES, its output and errors go to the viewer as 024's terminal text messages, and
// the viewer's terminal text goes to its input (a carriage return as a new line, as a terminal's
// line discipline turns it). When the shell ends, the connection ends.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Proxy.Mono.Transport.PrxNetClient.Asf;
using Proxy.WebApps.ClientSDK.WebTM;

namespace Gateway
{
    public class Settings
    {
        public List<Account> Accounts { get; set; } = new List<Account>();
        public List<string> Hosts { get; set; } = new List<string>();
    }

    public class Account
    {
        public string User { get; set; }
        public string Password { get; set; }
    }

    public static class Program
    {
        public static async Task Main(string[] args)
        {
            var settings = JsonSerializer.Deserialize<Settings>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Gateway.json")));
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("Gateway stand-in listening on {0}", listener.LocalEndpoint);
            while (true)
            {
                TcpClient client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(async () =>
                {
                    using (client)
                        await new Connection(client.GetStream(), settings).RunAsync();
                });
            }
        }
    }

    /// <summary>
    /// One viewer's connection: sign-in, the host it asks for, and the host's terminal.
    /// </summary>
    public class Connection
    {
        private const int LogonFailure = unchecked((int)0x8007052E);
        private const int NotFound = unchecked((int)0x80070490);
        private const MediumType Read = MediumType.Asf_MEDIUM_GUI_WEBTMCLIENT_READ;
        private const MediumType Write = MediumType.Asf_MEDIUM_GUI_WEBTMCLIENT_WRITE;
        private static long lastId;
        private readonly Stream stream;
        private readonly Settings settings;
        private byte[] pending = new byte[0];
        private Process shell;

        public Connection(Stream stream, Settings settings)
        {
            this.stream = stream;
            this.settings = settings;
        }

        public async Task RunAsync()
        {
            try
            {
                AsfFrame frame = await AsfFrame.ReadAsync(stream);
                if (frame?.Message != AsfMessage.Connect)
                    return;
                BinaryReader r = frame.Reader();
                string application = r.ReadString(), user = r.ReadString(), password = r.ReadString();
                if (!settings.Accounts.Any(a => a.User == user && a.Password == password))
                {
                    Refuse(LogonFailure, "The user name or password is incorrect.", user);
                    return;
                }
                if (application != "cTM")
                {
                    Refuse(NotFound, "The gateway has no application " + application + ".", user);
                    return;
                }
                Send(AsfMessage.Connected, MediumType.None, w => { w.Write(Interlocked.Increment(ref lastId)); w.Write(Guid.NewGuid().ToByteArray()); });

                while ((frame = await AsfFrame.ReadAsync(stream)) != null)
                {
                    switch (frame.Message)
                    {
                        case AsfMessage.ReqConnect:
                            r = frame.Reader();
                            r.ReadByte();
                            string host = r.ReadString();
                            if (!settings.Hosts.Contains(host))
                            {
                                Console.WriteLine("{0}: no host {1}", user, host);
                                Send(AsfMessage.Error, MediumType.None, w => { w.Write(NotFound); w.Write("The gateway has no host " + host + "."); w.Write(true); });
                                return;
                            }
                            Console.WriteLine("{0}: connected to host {1}", user, host);
                            // The host asks for the terminal's stream, version 1.
                            Send(AsfMessage.ReqStart, Write, w => w.Write(1));
                            break;
                        case AsfMessage.ReqStart:
                            if (frame.Medium == Read)
                                Send(AsfMessage.MediumStart, Read);
                            break;
                        case AsfMessage.Data:
                            Receive(frame.Payload);
                            break;
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
                // The connection has ended.
            }
            finally
            {
                if (shell != null && !shell.HasExited)
                    shell.Kill(true);
            }
        }

        private void Refuse(int hr, string text, string user)
        {
            Console.WriteLine("{0}: refused: {1}", user, text);
            Send(AsfMessage.Error, MediumType.None, w => { w.Write(hr); w.Write(true); w.Write(text); w.Write(""); });
        }

        private void Send(AsfMessage message, MediumType medium, Action<BinaryWriter> body = null)
        {
            byte[] bytes = AsfFrame.Create(message, medium, body).ToArray();
            lock (stream)
                stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// The viewer's terminal messages (type byte, length, payload), which may be split across
        /// frames or share one.
        /// </summary>
        private void Receive(byte[] data)
        {
            pending = pending.Concat(data).ToArray();
            int length;
            while (pending.Length >= ClientProtocolExt.HeaderSize
                && pending.Length >= ClientProtocolExt.HeaderSize + (length = BitConverter.ToInt32(pending, 1)))
            {
                switch ((ClientProtocolExt.MSGTYPE_APPDATA)pending[0])
                {
                    case ClientProtocolExt.MSGTYPE_APPDATA.ADTerminalConfiguration:
                        if (shell == null)
                            StartShell(CPTerminalConfiguration.Deserialize(pending, ClientProtocolExt.HeaderSize, length));
                        break;
                    case ClientProtocolExt.MSGTYPE_APPDATA.ADTerminalDataText:
                        string text = CPTerminalDataText.Deserialize(pending, ClientProtocolExt.HeaderSize, length).terminal_data_text;
                        if (shell != null && !shell.HasExited)
                        {
                            shell.StandardInput.Write(text.Replace('\r', '\n'));
                            shell.StandardInput.Flush();
                        }
                        break;
                }
                pending = pending.Skip(ClientProtocolExt.HeaderSize + length).ToArray();
            }
        }

        private void StartShell(CPTerminalConfiguration size)
        {
            var start = new ProcessStartInfo("sh")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            start.Environment["COLUMNS"] = size.width.ToString();
            start.Environment["LINES"] = size.height.ToString();
            shell = Process.Start(start);
            Task.WhenAll(Pump(shell.StandardOutput), Pump(shell.StandardError)).ContinueWith(t => stream.Dispose());
        }

        private async Task Pump(StreamReader output)
        {
            char[] buffer = new char[4096];
            int n;
            try
            {
                while ((n = await output.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    string text = new string(buffer, 0, n);
                    Send(AsfMessage.Data, Read, w => w.Write(new CPTerminalDataText(text).Serialize()));
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
            }
        }
    }
}
