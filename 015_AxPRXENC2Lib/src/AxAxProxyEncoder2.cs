/*
 * Argument objects for the seven events the encoder control raises. Each holds the single int that
 * the matching callback in AxProxyEncoder2EventMulticaster received; that class builds a fresh
 * object per callback and hands it to AxProxyEncoder2's Raise methods.
 */
namespace AxPRXENC2Lib
{
    public class _ProxyEncoder2Events_onConnectProgressEvent
    {
        /// <summary>
        /// A public mutable field, and every handler in one invocation gets the same object, so a
        /// value overwritten by one handler is what later handlers see.
        /// </summary>
        public int ulProgress;

        public _ProxyEncoder2Events_onConnectProgressEvent(int ulProgress)
        {
            this.ulProgress = ulProgress;
        }
    }
    public class _ProxyEncoder2Events_onConnectVideoSuccessEvent
    {
        public int ulLength;

        public _ProxyEncoder2Events_onConnectVideoSuccessEvent(int ulLength)
        {
            this.ulLength = ulLength;
        }
    }
    public class _ProxyEncoder2Events_onConnectAudioSuccessEvent
    {
        public int ulLength;

        public _ProxyEncoder2Events_onConnectAudioSuccessEvent(int ulLength)
        {
            this.ulLength = ulLength;
        }
    }
    public class _ProxyEncoder2Events_onEncodeStartEvent
    {
        public int ulLength;

        public _ProxyEncoder2Events_onEncodeStartEvent(int ulLength)
        {
            this.ulLength = ulLength;
        }
    }
    public class _ProxyEncoder2Events_onEncodeProgressEvent
    {
        /// <summary>
        /// This event carries ulTime, where the start and complete events carry ulLength; the value
        /// is stored exactly as the callback passed it.
        /// </summary>
        public int ulTime;

        public _ProxyEncoder2Events_onEncodeProgressEvent(int ulTime)
        {
            this.ulTime = ulTime;
        }
    }
    public class _ProxyEncoder2Events_onEncodeCompleteEvent
    {
        public int ulLength;

        public _ProxyEncoder2Events_onEncodeCompleteEvent(int ulLength)
        {
            this.ulLength = ulLength;
        }
    }
    public class _ProxyEncoder2Events_onEncodeErrorEvent
    {
        public int lErrorID;

        public _ProxyEncoder2Events_onEncodeErrorEvent(int lErrorID)
        {
            this.lErrorID = lErrorID;
        }
    }
}
