/*
 * Wraps the PRXENCLib proxy encoder COM control as a Windows Forms AxHost, so .NET code can set
 * inputs, outputs and codec settings, start or cancel an encode, and receive its notifications as
 * .NET events. AxProxyEncoder keeps the control's IProxyEncoder interface in a field that
 * AttachInterfaces fills. Each public property or method checks that field and forwards the call
 * unchanged. Events travel the other way: CreateSink connects an AxProxyEncoderEventMulticaster to
 * the control's _ProxyEncoderEvents connection point. The control calls the multicaster with plain
 * ints, and the multicaster wraps each int in an argument object and passes it to the matching
 * internal Raise method, which fires the public event with the host as sender.
 */
namespace AxPRXENCLib
{
    
    
    /// <summary>
    ///Represents the AxHost hosting control for the PRXENCLib.ProxyEncoderClass COM class.
    ///</summary>
    [global::System.ComponentModel.DesignTimeVisibleAttribute(true)]
    [global::System.Windows.Forms.AxHost.ClsidAttribute("{f632317e-2910-11e2-a0ac-005056c00008}")]
    [global::System.ComponentModel.DefaultEvent("onConnectProgress")]
    public class AxProxyEncoder : global::System.Windows.Forms.AxHost
    {
        /// <summary>
        /// The control's main interface. It stays null until AttachInterfaces casts GetOcx() to it,
        /// and a failure in that cast is swallowed. A null here is what makes every wrapper below
        /// throw InvalidActiveXStateException instead of calling into COM.
        /// </summary>
        private global::PRXENCLib.IProxyEncoder ocx;
        
        /// <summary>
        /// Sink object created in CreateSink. It keeps a reference back to this host so that COM
        /// callbacks can reach the internal Raise methods.
        /// </summary>
        private global::AxPRXENCLib.AxProxyEncoderEventMulticaster eventMulticaster;
        
        /// <summary>
        /// Ties the multicaster to the control's connection point, and DetachSink calls Disconnect
        /// on it to stop callbacks. It stays null if CreateSink threw before assigning it.
        /// </summary>
        private global::System.Windows.Forms.AxHost.ConnectionPointCookie cookie;
        
        /// <summary>
        /// Passes the same CLSID as the class attribute, without braces, so AxHost knows which COM
        /// class to create for this control.
        /// </summary>
        public AxProxyEncoder() : 
                base("f632317e-2910-11e2-a0ac-005056c00008")
        {
        }
        
