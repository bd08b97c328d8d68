/*
 * Hosts the encoder ActiveX control in Windows Forms and exposes its COM interface as typed .NET
 * members and events. AxHost creates the control from the CLSID, and AttachInterfaces caches its
 * IProxyEncoder2 pointer in ocx. Every property and method forwards through ocx, and throws
 * InvalidActiveXStateException while ocx is null. CreateSink connects an
 * AxProxyEncoder2EventMulticaster to the control's _ProxyEncoder2Events connection point; its
 * callbacks call the internal Raise methods here, which invoke the handlers that the add and
 * remove accessors have stored in the private delegate fields. DetachSink ends that connection.
 */
using PRXCMNLib;
using PRXENC2Lib;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace AxPRXENC2Lib
{
    /// <summary>
    /// DefaultEvent makes the designer generate an onConnectProgress handler when the control is
    /// double-clicked. The Clsid attribute carries the same GUID that the constructor passes to
    /// AxHost.
    /// </summary>
    [DefaultEvent("onConnectProgress"), AxHost.Clsid("{f6323226-2910-11e2-a0ac-005056c00008}"), DesignTimeVisible(true)]
    public class AxProxyEncoder2 : AxHost
    {

        /// <summary>
        /// The cached interface pointer is set only in AttachInterfaces. It is null until then, or
        /// if that cast failed, and every forwarding member checks it first.
        /// </summary>
        private PRXENC2Lib.IProxyEncoder2 ocx;
        /// <summary>
        /// Created in CreateSink with this control as its parent; it is the object the COM control
        /// calls back into.
        /// </summary>
        private AxProxyEncoder2EventMulticaster eventMulticaster;
        /// <summary>
        /// The handle returned by the connection-point subscription; DetachSink needs it to call
        /// Disconnect.
        /// </summary>
        private ConnectionPointCookie cookie;
        /// <summary>
        /// There is one backing delegate for each of the seven public events, and null means no
        /// subscribers. Delegates are immutable, so the accessors below only ever replace a field
        /// as a whole and never change it in place.
        /// </summary>
        private _ProxyEncoder2Events_onConnectProgressEventHandler onConnectProgressEvent;
        private _ProxyEncoder2Events_onConnectVideoSuccessEventHandler onConnectVideoSuccessEvent;
        private _ProxyEncoder2Events_onConnectAudioSuccessEventHandler onConnectAudioSuccessEvent;
        private _ProxyEncoder2Events_onEncodeStartEventHandler onEncodeStartEvent;
        private _ProxyEncoder2Events_onEncodeProgressEventHandler onEncodeProgressEvent;
        private _ProxyEncoder2Events_onEncodeCompleteEventHandler onEncodeCompleteEvent;
        private _ProxyEncoder2Events_onEncodeErrorEventHandler onEncodeErrorEvent;

        /// <summary>
        /// This event uses custom accessors with a lock-free retry loop, and the other six events
        /// repeat the pattern exactly, differing only in field and delegate type.
        /// </summary>
        public event _ProxyEncoder2Events_onConnectProgressEventHandler onConnectProgress
        {
            add
            {
                // A snapshot of the current invocation list; the loop works from this copy and
                // only rereads the field through CompareExchange.
                _ProxyEncoder2Events_onConnectProgressEventHandler onConnectProgressEvent = this.onConnectProgressEvent;
                _ProxyEncoder2Events_onConnectProgressEventHandler previous;
                do
                {
                    previous = onConnectProgressEvent;

                    // Delegate.Combine returns a new delegate with value appended. When previous
                    // is null it returns value itself, and a null value leaves previous unchanged.
                    _ProxyEncoder2Events_onConnectProgressEventHandler updated = (_ProxyEncoder2Events_onConnectProgressEventHandler)Delegate.Combine(previous, value);
                    // CompareExchange writes updated only if the field still holds previous, and
                    // it returns whatever the field held, so a handler that another thread added
                    // in between is never overwritten. Example: threads A and B both read null,
                    // then A stores HA. B's exchange returns HA rather than null, so B loops,
                    // combines HA with HB and stores both.
                    onConnectProgressEvent = Interlocked.CompareExchange<_ProxyEncoder2Events_onConnectProgressEventHandler>(ref this.onConnectProgressEvent, updated, previous);
                }
                while (onConnectProgressEvent != previous);
            }
            // Removal runs the same retry loop around Delegate.Remove, so a concurrent add or
            // remove is never lost.
            remove
            {
                _ProxyEncoder2Events_onConnectProgressEventHandler onConnectProgressEvent = this.onConnectProgressEvent;
                _ProxyEncoder2Events_onConnectProgressEventHandler previous;
                do
                {
                    previous = onConnectProgressEvent;

                    // Delegate.Remove drops the last occurrence of value's invocation list. If
                    // value was never added it returns previous unchanged, and removing the only
                    // handler yields null, which the Raise method treats as no subscribers.
                    _ProxyEncoder2Events_onConnectProgressEventHandler updated = (_ProxyEncoder2Events_onConnectProgressEventHandler)Delegate.Remove(previous, value);
                    onConnectProgressEvent = Interlocked.CompareExchange<_ProxyEncoder2Events_onConnectProgressEventHandler>(ref this.onConnectProgressEvent, updated, previous);
                }
                while (onConnectProgressEvent != previous);
            }
        }

        public event _ProxyEncoder2Events_onConnectVideoSuccessEventHandler onConnectVideoSuccess
        {
            add
            {
                _ProxyEncoder2Events_onConnectVideoSuccessEventHandler onConnectVideoSuccessEvent = this.onConnectVideoSuccessEvent;
                _ProxyEncoder2Events_onConnectVideoSuccessEventHandler previous;
                do
                {
                    previous = onConnectVideoSuccessEvent;

                    _ProxyEncoder2Events_onConnectVideoSuccessEventHandler updated = (_ProxyEncoder2Events_onConnectVideoSuccessEventHandler)Delegate.Combine(previous, value);
                    onConnectVideoSuccessEvent = Interlocked.CompareExchange<_ProxyEncoder2Events_onConnectVideoSuccessEventHandler>(ref this.onConnectVideoSuccessEvent, updated, previous);
                }
                while (onConnectVideoSuccessEvent != previous);
            }
            remove
            {
                _ProxyEncoder2Events_onConnectVideoSuccessEventHandler onConnectVideoSuccessEvent = this.onConnectVideoSuccessEvent;
                _ProxyEncoder2Events_onConnectVideoSuccessEventHandler previous;
                do
                {
                    previous = onConnectVideoSuccessEvent;

                    _ProxyEncoder2Events_onConnectVideoSuccessEventHandler updated = (_ProxyEncoder2Events_onConnectVideoSuccessEventHandler)Delegate.Remove(previous, value);
                    onConnectVideoSuccessEvent = Interlocked.CompareExchange<_ProxyEncoder2Events_onConnectVideoSuccessEventHandler>(ref this.onConnectVideoSuccessEvent, updated, previous);
                }
                while (onConnectVideoSuccessEvent != previous);
            }
        }

        public event _ProxyEncoder2Events_onConnectAudioSuccessEventHandler onConnectAudioSuccess
        {
            add
            {
                _ProxyEncoder2Events_onConnectAudioSuccessEventHandler onConnectAudioSuccessEvent = this.onConnectAudioSuccessEvent;
                _ProxyEncoder2Events_onConnectAudioSuccessEventHandler previous;
                do
                {
                    previous = onConnectAudioSuccessEvent;

                    _ProxyEncoder2Events_onConnectAudioSuccessEventHandler updated = (_ProxyEncoder2Events_onConnectAudioSuccessEventHandler)Delegate.Combine(previous, value);
                    onConnectAudioSuccessEvent = Interlocked.CompareExchange<_ProxyEncoder2Events_onConnectAudioSuccessEventHandler>(ref this.onConnectAudioSuccessEvent, updated, previous);
                }
                while (onConnectAudioSuccessEvent != previous);
            }
            remove
            {
                _ProxyEncoder2Events_onConnectAudioSuccessEventHandler onConnectAudioSuccessEvent = this.onConnectAudioSuccessEvent;
                _ProxyEncoder2Events_onConnectAudioSuccessEventHandler previous;
                do
                {
                    previous = onConnectAudioSuccessEvent;

                    _ProxyEncoder2Events_onConnectAudioSuccessEventHandler updated = (_ProxyEncoder2Events_onConnectAudioSuccessEventHandler)Delegate.Remove(previous, value);
                    onConnectAudioSuccessEvent = Interlocked.CompareExchange<_ProxyEncoder2Events_onConnectAudioSuccessEventHandler>(ref this.onConnectAudioSuccessEvent, updated, previous);
                }
                while (onConnectAudioSuccessEvent != previous);
            }
        }

        /// <summary>
        /// onEncodeStart, onEncodeProgress, onEncodeComplete and onEncodeError use the identical
        /// compare-and-swap accessors; nothing beyond the field they update differs.
        /// </summary>
        public event _ProxyEncoder2Events_onEncodeStartEventHandler onEncodeStart
        {
            add
            {
                _ProxyEncoder2Events_onEncodeStartEventHandler onEncodeStartEvent = this.onEncodeStartEvent;
                _ProxyEncoder2Events_onEncodeStartEventHandler previous;
                do
                {
                    previous = onEncodeStartEvent;

                    _ProxyEncoder2Events_onEncodeStartEventHandler updated = (_ProxyEncoder2Events_onEncodeStartEventHandler)Delegate.Combine(previous, value);
                    onEncodeStartEvent = Interlocked.CompareExchange<_ProxyEncoder2Events_onEncodeStartEventHandler>(ref this.onEncodeStartEvent, updated, previous);
                }
                while (onEncodeStartEvent != previous);
            }
            remove
            {
                _ProxyEncoder2Events_onEncodeStartEventHandler onEncodeStartEvent = this.onEncodeStartEvent;
                _ProxyEncoder2Events_onEncodeStartEventHandler previous;
                do
                {
                    previous = onEncodeStartEvent;

                    _ProxyEncoder2Events_onEncodeStartEventHandler updated = (_ProxyEncoder2Events_onEncodeStartEventHandler)Delegate.Remove(previous, value);
                    onEncodeStartEvent = Interlocked.CompareExchange<_ProxyEncoder2Events_onEncodeStartEventHandler>(ref this.onEncodeStartEvent, updated, previous);
                }
                while (onEncodeStartEvent != previous);
            }
        }

        public event _ProxyEncoder2Events_onEncodeProgressEventHandler onEncodeProgress
        {
            add
            {
                _ProxyEncoder2Events_onEncodeProgressEventHandler onEncodeProgressEvent = this.onEncodeProgressEvent;
                _ProxyEncoder2Events_onEncodeProgressEventHandler previous;
                do
                {
                    previous = onEncodeProgressEvent;

                    _ProxyEncoder2Events_onEncodeProgressEventHandler updated = (_ProxyEncoder2Events_onEncodeProgressEventHandler)Delegate.Combine(previous, value);
                    onEncodeProgressEvent = Interlocked.CompareExchange<_ProxyEncoder2Events_onEncodeProgressEventHandler>(ref this.onEncodeProgressEvent, updated, previous);
                }
                while (onEncodeProgressEvent != previous);
            }
            remove
            {
                _ProxyEncoder2Events_onEncodeProgressEventHandler onEncodeProgressEvent = this.onEncodeProgressEvent;
                _ProxyEncoder2Events_onEncodeProgressEventHandler previous;
                do
                {
                    previous = onEncodeProgressEvent;

                    _ProxyEncoder2Events_onEncodeProgressEventHandler updated = (_ProxyEncoder2Events_onEncodeProgressEventHandler)Delegate.Remove(previous, value);
                    onEncodeProgressEvent = Interlocked.CompareExchange<_ProxyEncoder2Events_onEncodeProgressEventHandler>(ref this.onEncodeProgressEvent, updated, previous);
                }
                while (onEncodeProgressEvent != previous);
            }
        }

        public event _ProxyEncoder2Events_onEncodeCompleteEventHandler onEncodeComplete
        {
            add
            {
                _ProxyEncoder2Events_onEncodeCompleteEventHandler onEncodeCompleteEvent = this.onEncodeCompleteEvent;
                _ProxyEncoder2Events_onEncodeCompleteEventHandler previous;
                do
                {
                    previous = onEncodeCompleteEvent;

                    _ProxyEncoder2Events_onEncodeCompleteEventHandler updated = (_ProxyEncoder2Events_onEncodeCompleteEventHandler)Delegate.Combine(previous, value);
                    onEncodeCompleteEvent = Interlocked.CompareExchange<_ProxyEncoder2Events_onEncodeCompleteEventHandler>(ref this.onEncodeCompleteEvent, updated, previous);
                }
                while (onEncodeCompleteEvent != previous);
            }
            remove
            {
                _ProxyEncoder2Events_onEncodeCompleteEventHandler onEncodeCompleteEvent = this.onEncodeCompleteEvent;
                _ProxyEncoder2Events_onEncodeCompleteEventHandler previous;
                do
                {
                    previous = onEncodeCompleteEvent;

                    _ProxyEncoder2Events_onEncodeCompleteEventHandler updated = (_ProxyEncoder2Events_onEncodeCompleteEventHandler)Delegate.Remove(previous, value);
                    onEncodeCompleteEvent = Interlocked.CompareExchange<_ProxyEncoder2Events_onEncodeCompleteEventHandler>(ref this.onEncodeCompleteEvent, updated, previous);
                }
                while (onEncodeCompleteEvent != previous);
            }
        }

        public event _ProxyEncoder2Events_onEncodeErrorEventHandler onEncodeError
        {
            add
            {
                _ProxyEncoder2Events_onEncodeErrorEventHandler onEncodeErrorEvent = this.onEncodeErrorEvent;
                _ProxyEncoder2Events_onEncodeErrorEventHandler previous;
                do
                {
                    previous = onEncodeErrorEvent;

                    _ProxyEncoder2Events_onEncodeErrorEventHandler updated = (_ProxyEncoder2Events_onEncodeErrorEventHandler)Delegate.Combine(previous, value);
                    onEncodeErrorEvent = Interlocked.CompareExchange<_ProxyEncoder2Events_onEncodeErrorEventHandler>(ref this.onEncodeErrorEvent, updated, previous);
                }
                while (onEncodeErrorEvent != previous);
            }
            remove
            {
                _ProxyEncoder2Events_onEncodeErrorEventHandler onEncodeErrorEvent = this.onEncodeErrorEvent;
                _ProxyEncoder2Events_onEncodeErrorEventHandler previous;
                do
                {
                    previous = onEncodeErrorEvent;

                    _ProxyEncoder2Events_onEncodeErrorEventHandler updated = (_ProxyEncoder2Events_onEncodeErrorEventHandler)Delegate.Remove(previous, value);
                    onEncodeErrorEvent = Interlocked.CompareExchange<_ProxyEncoder2Events_onEncodeErrorEventHandler>(ref this.onEncodeErrorEvent, updated, previous);
                }
                while (onEncodeErrorEvent != previous);
            }
        }

        /// <summary>
        /// AxHost uses this CLSID string to create the COM object. It must stay in step with the
        /// Clsid attribute on the class.
        /// </summary>
        public AxProxyEncoder2() : base("f6323226-2910-11e2-a0ac-005056c00008")
        {
        }

        /// <summary>
        /// DispId 10 identifies the property to the control's dispatch interface. Browsable(false)
        /// hides it from the Properties window, and Hidden keeps the designer from writing it into
        /// generated code, which fits a getter-only value that throws until the control is
        /// attached.
        /// </summary>
        [DispId(10), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public virtual IProxyVersion Version
        {
            get
            {
                // With no attached control there is nothing to read, so this throws
                // InvalidActiveXStateException naming the property and the kind of access. Every
                // member below uses the same guard with its own name and ActiveXInvokeKind.
                if (this.ocx == null)
                {
                    throw new InvalidActiveXStateException("Version", ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.Version;
            }
        }

        /// <summary>
        /// The property is readable and writable and stays visible in the grid, but Hidden stops
        /// the designer from serializing it, so a design-time value is not written into the form's
        /// code. It has to be set at run time, once ocx is attached.
        /// </summary>
        [DispId(0x49), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual string appname
        {
            get
            {
                if (this.ocx == null)
                {
                    throw new InvalidActiveXStateException("appname", ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.appname;
            }
            set
            {
                if (this.ocx == null)
                {
                    throw new InvalidActiveXStateException("appname", ActiveXInvokeKind.PropertySet);
                }
                // The value goes to the control as given, with null passed through; the wrapper
                // keeps no copy.
                this.ocx.appname = value;
            }
        }

        /// <summary>
        /// Like every Set method here, this forwards its argument without checking it, so an empty
        /// or null name reaches the control unchanged.
        /// </summary>
        public virtual void SetInputLocalRecordingFile(string bstrProxyFileName)
        {
            if (this.ocx == null)
            {
                throw new InvalidActiveXStateException("SetInputLocalRecordingFile", ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetInputLocalRecordingFile(bstrProxyFileName);
        }

        /// <summary>
        /// pCertError is passed straight to the control; this wrapper neither calls it nor keeps a
        /// reference to it.
        /// </summary>
        public virtual void SetInputGatewayRecordedSession(string bstrProtocol, string bstrStationName, string bstrSessionKey, string bstrCredentials, IProxyCertError pCertError)
        {
            if (this.ocx == null)
            {
                throw new InvalidActiveXStateException("SetInputGatewayRecordedSession", ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetInputGatewayRecordedSession(bstrProtocol, bstrStationName, bstrSessionKey, bstrCredentials, pCertError);
        }

        public virtual void SetInputGatewayRecordedSessionFile(string bstrProtocol, string bstrStationName, string bstrFilename, string bstrCredentials, IProxyCertError pCertError)
        {
            if (this.ocx == null)
            {
                throw new InvalidActiveXStateException("SetInputGatewayRecordedSessionFile", ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetInputGatewayRecordedSessionFile(bstrProtocol, bstrStationName, bstrFilename, bstrCredentials, pCertError);
        }

        /// <summary>
        /// The URL, credentials and cert-error object all go to the control in one call; nothing is
        /// stored on this side.
        /// </summary>
        public virtual void SetInputRecordingFileURL(string bstrRecordingURL, string bstrCredentials, IProxyCertError pCertError)
        {
            if (this.ocx == null)
            {
                throw new InvalidActiveXStateException("SetInputRecordingFileURL", ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetInputRecordingFileURL(bstrRecordingURL, bstrCredentials, pCertError);
        }

        public virtual void SetInputAudioFile(string bstrAudioFileName)
        {
            if (this.ocx == null)
            {
                throw new InvalidActiveXStateException("SetInputAudioFile", ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetInputAudioFile(bstrAudioFileName);
        }

        public virtual void SetOutputVideoFile(string bstrVideoFileName)
        {
            if (this.ocx == null)
            {
                throw new InvalidActiveXStateException("SetOutputVideoFile", ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetOutputVideoFile(bstrVideoFileName);
        }

        /// <summary>
        /// The ul-prefixed parameters are signed ints in C#, so negative widths, heights, rates or
        /// frame times pass through. This method does no range checking of its own.
        /// </summary>
        public virtual void SetVideoParams(ProxyEncoder2Mode eMode, int ulFrameWidth, int ulFrameHeight, int ulQuality, int ulPeakBitRate, int ulTimePerFrame, int ulKeyFrameDistance)
        {
            if (this.ocx == null)
            {
                throw new InvalidActiveXStateException("SetVideoParams", ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetVideoParams(eMode, ulFrameWidth, ulFrameHeight, ulQuality, ulPeakBitRate, ulTimePerFrame, ulKeyFrameDistance);
        }

        /// <summary>
        /// Start and end times are forwarded as given, without being compared to each other here.
        /// </summary>
        public virtual void SetInputVideoRange(int lVideoStartTime, int lVideoEndTime)
        {
            if (this.ocx == null)
            {
                throw new InvalidActiveXStateException("SetInputVideoRange", ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetInputVideoRange(lVideoStartTime, lVideoEndTime);
        }

        /// <summary>
        /// The argument is a PRXENC2Lib enum, but C# allows any int to be cast to it, so unnamed
        /// values can still be forwarded.
        /// </summary>
        public virtual void SetAudioParams(ProxyEncoder2AudioAvgBytesPerSecond eAvgBytesPerSecond)
        {
            if (this.ocx == null)
            {
                throw new InvalidActiveXStateException("SetAudioParams", ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetAudioParams(eAvgBytesPerSecond);
        }

        public virtual void SetInputAudioRange(int lAudioStartTime, int lAudioEndTime)
        {
            if (this.ocx == null)
            {
                throw new InvalidActiveXStateException("SetInputAudioRange", ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetInputAudioRange(lAudioStartTime, lAudioEndTime);
        }

        /// <summary>
        /// The offset is a single signed int, so a negative offset is forwarded as readily as a
        /// positive one.
        /// </summary>
        public virtual void SetInputAudioOffset(int lAudioStartOffset)
        {
            if (this.ocx == null)
            {
                throw new InvalidActiveXStateException("SetInputAudioOffset", ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetInputAudioOffset(lAudioStartOffset);
        }

        public virtual void SetOutputDescription(string bstrTitle, string bstrSubtitle, string bstrAuthor)
        {
            if (this.ocx == null)
            {
                throw new InvalidActiveXStateException("SetOutputDescription", ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetOutputDescription(bstrTitle, bstrSubtitle, bstrAuthor);
        }

        /// <summary>
        /// This only forwards the call. Start, progress, completion and error are reported through
        /// the on... events, which reach handlers only if CreateSink connected the sink, so a
        /// handler attached later misses any event fired before it was added.
        /// </summary>
        public virtual void StartEncoding()
        {
            if (this.ocx == null)
            {
                throw new InvalidActiveXStateException("StartEncoding", ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.StartEncoding();
        }

        /// <summary>
        /// The wrapper keeps no encoding state of its own, so this call is forwarded whether or not
        /// encoding was started.
        /// </summary>
        public virtual void CancelEncoding()
        {
            if (this.ocx == null)
            {
                throw new InvalidActiveXStateException("CancelEncoding", ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.CancelEncoding();
        }

        /// <summary>
        /// The ID parameter has the same type and name as the lErrorID field that onEncodeError
        /// delivers. The returned string is whatever the control produces for it.
        /// </summary>
        public virtual string GetErrorDescription(int lErrorID)
        {
            if (this.ocx == null)
            {
                throw new InvalidActiveXStateException("GetErrorDescription", ActiveXInvokeKind.MethodInvoke);
            }
            string str = this.ocx.GetErrorDescription(lErrorID);
            return str;
        }

        /// <summary>
        /// AxHost calls this to hook up events. It builds the multicaster with this control as
        /// parent and subscribes it to the _ProxyEncoder2Events connection point of the object in
        /// ocx, so it depends on AttachInterfaces having set ocx.
        /// </summary>
        protected override void CreateSink()
        {
            // Any exception here is discarded, so if the subscription fails no events are ever
            // raised and cookie keeps its earlier value, while calls through ocx still work.
            try
            {
                this.eventMulticaster = new AxProxyEncoder2EventMulticaster(this);
                this.cookie = new ConnectionPointCookie(this.ocx, this.eventMulticaster, typeof(_ProxyEncoder2Events));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Ends the subscription made in CreateSink by way of the stored cookie.
        /// </summary>
        protected override void DetachSink()
        {
            // Exceptions from Disconnect are discarded, including the NullReferenceException
            // thrown when CreateSink never set cookie, so teardown goes on.
            try
            {
                this.cookie.Disconnect();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// AxHost calls this once the COM object exists. GetOcx returns it as object, and the cast
        /// obtains the IProxyEncoder2 interface.
        /// </summary>
        protected override void AttachInterfaces()
        {
            // If GetOcx or the cast throws, the exception is discarded and ocx is not assigned, so
            // the members above go on throwing InvalidActiveXStateException.
            try
            {
                this.ocx = (IProxyEncoder2)this.GetOcx();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The multicaster calls this when the control fires onConnectProgress; sender is whatever
        /// the multicaster passes in.
        /// </summary>
        internal void RaiseOnonConnectProgress(object sender, _ProxyEncoder2Events_onConnectProgressEvent e)
        {
            // The field is read once into a local, so a handler removed on another thread between
            // the null check and the call cannot cause a null dereference. A handler removed after
            // the read may still be called this once.
            _ProxyEncoder2Events_onConnectProgressEventHandler onConnectProgressEvent = this.onConnectProgressEvent;
            if (onConnectProgressEvent != null)
            {
                // Every subscribed handler runs in order on the current thread with the same args
                // object. An exception from one handler skips the rest and propagates back to the
                // multicaster.
                onConnectProgressEvent(sender, e);
            }
        }

        /// <summary>
        /// The remaining Raise methods repeat the same snapshot-then-invoke step, each for its own
        /// event field.
        /// </summary>
        internal void RaiseOnonConnectVideoSuccess(object sender, _ProxyEncoder2Events_onConnectVideoSuccessEvent e)
        {
            _ProxyEncoder2Events_onConnectVideoSuccessEventHandler onConnectVideoSuccessEvent = this.onConnectVideoSuccessEvent;
            if (onConnectVideoSuccessEvent != null)
            {
                onConnectVideoSuccessEvent(sender, e);
            }
        }

        internal void RaiseOnonConnectAudioSuccess(object sender, _ProxyEncoder2Events_onConnectAudioSuccessEvent e)
        {
            _ProxyEncoder2Events_onConnectAudioSuccessEventHandler onConnectAudioSuccessEvent = this.onConnectAudioSuccessEvent;
            if (onConnectAudioSuccessEvent != null)
            {
                onConnectAudioSuccessEvent(sender, e);
            }
        }

        internal void RaiseOnonEncodeStart(object sender, _ProxyEncoder2Events_onEncodeStartEvent e)
        {
            _ProxyEncoder2Events_onEncodeStartEventHandler onEncodeStartEvent = this.onEncodeStartEvent;
            if (onEncodeStartEvent != null)
            {
                onEncodeStartEvent(sender, e);
            }
        }

        internal void RaiseOnonEncodeProgress(object sender, _ProxyEncoder2Events_onEncodeProgressEvent e)
        {
            _ProxyEncoder2Events_onEncodeProgressEventHandler onEncodeProgressEvent = this.onEncodeProgressEvent;
            if (onEncodeProgressEvent != null)
            {
                onEncodeProgressEvent(sender, e);
            }
        }

        internal void RaiseOnonEncodeComplete(object sender, _ProxyEncoder2Events_onEncodeCompleteEvent e)
        {
            _ProxyEncoder2Events_onEncodeCompleteEventHandler onEncodeCompleteEvent = this.onEncodeCompleteEvent;
            if (onEncodeCompleteEvent != null)
            {
                onEncodeCompleteEvent(sender, e);
            }
        }

        /// <summary>
        /// Handlers receive the control's error ID in e.lErrorID, and that value can be passed to
        /// GetErrorDescription.
        /// </summary>
        internal void RaiseOnonEncodeError(object sender, _ProxyEncoder2Events_onEncodeErrorEvent e)
        {
            _ProxyEncoder2Events_onEncodeErrorEventHandler onEncodeErrorEvent = this.onEncodeErrorEvent;
            if (onEncodeErrorEvent != null)
            {
                onEncodeErrorEvent(sender, e);
            }
        }
    }
}
