/*
 * Receives the COM control's _ProxyEncoder2Events callbacks and turns each one into the matching
 * .NET event on the owning AxProxyEncoder2. Each callback wraps its single int in a new args
 * object and passes it to the parent's internal Raise method, with the parent as sender.
 */
using System.Runtime.InteropServices;

namespace AxPRXENC2Lib
{
    /// <summary>
    /// ClassInterfaceType.None stops COM interop from generating a class interface, so the control
    /// reaches this object only through the _ProxyEncoder2Events interface it implements.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class AxProxyEncoder2EventMulticaster : PRXENC2Lib._ProxyEncoder2Events
    {
        /// <summary>
        /// Set once by the constructor; it must be non-null, because every callback dereferences
        /// it.
        /// </summary>
        private AxProxyEncoder2 parent;

        public AxProxyEncoder2EventMulticaster(AxProxyEncoder2 parent)
        {
            this.parent = parent;
        }

        public virtual void onConnectProgress(int ulProgress)
        {
            AxPRXENC2Lib._ProxyEncoder2Events_onConnectProgressEvent args = new AxPRXENC2Lib._ProxyEncoder2Events_onConnectProgressEvent(ulProgress);
            // The parent, not this multicaster, is passed as sender, so handlers see the control
            // they subscribed to. The same holds for the six callbacks below.
            this.parent.RaiseOnonConnectProgress(this.parent, args);
        }

        public virtual void onConnectVideoSuccess(int ulLength)
        {
            AxPRXENC2Lib._ProxyEncoder2Events_onConnectVideoSuccessEvent args = new AxPRXENC2Lib._ProxyEncoder2Events_onConnectVideoSuccessEvent(ulLength);
            this.parent.RaiseOnonConnectVideoSuccess(this.parent, args);
        }

        public virtual void onConnectAudioSuccess(int ulLength)
        {
            AxPRXENC2Lib._ProxyEncoder2Events_onConnectAudioSuccessEvent args = new AxPRXENC2Lib._ProxyEncoder2Events_onConnectAudioSuccessEvent(ulLength);
            this.parent.RaiseOnonConnectAudioSuccess(this.parent, args);
        }

        public virtual void onEncodeStart(int ulLength)
        {
            AxPRXENC2Lib._ProxyEncoder2Events_onEncodeStartEvent args = new AxPRXENC2Lib._ProxyEncoder2Events_onEncodeStartEvent(ulLength);
            this.parent.RaiseOnonEncodeStart(this.parent, args);
        }

        public virtual void onEncodeProgress(int ulTime)
        {
            AxPRXENC2Lib._ProxyEncoder2Events_onEncodeProgressEvent args = new AxPRXENC2Lib._ProxyEncoder2Events_onEncodeProgressEvent(ulTime);
            this.parent.RaiseOnonEncodeProgress(this.parent, args);
        }

        public virtual void onEncodeComplete(int ulLength)
        {
            AxPRXENC2Lib._ProxyEncoder2Events_onEncodeCompleteEvent args = new AxPRXENC2Lib._ProxyEncoder2Events_onEncodeCompleteEvent(ulLength);
            this.parent.RaiseOnonEncodeComplete(this.parent, args);
        }

        public virtual void onEncodeError(int lErrorID)
        {
            AxPRXENC2Lib._ProxyEncoder2Events_onEncodeErrorEvent args = new AxPRXENC2Lib._ProxyEncoder2Events_onEncodeErrorEvent(lErrorID);
            this.parent.RaiseOnonEncodeError(this.parent, args);
        }
    }
}
