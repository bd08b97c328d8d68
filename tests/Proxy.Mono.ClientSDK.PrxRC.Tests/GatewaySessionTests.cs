using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Proxy.Mono.Common.Host;
using Proxy.Mono.Transport.PrxNetClient;
using Proxy.Mono.Transport.PrxNetClient.Asf;
using Proxy.Mono.Transport.TransportTCP;
using Xunit;

namespace Proxy.Mono.ClientSDK.PrxRC.Tests
{
    /// <summary>
    /// A live remote control session to a host through a gateway on loopback.
    /// </summary>
    public class GatewaySessionTests : IDisposable
    {
        private const long ActiveId = 7;
        private readonly TestGateway gateway = new TestGateway();
        private readonly TestDisplay display = new TestDisplay();
        private readonly RemoteControlApplication rc = new RemoteControlApplication();
        private readonly List<string> events = new List<string>();

        public GatewaySessionTests()
        {
            TransportTCP.Initialize();
            rc.Display = display;
            rc.ConnectSucceeded += (s, e) => Log("connected");
            rc.Disconnected += (s, e) => Log("disconnected");
            rc.GeneralFailureError += (s, e) => Log("failure " + e.Exception.GetType().Name);
            rc.HostMessage += (s, e) => Log("message " + e.WaitForPermission + " " + e.AllowDisconnect);
            rc.HostVersionAvailable += (s, e) => Log("version " + e.Version.MajorVersion + " windows " + e.Version.IsWindows());
            rc.InputControlChanged += (s, e) => Log("control " + rc.HasInputControl);
            rc.ManagedVisualEffectsChanged += (s, e) => Log("effects " + e.Flags);
            rc.SuppressHostConsoleInputChanged += (s, e) => Log("suppress " + e.Suppress);
            rc.BlankHostScreenChanged += (s, e) => Log("blank " + e.Blank);
            rc.HostServiceFeaturesChanged += (s, e) => Log("features " + e.ServiceFeatures.ToString("x"));
        }

        public void Dispose()
        {
            rc.Close();
            gateway.Dispose();
        }

        private void Log(string e)
        {
            lock (events)
                events.Add(e);
        }

        private bool Saw(string e)
        {
            lock (events)
                return events.Contains(e);
        }

        /// <summary>
        /// The gateway admits the viewer, attaches the host and checks what the viewer asks for.
        /// </summary>
        private void Connect()
        {
            rc.ConnectToHostViaGateway("tcp", "127.0.0.1", gateway.Port, "host-1", "user", "secret");
            Assert.Equal("cRC2", gateway.Accept().Reader().ReadString());
            gateway.Send(AsfMessage.Connected, MediumType.None, w => { w.Write(ActiveId); w.Write(Guid.Empty.ToByteArray()); });
            Assert.Equal("cRC2", gateway.Read(AsfMessage.AppSinkAttached).Reader().ReadString());
            gateway.Send(AsfMessage.AppSinkAttached, MediumType.None, w => w.Write("rev-cRC2"));

            BinaryReader target = gateway.Read(AsfMessage.ReqConnect).Reader();
            Assert.Equal((byte)ItemNameType.SIGNON_KEY, target.ReadByte());
            Assert.Equal("host-1", target.ReadString());
            Assert.False(gateway.Read(AsfMessage.ReqGrantControl).Reader().ReadBoolean());
            Assert.Equal(162, gateway.Read(AsfMessage.ReqStart).Reader().ReadInt32());
            Assert.Equal(2000u, gateway.Read(AsfMessage.SetPlayLimit).Reader().ReadUInt32());
            Assert.Equal(0u, gateway.Read(AsfMessage.SetPlayPosition).Reader().ReadUInt32());
            APPOPTION effects = AsfFrame.ReadOptions(gateway.Read(AsfMessage.ReqAppOptions).Reader()).Single();
            Assert.Equal(((uint)NetSessionMgrDef.ApplicationOption.ManagedVisualEffects, 0u), (effects.AppOptionId, BitConverter.ToUInt32(effects.AppOptionData, 0)));
        }

        private void StartDisplay(CompressionType compression, params byte[][] data)
        {
            gateway.Send(AsfMessage.MediumStart, MediumType.DISPLAY);
            gateway.Send(AsfMessage.ActualProtocol, MediumType.DISPLAY, w => w.Write((ushort)162));
            gateway.Send(AsfMessage.SetCompression, MediumType.DISPLAY, w => { w.Write((byte)compression); w.Write(9u); });
            var deflater = new Deflater();
            foreach (byte[] d in data)
            {
                byte[] payload = compression == CompressionType.ZLIB ? deflater.Next(d) : d;
                gateway.Send(AsfMessage.Data, MediumType.DISPLAY, w => w.Write(payload));
            }
        }

        private void SendOption(NetSessionMgrDef.ApplicationOption option, byte[] data)
        {
            gateway.Send(AsfMessage.FyiAppOptions, MediumType.None, w => AsfFrame.WriteOptions(w, new[] { new APPOPTION { AppOptionId = (uint)option, AppOptionData = data } }));
        }

        [Fact]
        public void ConnectsToAHostThroughTheGatewayAndShowsItsCompressedScreen()
        {
            Connect();
            gateway.Send(AsfMessage.HostMessage, MediumType.None, w => { w.Write((uint)HostDef.MessageId.MSGID_WAITINGFORPERMISSION); w.Write((ushort)0); w.Write(""); });
            gateway.Send(AsfMessage.VersionDetail, MediumType.None, w => { foreach (ushort v in new ushort[] { 0x0100, 1, 12, 0, 0, 34 }) w.Write(v); });
            StartDisplay(CompressionType.ZLIB, Host.TextScreen("FIRST"), Host.Bytes(Host.TextRow(0, "SECOND"), Host.EndOfScreen));

            Until.True(() => display.Texts.Length == 2, "two screens");
            Assert.Equal(new[] { "FIRST", "SECOND" }, display.Texts);
            Assert.True(Saw("connected") && Saw("message True True") && Saw("version 12 windows True"));
        }