        /// <summary>
        /// Read-only version object taken from dispatch member 10. It is hidden from the property
        /// grid and from designer code serialization, so it is only read at run time.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(10)]
        [global::System.ComponentModel.Browsable(false)]
        public virtual global::PRXCMNLib.IProxyVersion Version
        {
            get
            {
                // Every member of this class starts with this guard. The exception names the
                // member and says whether it was a property get, a property set or a method call,
                // which is the only clue a caller gets when the COM object was never attached.
                if ((this.ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("Version", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.Version;
            }
        }
        
        /// <summary>
        /// Read-write string mapped to dispatch member 73. Its serialization visibility is Hidden,
        /// so the designer writes no code for it and any value must be assigned in code at run
        /// time.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [global::System.Runtime.InteropServices.DispId(73)]
        public virtual string appname
        {
            get
            {
                if ((this.ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("appname", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.appname;
            }
            // The setter passes the value through with no checking, so the control decides what an
            // empty or null string means.
            set
            {
                if ((this.ocx == null))
                {
                    throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("appname", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.appname = value;
            }
        }
        
        /// <summary>
        /// Seven events follow. Each is fired only from its matching internal Raise method below,
        /// and only once CreateSink has connected the sink. With no subscribers a notification is
        /// simply dropped.
        /// </summary>
        public event _ProxyEncoderEvents_onConnectProgressEventHandler onConnectProgress;
        
        public event _ProxyEncoderEvents_onConnectVideoSuccessEventHandler onConnectVideoSuccess;
        
        public event _ProxyEncoderEvents_onConnectAudioSuccessEventHandler onConnectAudioSuccess;
        
        public event _ProxyEncoderEvents_onEncodeStartEventHandler onEncodeStart;
        
        public event _ProxyEncoderEvents_onEncodeProgressEventHandler onEncodeProgress;
        
        public event _ProxyEncoderEvents_onEncodeCompleteEventHandler onEncodeComplete;
        
        public event _ProxyEncoderEvents_onEncodeErrorEventHandler onEncodeError;
        
        /// <summary>
        /// The list comes back as an untyped object through a COM VARIANT out parameter, so callers
        /// must cast it to whatever shape the control returns.
        /// </summary>
        public virtual void GetSupportedVideoCodecList(out object pvarVideoCodecList)
        {
            if ((this.ocx == null))
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("GetSupportedVideoCodecList", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.GetSupportedVideoCodecList(out pvarVideoCodecList);
        }
        
        /// <summary>
        /// Same shape as the video list method: guard, then an untyped out value filled by the
        /// control.
        /// </summary>
        public virtual void GetSupportedAudioCodecList(out object pvarAudioCodecList)
        {
            if ((this.ocx == null))
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("GetSupportedAudioCodecList", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.GetSupportedAudioCodecList(out pvarAudioCodecList);
        }
        
        /// <summary>
        /// Unlike the two list methods above, this one takes an audio codec name, so the formats
        /// returned depend on which codec string is passed in.
        /// </summary>
        public virtual void GetSupportedAudioFormatList(string bstrAudioCodec, out object pvarAudioFormatList)
        {
            if ((this.ocx == null))
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("GetSupportedAudioFormatList", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.GetSupportedAudioFormatList(bstrAudioCodec, out pvarAudioFormatList);
        }
        
        /// <summary>
        /// The path string is forwarded unchanged, and whether the file exists is not checked at
        /// this layer.
        /// </summary>
        public virtual void SetInputLocalRecordingFile(string bstrProxyFileName)
        {
            if ((this.ocx == null))
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("SetInputLocalRecordingFile", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetInputLocalRecordingFile(bstrProxyFileName);
        }
        
        /// <summary>
        /// All five arguments, including the certificate-error callback object, go to the control
        /// exactly as given; this wrapper does no null or format checks on any of them.
        /// </summary>
        public virtual void SetInputGatewayRecordedSession(string bstrProtocol, string bstrStationName, string bstrSessionKey, string bstrCredentials, global::PRXCMNLib.IProxyCertError pCertError)
        {
            if ((this.ocx == null))
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("SetInputGatewayRecordedSession", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetInputGatewayRecordedSession(bstrProtocol, bstrStationName, bstrSessionKey, bstrCredentials, pCertError);
        }
        
        public virtual void SetInputGatewayRecordedSessionFile(string bstrProtocol, string bstrStationName, string bstrFilename, string bstrCredentials, global::PRXCMNLib.IProxyCertError pCertError)
        {
            if ((this.ocx == null))
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("SetInputGatewayRecordedSessionFile", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetInputGatewayRecordedSessionFile(bstrProtocol, bstrStationName, bstrFilename, bstrCredentials, pCertError);
        }
        
        public virtual void SetInputRecordingFileURL(string bstrRecordingURL, string bstrCredentials, global::PRXCMNLib.IProxyCertError pCertError)
        {
            if ((this.ocx == null))
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("SetInputRecordingFileURL", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetInputRecordingFileURL(bstrRecordingURL, bstrCredentials, pCertError);
        }
        
        /// <summary>
        /// Forwards the audio file path as given, with the same guard as every other member.
        /// </summary>
        public virtual void SetInputAudioFile(string bstrAudioFileName)
        {
            if ((this.ocx == null))
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("SetInputAudioFile", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetInputAudioFile(bstrAudioFileName);
        }
        
        public virtual void SetInputProfileFile(string bstrProfileFileName)
        {
            if ((this.ocx == null))
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("SetInputProfileFile", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetInputProfileFile(bstrProfileFileName);
        }
        
        public virtual void SetOutputVideoFile(string bstrVideoFileName)
        {
            if ((this.ocx == null))
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("SetOutputVideoFile", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetOutputVideoFile(bstrVideoFileName);
        }
        
        /// <summary>
        /// All seven values pass through unchanged: the mode and the int width, height, quality,
        /// peak rate, frame time and key frame distance. No range or sign check happens here, so a
        /// width of 0 or -1, for example, reaches the control as is.
        /// </summary>
        public virtual void SetVideoParams(global::PRXENCLib.ProxyEncoderMode eMode, int ulFrameWidth, int ulFrameHeight, int ulQuality, int ulPeakBitRate, int ulTimePerFrame, int ulKeyFrameDistance)
        {
            if ((this.ocx == null))
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("SetVideoParams", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetVideoParams(eMode, ulFrameWidth, ulFrameHeight, ulQuality, ulPeakBitRate, ulTimePerFrame, ulKeyFrameDistance);
        }
        
        /// <summary>
        /// Start and end times are forwarded as a pair, without checking that the start comes
        /// before the end.
        /// </summary>
        public virtual void SetInputVideoRange(int lVideoStartTime, int lVideoEndTime)
        {
            if ((this.ocx == null))
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("SetInputVideoRange", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetInputVideoRange(lVideoStartTime, lVideoEndTime);
        }
        
        public virtual void SetInputAudioRange(int lAudioStartTime, int lAudioEndTime)
        {
            if ((this.ocx == null))
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("SetInputAudioRange", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetInputAudioRange(lAudioStartTime, lAudioEndTime);
        }
        
        /// <summary>
        /// A single offset value forwarded as given; negative values are not rejected at this
        /// layer.
        /// </summary>
        public virtual void SetInputAudioOffset(int lAudioStartOffset)
        {
            if ((this.ocx == null))
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("SetInputAudioOffset", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetInputAudioOffset(lAudioStartOffset);
        }
        
        /// <summary>
        /// All four text fields go to the control in one call, so each must be supplied, even if
        /// the caller only cares about one.
        /// </summary>
        public virtual void SetOutputDescription(string bstrAuthor, string bstrCopyRight, string bstrTitle, string bstrDescription)
        {
            if ((this.ocx == null))
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("SetOutputDescription", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetOutputDescription(bstrAuthor, bstrCopyRight, bstrTitle, bstrDescription);
        }
        
        public virtual void SetVideoCodecInfo(string bstrVideoCodecName)
        {
            if ((this.ocx == null))
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("SetVideoCodecInfo", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetVideoCodecInfo(bstrVideoCodecName);
        }
        
        /// <summary>
        /// Codec and format names travel as two separate strings in one call.
        /// </summary>
        public virtual void SetAudioCodecInfo(string bstrAudioCodecName, string bstrAudioFormatName)
        {
            if ((this.ocx == null))
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("SetAudioCodecInfo", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetAudioCodecInfo(bstrAudioCodecName, bstrAudioFormatName);
        }
        
        /// <summary>
        /// Any notifications the control sends during the run reach .NET handlers only if
        /// CreateSink succeeded in connecting the sink; otherwise the encode proceeds with no
        /// events raised.
        /// </summary>
        public virtual void StartEncoding()
        {
            if ((this.ocx == null))
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("StartEncoding", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.StartEncoding();
        }
        
        /// <summary>
        /// Same guard-and-forward shape as StartEncoding. Whatever events follow a cancel are up to
        /// the control.
        /// </summary>
        public virtual void CancelEncoding()
        {
            if ((this.ocx == null))
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("CancelEncoding", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.CancelEncoding();
        }
        
        /// <summary>
        /// Takes an int id of the same type as the lErrorID carried by the onEncodeError argument
        /// and returns the control's string for it. The local only holds the result before it is
        /// returned.
        /// </summary>
        public virtual string GetErrorDescription(int lErrorID)
        {
            if ((this.ocx == null))
            {
                throw new global::System.Windows.Forms.AxHost.InvalidActiveXStateException("GetErrorDescription", global::System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            string retVal = this.ocx.GetErrorDescription(lErrorID);
            return retVal;
        }
        
        /// <summary>
        /// Overrides AxHost's hook for connecting events. It reads this.ocx, so it depends on
        /// AttachInterfaces having already stored the interface. Any exception, including failure
        /// to find the connection point, is caught and ignored. The host then still works for calls
        /// but raises no events.
        /// </summary>
        protected override void CreateSink()
        {
            try
            {
                this.eventMulticaster = new global::AxPRXENCLib.AxProxyEncoderEventMulticaster(this);
                // The cookie advises the control's _ProxyEncoderEvents connection point with the
                // multicaster, which is why the multicaster must implement that interface.
                this.cookie = new global::System.Windows.Forms.AxHost.ConnectionPointCookie(this.ocx, this.eventMulticaster, typeof(global::PRXENCLib._ProxyEncoderEvents));
            }
            catch (global::System.Exception )
            {
            }
        }
        
        /// <summary>
        /// Breaks the event connection made in CreateSink. If the cookie was never assigned, the
        /// call throws NullReferenceException and the catch swallows it, so detaching never fails
        /// outward.
        /// </summary>
        protected override void DetachSink()
        {
            try
            {
                this.cookie.Disconnect();
            }
            catch (global::System.Exception )
            {
            }
        }
        
        /// <summary>
        /// Casting the object from GetOcx() to IProxyEncoder is the one place that fills this.ocx.
        /// A failed cast is swallowed, so the first sign of trouble is an
        /// InvalidActiveXStateException from a later member call.
        /// </summary>
        protected override void AttachInterfaces()
        {
            try
            {
                this.ocx = ((global::PRXENCLib.IProxyEncoder)(this.GetOcx()));
            }
            catch (global::System.Exception )
            {
            }
        }
        
        /// <summary>
        /// Each Raise method fires its event only when a handler is attached. The sender comes from
        /// the multicaster, which always passes the host, so handlers see the AxProxyEncoder rather
        /// than the sink object. These methods are internal, so only code in this assembly, such as
        /// the multicaster, can trigger the events.
        /// </summary>
        internal void RaiseOnonConnectProgress(object sender, global::AxPRXENCLib._ProxyEncoderEvents_onConnectProgressEvent e)
        {
            if ((this.onConnectProgress != null))
            {
                this.onConnectProgress(sender, e);
            }
        }
        
        internal void RaiseOnonConnectVideoSuccess(object sender, global::AxPRXENCLib._ProxyEncoderEvents_onConnectVideoSuccessEvent e)
        {
            if ((this.onConnectVideoSuccess != null))
            {
                this.onConnectVideoSuccess(sender, e);
            }
        }
        
        internal void RaiseOnonConnectAudioSuccess(object sender, global::AxPRXENCLib._ProxyEncoderEvents_onConnectAudioSuccessEvent e)
        {
            if ((this.onConnectAudioSuccess != null))
            {
                this.onConnectAudioSuccess(sender, e);
            }
        }
        
        internal void RaiseOnonEncodeStart(object sender, global::AxPRXENCLib._ProxyEncoderEvents_onEncodeStartEvent e)
        {
            if ((this.onEncodeStart != null))
            {
                this.onEncodeStart(sender, e);
            }
        }
        
        internal void RaiseOnonEncodeProgress(object sender, global::AxPRXENCLib._ProxyEncoderEvents_onEncodeProgressEvent e)
        {
            if ((this.onEncodeProgress != null))
            {
                this.onEncodeProgress(sender, e);
            }
        }
        
        internal void RaiseOnonEncodeComplete(object sender, global::AxPRXENCLib._ProxyEncoderEvents_onEncodeCompleteEvent e)
        {
            if ((this.onEncodeComplete != null))
            {
                this.onEncodeComplete(sender, e);
            }
        }
        
        internal void RaiseOnonEncodeError(object sender, global::AxPRXENCLib._ProxyEncoderEvents_onEncodeErrorEvent e)
        {
            if ((this.onEncodeError != null))
            {
                this.onEncodeError(sender, e);
            }
        }
    }
    
    /// <summary>
    /// One delegate per COM event. Each takes the host as sender and an argument object holding the
    /// single int from the COM callback.
    /// </summary>
    public delegate void _ProxyEncoderEvents_onConnectProgressEventHandler(object sender, _ProxyEncoderEvents_onConnectProgressEvent e);
    
    public delegate void _ProxyEncoderEvents_onConnectVideoSuccessEventHandler(object sender, _ProxyEncoderEvents_onConnectVideoSuccessEvent e);
    
    public delegate void _ProxyEncoderEvents_onConnectAudioSuccessEventHandler(object sender, _ProxyEncoderEvents_onConnectAudioSuccessEvent e);
    
    public delegate void _ProxyEncoderEvents_onEncodeStartEventHandler(object sender, _ProxyEncoderEvents_onEncodeStartEvent e);
    
    public delegate void _ProxyEncoderEvents_onEncodeProgressEventHandler(object sender, _ProxyEncoderEvents_onEncodeProgressEvent e);
    
    public delegate void _ProxyEncoderEvents_onEncodeCompleteEventHandler(object sender, _ProxyEncoderEvents_onEncodeCompleteEvent e);
    
    public delegate void _ProxyEncoderEvents_onEncodeErrorEventHandler(object sender, _ProxyEncoderEvents_onEncodeErrorEvent e);
    
    /// <summary>
    /// Each argument class holds exactly one public, writable int copied from the COM callback. For
    /// example, a connect-progress callback with 40 becomes an object whose ulProgress is 40; no
    /// validation or unit conversion is done.
    /// </summary>
    public class _ProxyEncoderEvents_onConnectProgressEvent
    {
        public int ulProgress;
        
        public _ProxyEncoderEvents_onConnectProgressEvent(int ulProgress)
        {
            this.ulProgress = ulProgress;
        }
    }
    
    public class _ProxyEncoderEvents_onConnectVideoSuccessEvent
    {
        public int ulLength;
        
        public _ProxyEncoderEvents_onConnectVideoSuccessEvent(int ulLength)
        {
            this.ulLength = ulLength;
        }
    }
    
    public class _ProxyEncoderEvents_onConnectAudioSuccessEvent
    {
        public int ulLength;
        
        public _ProxyEncoderEvents_onConnectAudioSuccessEvent(int ulLength)
        {
            this.ulLength = ulLength;
        }
    }
    
    public class _ProxyEncoderEvents_onEncodeStartEvent
    {
        public int ulLength;
        
        public _ProxyEncoderEvents_onEncodeStartEvent(int ulLength)
        {
            this.ulLength = ulLength;
        }
    }
    
    /// <summary>
    /// Carries ulTime rather than a length; the value is whatever the control passed to
    /// onEncodeProgress.
    /// </summary>
    public class _ProxyEncoderEvents_onEncodeProgressEvent
    {
        public int ulTime;
        
        public _ProxyEncoderEvents_onEncodeProgressEvent(int ulTime)
        {
            this.ulTime = ulTime;
        }
    }
    
    public class _ProxyEncoderEvents_onEncodeCompleteEvent
    {
        public int ulLength;
        
        public _ProxyEncoderEvents_onEncodeCompleteEvent(int ulLength)
        {
            this.ulLength = ulLength;
        }
    }
    
    /// <summary>
    /// Holds the control's error id. GetErrorDescription takes an int of the same type and returns
    /// the text for it.
    /// </summary>
    public class _ProxyEncoderEvents_onEncodeErrorEvent
    {
        public int lErrorID;
        
        public _ProxyEncoderEvents_onEncodeErrorEvent(int lErrorID)
        {
            this.lErrorID = lErrorID;
        }
    }
    
    /// <summary>
    ///Handles the events coclass PRXENCLib.ProxyEncoderClass.
    ///</summary>
    [global::System.Runtime.InteropServices.ClassInterface(global::System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class AxProxyEncoderEventMulticaster : global::PRXENCLib._ProxyEncoderEvents
    {
        /// <summary>
        /// Host whose internal Raise methods receive every forwarded event. It is set once, in the
        /// constructor.
        /// </summary>
        private global::AxPRXENCLib.AxProxyEncoder parent;
        
        /// <summary>
        /// CreateSink builds this with the host itself as parent. A null parent would make every
        /// callback below throw NullReferenceException.
        /// </summary>
        public AxProxyEncoderEventMulticaster(global::AxPRXENCLib.AxProxyEncoder parent)
        {
            this.parent = parent;
        }
        
        /// <summary>
        /// The control calls these methods through the _ProxyEncoderEvents interface.
        /// ClassInterfaceType.None on the class means COM sees only that interface and no class
        /// interface. Each method wraps its int and forwards it, so a callback with 75 reaches
        /// onConnectProgress handlers with sender set to the host and e.ulProgress equal to 75.
        /// </summary>
        public virtual void onConnectProgress(int ulProgress)
        {
            global::AxPRXENCLib._ProxyEncoderEvents_onConnectProgressEvent e = new global::AxPRXENCLib._ProxyEncoderEvents_onConnectProgressEvent(ulProgress);
            this.parent.RaiseOnonConnectProgress(this.parent, e);
        }
        
        public virtual void onConnectVideoSuccess(int ulLength)
        {
            global::AxPRXENCLib._ProxyEncoderEvents_onConnectVideoSuccessEvent e = new global::AxPRXENCLib._ProxyEncoderEvents_onConnectVideoSuccessEvent(ulLength);
            this.parent.RaiseOnonConnectVideoSuccess(this.parent, e);
        }
        
        public virtual void onConnectAudioSuccess(int ulLength)
        {
            global::AxPRXENCLib._ProxyEncoderEvents_onConnectAudioSuccessEvent e = new global::AxPRXENCLib._ProxyEncoderEvents_onConnectAudioSuccessEvent(ulLength);
            this.parent.RaiseOnonConnectAudioSuccess(this.parent, e);
        }
        
        public virtual void onEncodeStart(int ulLength)
        {
            global::AxPRXENCLib._ProxyEncoderEvents_onEncodeStartEvent e = new global::AxPRXENCLib._ProxyEncoderEvents_onEncodeStartEvent(ulLength);
            this.parent.RaiseOnonEncodeStart(this.parent, e);
        }
        
        public virtual void onEncodeProgress(int ulTime)
        {
            global::AxPRXENCLib._ProxyEncoderEvents_onEncodeProgressEvent e = new global::AxPRXENCLib._ProxyEncoderEvents_onEncodeProgressEvent(ulTime);
            this.parent.RaiseOnonEncodeProgress(this.parent, e);
        }
        
        public virtual void onEncodeComplete(int ulLength)
        {
            global::AxPRXENCLib._ProxyEncoderEvents_onEncodeCompleteEvent e = new global::AxPRXENCLib._ProxyEncoderEvents_onEncodeCompleteEvent(ulLength);
            this.parent.RaiseOnonEncodeComplete(this.parent, e);
        }
        
        /// <summary>
        /// Last of the forwarders. The error id passes through untouched, so handlers can look up
        /// its text with the host's GetErrorDescription.
        /// </summary>
        public virtual void onEncodeError(int lErrorID)
        {
            global::AxPRXENCLib._ProxyEncoderEvents_onEncodeErrorEvent e = new global::AxPRXENCLib._ProxyEncoderEvents_onEncodeErrorEvent(lErrorID);
            this.parent.RaiseOnonEncodeError(this.parent, e);
        }
    }
}
