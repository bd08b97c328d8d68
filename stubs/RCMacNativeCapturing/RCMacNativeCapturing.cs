// Stand-in for RCMacNativeCapturing, the Mac agent's wrapper of the native screen-capture library
// libprxcapturing, which captures the macOS display and is not in the repository. It captures a
// blank virtual screen: after a start, a refresh or a viewer's message one frame of the screen
// buffer's size is ready, and ReadScreenData hands it out in pieces of the reader's buffer size.
using System;
using Proxy.Mono.Common.Host;

namespace Phs
{
    /// <summary>
    /// What a read of the capturer's output gives.
    /// </summary>
    public enum prxcap_opcode_t
    {
        PRXCAP_OP_NONE = 0,
        PRXCAP_OP_DATA = 1,
        PRXCAP_OP_ERROR = 2
    }

    public class RCMacNativeCapturing
    {
        /// <summary>
        /// The error of a capturer that is not started.
        /// </summary>
        public const int PRXCAP_ERROR_NO_CAPTURE = 1003;

        private readonly int screenBufferSize_;
        private int frameLeft_;
        private bool running_;

        public RCMacNativeCapturing(int screenBufferSize)
        {
            screenBufferSize_ = screenBufferSize;
            LastError = PRXCAP_ERROR_NO_CAPTURE;
        }

        /// <summary>
        /// Whether the screen saver may start; the agent turns it off while it asks the user.
        /// </summary>
        public static bool ScreenSaverActive { get; private set; } = true;

        public static void prxcap_setscreensaveractive(bool active, bool ispreloginsession)
        {
            ScreenSaverActive = active;
        }

        public CapturingProfile CurrentCapturingProfile { get; private set; }
        public int LastError { get; private set; }

        /// <summary>
        /// The image type that the capture sends.
        /// </summary>
        public int ActualProtocol
        {
            get { return CurrentCapturingProfile?.Profile?.ImageType ?? 0; }
        }

        public bool Start(CapturingProfile profile, bool wakeScreen, bool isSystemUser)
        {
            CurrentCapturingProfile = profile;
            running_ = true;
            LastError = 0;
            Refresh();
            return true;
        }

        public void ProcessMessage(byte[] buffer, int offset, int size, int headerSize)
        {
            if (running_ && size >= headerSize)
                Refresh();
        }

        public void Refresh()
        {
            frameLeft_ = screenBufferSize_;
        }

        public void RefreshCapturingProfile(CapturingProfile profile, bool isSystemUser)
        {
            CurrentCapturingProfile = profile;
            Refresh();
        }

        public prxcap_opcode_t ReadScreenData(byte[] buffer, int offset, int spaceAvail, ref int dataRead)
        {
            dataRead = 0;
            if (!running_)
                return prxcap_opcode_t.PRXCAP_OP_ERROR;
            if (frameLeft_ == 0)
                return prxcap_opcode_t.PRXCAP_OP_NONE;
            dataRead = Math.Min(frameLeft_, spaceAvail);
            Array.Clear(buffer, offset, dataRead);
            frameLeft_ -= dataRead;
            return prxcap_opcode_t.PRXCAP_OP_DATA;
        }

        public void Stop()
        {
            running_ = false;
            frameLeft_ = 0;
            LastError = PRXCAP_ERROR_NO_CAPTURE;
        }
    }
}