        [Fact]
        public void InputControlIsTakenAndReleasedAndInputIsSentEncoded()
        {
            Connect();
            StartDisplay(CompressionType.NONE, Host.GraphicsScreen());
            Until.True(() => display.Screens == 1, "graphics screen");

            rc.TakeInputControl(true);
            Assert.True(gateway.Read(AsfMessage.ReqGrantControl).Reader().ReadBoolean());
            gateway.Send(AsfMessage.ControlId, MediumType.None, w => w.Write(ActiveId));
            Until.True(() => Saw("control True"), "control taken");

            gateway.Send(AsfMessage.ReqStart, MediumType.KEYBOARD_MOUSE, w => w.Write(1));
            Assert.Equal(MediumType.KEYBOARD_MOUSE, gateway.Read(AsfMessage.MediumStart).Medium);
            Assert.Equal(CompressionType.ZLIB, (CompressionType)gateway.Read(AsfMessage.SetCompression).Reader().ReadByte());
            rc.Outbound.OnLButtonDown(MouseKeyState.MK_LBUTTON, new Point(10, 20));
            rc.Outbound.OnKeyUp(0x41, 1, 0x1e);
            var compressed = new List<byte>();
            byte[] input = new byte[0];
            while (input.Length < 22)
            {
                compressed.AddRange(gateway.Read(AsfMessage.Data).Payload);
                input = Deflater.Inflate(compressed.ToArray());
            }
            Assert.Equal(new byte[] { 18, 8, 0, 3, 0, 10, 0, 20, 0, 0, 0, 17, 8, 0, 0x41, 0x80, 0x1e, 0, 0, 0, 0, 0 }, input);

            rc.ReleaseInputControl();
            gateway.Read(AsfMessage.ReqReleaseControl);
            gateway.Send(AsfMessage.ControlId, MediumType.None, w => w.Write(0L));
            Until.True(() => Saw("control False"), "control released");
        }

        [Fact]
        public void HostOptionsAreRequestedAndReported()
        {
            Connect();
            rc.RequestSuppressHostConsoleInput(true);
            Assert.True(gateway.Read(AsfMessage.CommandSuppress).Reader().ReadBoolean());
            SendOption(NetSessionMgrDef.ApplicationOption.ConsoleSuppressedKeyboardMouse, BitConverter.GetBytes(3u));
            rc.RequestBlankHostScreen(true);
            Assert.True(gateway.Read(AsfMessage.CommandBlank).Reader().ReadBoolean());
            SendOption(NetSessionMgrDef.ApplicationOption.ConsoleBlankState, BitConverter.GetBytes(1u));
            SendOption(NetSessionMgrDef.ApplicationOption.ServiceFeatures, BitConverter.GetBytes(0x0001000100000004ul));

            // Without input control, visual effects are only asked for when forced.
            rc.RequestDisableVisualEffects(VisualEffectsFlags.AllEffects, false);
            rc.RequestDisableVisualEffects(VisualEffectsFlags.AllEffects, true);
            APPOPTION effects = AsfFrame.ReadOptions(gateway.Read(AsfMessage.ReqAppOptions).Reader()).Single();
            Assert.Equal(0xffu, BitConverter.ToUInt32(effects.AppOptionData, 0));
            SendOption(NetSessionMgrDef.ApplicationOption.ManagedVisualEffects, effects.AppOptionData);
            // Suppression counts only when the remote control started it.
            SendOption(NetSessionMgrDef.ApplicationOption.ConsoleSuppressedKeyboardMouse, BitConverter.GetBytes(1u));

            Until.True(() => Saw("suppress False"), "all options");
            Assert.True(Saw("suppress True") && Saw("blank True") && Saw("features 10001") && Saw("effects AllEffects"));
        }

        [Fact]
        public void RefusedConnectionReportsTheAuthenticationTheGatewayWants()
        {
            RemoteControlApplication.ErrorEventArgs failure = null;
            var states = new List<PlaybackStateEnum>();
            rc.ConnectFailed += (s, e) => failure = e;
            rc.PlaybackStateChanged += (s, e) => states.Add(e.PlaybackState);
            rc.ConnectToHostViaGateway("tcp", "127.0.0.1", gateway.Port, "host-1", "user", "");
            gateway.Accept();
            gateway.Send(AsfMessage.Error, MediumType.None, w => { w.Write(unchecked((int)0x80070005)); w.Write(true); w.Write("token required"); w.Write("ACCESSTOKEN"); });

            Until.True(() => failure != null, "connect failed");
            Assert.True(failure.RequiresTokenauth && failure.SupportsTokenauth);
            Assert.Equal(unchecked((int)0x80070005), failure.Exception.HResult);
            Assert.Equal(new[] { PlaybackStateEnum.NoConnection }, states);
        }

        [Fact]
        public void AnUnsupportedScreenProtocolEndsTheSession()
        {
            Connect();
            gateway.Send(AsfMessage.MediumStart, MediumType.DISPLAY);
            gateway.Send(AsfMessage.ActualProtocol, MediumType.DISPLAY, w => w.Write((ushort)33));

            Until.True(() => Saw("disconnected"), "disconnected");
            Assert.True(Saw("failure UnsupportedScreenModeError"));
        }
    }
}
