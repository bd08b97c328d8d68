/*
 * Wraps a COM viewer control so a Windows Forms host can place it on a form, read its state, call
 * its commands and handle its events. AxHost creates the underlying object, and AttachInterfaces
 * casts it to IProxyViewer4 and stores it in ocx. Every property and method checks that ocx is not
 * null and then forwards to it. CreateSink links an event multicaster to the object's
 * _ProxyViewerEvents connection point and keeps the cookie, which DetachSink uses to break that
 * link. The internal Raise methods fire the matching public .NET events and do nothing when no
 * handler is attached.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Design;
using System.ComponentModel.Design;
namespace AxProxyCtlLib
{
    /// <summary>
    /// The CLSID here matches the string passed to the base constructor, so both identify the same
    /// COM class. DesignTimeVisible(true) keeps the control available to the forms designer.
    /// </summary>
    [ClsidAttribute("{f632312b-2910-11e2-a0ac-005056c00008}")]
    [DesignTimeVisible(true)]
    public class AxProxyViewer : AxHost
    {
        /// <summary>
        /// Holds the running control's interface. It stays null until AttachInterfaces succeeds and
        /// is assigned nowhere else in this class. A failed cast therefore leaves every member
        /// below throwing InvalidActiveXStateException.
        /// </summary>
        ProxyCtlLib.IProxyViewer4 ocx = null;
        /// <summary>
        /// Sink object handed to the connection point in CreateSink. It is built with a reference
        /// to this wrapper.
        /// </summary>
        private AxProxyViewerEventMulticaster eventMulticaster;
        /// <summary>
        /// Keeps the event connection between CreateSink and DetachSink. It stays null if the
        /// connection in CreateSink throws before the assignment completes.
        /// </summary>
        private ConnectionPointCookie cookie;
        /// <summary>
        /// Passes the same CLSID as the attribute above, without braces, so AxHost knows which COM
        /// class to create.
        /// </summary>
        public AxProxyViewer() : base("f632312b-2910-11e2-a0ac-005056c00008") { }
        /// <summary>
        /// Every property here is marked Hidden so the forms designer does not read and persist its
        /// value. A read before ocx is set would hit the null guard and throw.
        /// </summary>
        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        [DispId(1)]
        public virtual ProxyCtlLib.DisplayMode currentDisplayMode
        {
            get 
            {
                // Each member repeats this guard. With no live control there is nothing to forward
                // to, so it throws an exception that names the member and whether it was a get, a
                // set or a method call. Without the guard the caller would get a bare
                // NullReferenceException.
                if(ocx == null )
                {
                    throw new AxHost.InvalidActiveXStateException("currentDisplayMode", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                // Forwards straight to the COM object without caching, so each read reflects the
                // control's state at that moment.
                return ocx.currentDisplayMode ;
            }
        }
        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        [DispId(2)]
        public virtual int canCopyText
        {
            get 
            {
                if(ocx == null )
                {
                    throw new AxHost.InvalidActiveXStateException("canCopyText", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.canCopyText ;
            }
        }
        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        [DispId(3)]
        public virtual int canCopyGraphics
        {
            get 
            {
                if(ocx == null )
                {
                    throw new AxHost.InvalidActiveXStateException("canCopyGraphics", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.canCopyGraphics ;
            }
        }
        /// <summary>
        /// For this interface-typed property, Browsable(false) also hides it from the property
        /// grid, on top of keeping it out of designer serialization.
        /// </summary>
        [
        Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        [DispId(4)]
        public virtual PRXCMNLib.IProxyStation currentStation
        {
            get 
            {
                if(ocx == null )
                {
                    throw new AxHost.InvalidActiveXStateException("currentStation", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.currentStation ;
            }
        }
        [
        Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        [DispId(5)]
        public virtual ProxyCtlLib.ProxySettings settings
        {
            get 
            {
                if(ocx == null )
                {
                    throw new AxHost.InvalidActiveXStateException("settings", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.settings ;
            }
            // settings is one of only two properties here with a setter; the other is
            // customization. The setter is guarded the same way but reports PropertySet.
            set 
            {
                if(ocx == null )
                {
                    throw new AxHost.InvalidActiveXStateException("settings", AxHost.ActiveXInvokeKind.PropertySet);
                }
                // The value goes to the control unchanged. This wrapper does no null or range
                // check.
                ocx.settings = value ;
            }
        }
        /// <summary>
        /// sessionLength and sessionPosition are doubles passed through as is. This wrapper applies
        /// no unit conversion and no rounding.
        /// </summary>
        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        [DispId(6)]
        public virtual double sessionLength
        {
            get 
            {
                if(ocx == null )
                {
                    throw new AxHost.InvalidActiveXStateException("sessionLength", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.sessionLength ;
            }
        }
        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        [DispId(7)]
        public virtual double sessionPosition
        {
            get 
            {
                if(ocx == null )
                {
                    throw new AxHost.InvalidActiveXStateException("sessionPosition", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.sessionPosition ;
            }
        }
        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        [DispId(8)]
        public virtual string controlID
        {
            get 
            {
                if(ocx == null )
                {
                    throw new AxHost.InvalidActiveXStateException("controlID", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.controlID ;
            }
        }
        /// <summary>
        /// This DispId 10 property is declared before DispId 9. Calls go through the typed ocx
        /// interface, so the order of declaration here has no effect on them.
        /// </summary>
        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        [DispId(10)]
        public virtual string workstationID
        {
            get 
            {
                if(ocx == null )
                {
                    throw new AxHost.InvalidActiveXStateException("workstationID", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.workstationID ;
            }
        }
        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        [DispId(9)]
        public virtual int hasInputControl
        {
            get 
            {
                if(ocx == null )
                {
                    throw new AxHost.InvalidActiveXStateException("hasInputControl", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.hasInputControl ;
            }
        }
        /// <summary>
        /// -515 is the standard OLE DISPID for a control's window handle. The handle is returned as
        /// a plain int, not an IntPtr.
        /// </summary>
        [
        Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        [DispId(-515)]
        [System.Runtime.InteropServices.ComAliasNameAttribute("System.Int32")]
        public virtual int Hwnd
        {
            get 
            {
                if(ocx == null )
                {
                    throw new AxHost.InvalidActiveXStateException("Hwnd", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.Hwnd ;
            }
        }
        /// <summary>
        /// Palette comes back as an untyped object, so callers must cast it to whatever the control
        /// actually returns.
        /// </summary>
        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        [DispId(11)]
        public virtual object Palette
        {
            get 
            {
                if(ocx == null )
                {
                    throw new AxHost.InvalidActiveXStateException("Palette", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.Palette ;
            }
        }
        [
        Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        [DispId(12)]
        public virtual PRXCMNLib.IProxyVersion Version
        {
            get 
            {
                if(ocx == null )
                {
                    throw new AxHost.InvalidActiveXStateException("Version", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.Version ;
            }
        }
        [
        Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        [DispId(13)]
        public virtual PRXCMNLib.IProxyCustomization customization
        {
            get 
            {
                if(ocx == null )
                {
                    throw new AxHost.InvalidActiveXStateException("customization", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.customization ;
            }
            // Guarded like the getter but reported as PropertySet, so the exception says which
            // direction failed.
            set 
            {
                if(ocx == null )
                {
                    throw new AxHost.InvalidActiveXStateException("customization", AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.customization = value ;
            }
        }
        /// <summary>
        /// -518 is the standard OLE DISPID for a caption. Only a getter is exposed, so the caption
        /// cannot be changed through this wrapper.
        /// </summary>
        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        [DispId(-518)]
        public virtual string Caption
        {
            get 
            {
                if(ocx == null )
                {
                    throw new AxHost.InvalidActiveXStateException("Caption", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.Caption ;
            }
        }
        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        [DispId(14)]
        public virtual int isEncrypted
        {
            get 
            {
                if(ocx == null )
                {
                    throw new AxHost.InvalidActiveXStateException("isEncrypted", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.isEncrypted ;
            }
        }
        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        [DispId(17)]
        public virtual int canAutoShareClipboard
        {
            get 
            {
                if(ocx == null )
                {
                    throw new AxHost.InvalidActiveXStateException("canAutoShareClipboard", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.canAutoShareClipboard ;
            }
        }
        [
        Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        [DispId(15)]
        public virtual PRXCMNLib.IProxyEncryptionState encryptionState
        {
            get 
            {
                if(ocx == null )
                {
                    throw new AxHost.InvalidActiveXStateException("encryptionState", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.encryptionState ;
            }
        }
        [
        Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        [DispId(16)]
        public virtual PRXCMNLib.IProxyCertError certError
        {
            get 
            {
                if(ocx == null )
                {
                    throw new AxHost.InvalidActiveXStateException("certError", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.certError ;
            }
        }
        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        [DispId(18)]
        public virtual int hostExtentsWidth
        {
            get 
            {
                if(ocx == null )
                {
                    throw new AxHost.InvalidActiveXStateException("hostExtentsWidth", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.hostExtentsWidth ;
            }
        }
        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        [DispId(19)]
        public virtual int hostExtentsHeight
        {
            get 
            {
                if(ocx == null )
                {
                    throw new AxHost.InvalidActiveXStateException("hostExtentsHeight", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.hostExtentsHeight ;
            }
        }
        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        [DispId(20)]
        public virtual int canCopyToClipboard
        {
            get 
            {
                if(ocx == null )
                {
                    throw new AxHost.InvalidActiveXStateException("canCopyToClipboard", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.canCopyToClipboard ;
            }
        }
        /// <summary>
        /// The array from the control is returned directly, with the element type and bounds the
        /// COM call produced. Nothing is copied or reshaped here.
        /// </summary>
        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        [DispId(21)]
        public virtual System.Array hostMonitors
        {
            get 
            {
                if(ocx == null )
                {
                    throw new AxHost.InvalidActiveXStateException("hostMonitors", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.hostMonitors ;
            }
        }
        [
        Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        [DispId(22)]
        public virtual PRXCMNLib.IProxyServerAuthInfo serverAuthInfo
        {
            get 
            {
                if(ocx == null )
                {
                    throw new AxHost.InvalidActiveXStateException("serverAuthInfo", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.serverAuthInfo ;
            }
        }
        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        [DispId(23)]
        public virtual int hostCaps
        {
            get 
            {
                if(ocx == null )
                {
                    throw new AxHost.InvalidActiveXStateException("hostCaps", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.hostCaps ;
            }
        }
        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        [DispId(24)]
        public virtual int serviceFeatures
        {
            get 
            {
                if(ocx == null )
                {
                    throw new AxHost.InvalidActiveXStateException("serviceFeatures", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.serviceFeatures ;
            }
        }
        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        [DispId(25)]
        public virtual ProxyCtlLib.tagRECT currentMonitor
        {
            get 
            {
                if(ocx == null )
                {
                    throw new AxHost.InvalidActiveXStateException("currentMonitor", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.currentMonitor ;
            }
        }
        /// <summary>
        /// supportsMultiMon and supportsMonitorSwitch are raw int values from the control, like the
        /// other can, has and is flags in this class.
        /// </summary>
        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        [DispId(26)]
        public virtual int supportsMultiMon
        {
            get 
            {
                if(ocx == null )
                {
                    throw new AxHost.InvalidActiveXStateException("supportsMultiMon", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.supportsMultiMon ;
            }
        }
        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        [DispId(27)]
        public virtual int supportsMonitorSwitch
        {
            get 
            {
                if(ocx == null )
                {
                    throw new AxHost.InvalidActiveXStateException("supportsMonitorSwitch", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.supportsMonitorSwitch ;
            }
        }
        /// <summary>
        /// Events declared with System.EventHandler carry nothing beyond EventArgs. The others use
        /// delegate types whose event classes carry the data for that notification.
        /// </summary>
        public event System.EventHandler onConnectSucceeded;
        public event _ProxyViewerEvents_onConnectFailedEventHandler onConnectFailed;
        public event _ProxyViewerEvents_onDisconnectEventHandler onDisconnect;
        public event System.EventHandler onHostModeSwitch;
        public event _ProxyViewerEvents_onHostMessageEventHandler onHostMessage;
        public event System.EventHandler onClearHostMessage;
        public event _ProxyViewerEvents_onMarkCompleteEventHandler onMarkComplete;
        public event System.EventHandler onCancelMarkMode;
        public event _ProxyViewerEvents_onSeekCompleteEventHandler onSeekComplete;
        public event _ProxyViewerEvents_onPlaybackProgressEventHandler onPlaybackProgress;
        public event System.EventHandler onEndOfSession;
        public event System.EventHandler onInputControlChanged;
        public event _ProxyViewerEvents_onNewPaletteEventHandler onNewPalette;
        public event _ProxyViewerEvents_onConnectProgressEventHandler onConnectProgress;
        public event System.EventHandler onConnectClipboard;
        public event System.EventHandler onDisconnectClipboard;
        public event _ProxyViewerEvents_onClipboardResultEventHandler onClipboardResult;
        public event _ProxyViewerEvents_onClipboardBusyEventHandler onClipboardBusy;
        public event _ProxyViewerEvents_onFeaturesAllowedEventHandler onFeaturesAllowed;
        /// <summary>
        /// Methods use the same guard as properties but report MethodInvoke. Arguments are
        /// forwarded in the same order and without checks, so null or out-of-range values reach the
        /// control as given.
        /// </summary>
        public virtual void connectToHost(PRXCMNLib.IProxyStation pHost, PRXCMNLib.IProxyCertError pCertError)
        {
            if(ocx == null )
            {
                throw new AxHost.InvalidActiveXStateException("connectToHost", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.connectToHost( pHost, pCertError);
        }
        /// <summary>
        /// Connects using protocol, station and credential strings instead of interface objects.
        /// The strings go to the control unchanged.
        /// </summary>
        public virtual void connectToHostByName(string bstrProtocol, string bstrStationSpecifier, string bstrCredentials)
        {
            if(ocx == null )
            {
                throw new AxHost.InvalidActiveXStateException("connectToHostByName", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.connectToHostByName( bstrProtocol, bstrStationSpecifier, bstrCredentials);
        }
        /// <summary>
        /// All five arguments pass through in order. pCertError is handed over as is, including
        /// when it is null.
        /// </summary>
        public virtual void connectToHostViaGateway(string bstrProtocol, string bstrGatewayStationSpecifier, string bstrHostKey, string bstrCredentials, PRXCMNLib.IProxyCertError pCertError)
        {
            if(ocx == null )
            {
                throw new AxHost.InvalidActiveXStateException("connectToHostViaGateway", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.connectToHostViaGateway( bstrProtocol, bstrGatewayStationSpecifier, bstrHostKey, bstrCredentials, pCertError);
        }
        /// <summary>
        /// Has the same parameter shape as connectToHostViaGateway. Only the meaning of the third
        /// string and the target call differ.
        /// </summary>
        public virtual void connectToRecordedSession(string bstrProtocol, string bstrGatewayStationSpecifier, string bstrSessionKey, string bstrCredentials, PRXCMNLib.IProxyCertError pCertError)
        {
            if(ocx == null )
            {
                throw new AxHost.InvalidActiveXStateException("connectToRecordedSession", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.connectToRecordedSession( bstrProtocol, bstrGatewayStationSpecifier, bstrSessionKey, bstrCredentials, pCertError);
        }
        /// <summary>
        /// Same shape again, with a file name in the third position instead of a key.
        /// </summary>
        public virtual void connectToRecordedSessionFile(string bstrProtocol, string bstrGatewayStationSpecifier, string bstrFilename, string bstrCredentials, PRXCMNLib.IProxyCertError pCertError)
        {
            if(ocx == null )
            {
                throw new AxHost.InvalidActiveXStateException("connectToRecordedSessionFile", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.connectToRecordedSessionFile( bstrProtocol, bstrGatewayStationSpecifier, bstrFilename, bstrCredentials, pCertError);
        }
        /// <summary>
        /// Passes two file names straight to the control. This wrapper neither opens nor checks
        /// them.
        /// </summary>
        public virtual void playRecordedSessionFile(string bstrSessionFile, string bstrIndexFile)
        {
            if(ocx == null )
            {
                throw new AxHost.InvalidActiveXStateException("playRecordedSessionFile", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.playRecordedSessionFile( bstrSessionFile, bstrIndexFile);
        }
        public virtual void playRecordedSessionURL(string bstrSessionURL, string bstrCredentials, PRXCMNLib.IProxyCertError pCertError)
        {
            if(ocx == null )
            {
                throw new AxHost.InvalidActiveXStateException("playRecordedSessionURL", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.playRecordedSessionURL( bstrSessionURL, bstrCredentials, pCertError);
        }
        /// <summary>
        /// The protocol and port travel together in the first string. This wrapper does not split
        /// or parse it.
        /// </summary>
        public virtual void connectToVNCServer(string bstrProtocolAndPort, string bstrStationSpecifier, string bstrCredentials, PRXCMNLib.IProxyCertError pCertError)
        {
            if(ocx == null )
            {
                throw new AxHost.InvalidActiveXStateException("connectToVNCServer", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.connectToVNCServer( bstrProtocolAndPort, bstrStationSpecifier, bstrCredentials, pCertError);
        }
        /// <summary>
        /// checkpointHost, disconnect, enterMarkMode and exitMarkMode take no arguments and only
        /// forward the call after the guard.
        /// </summary>
        public virtual void checkpointHost()
        {
            if(ocx == null )
            {
                throw new AxHost.InvalidActiveXStateException("checkpointHost", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.checkpointHost();
        }
        public virtual void disconnect()
        {
            if(ocx == null )
            {
                throw new AxHost.InvalidActiveXStateException("disconnect", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.disconnect();
        }
        public virtual void enterMarkMode()
        {
            if(ocx == null )
            {
                throw new AxHost.InvalidActiveXStateException("enterMarkMode", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.enterMarkMode();
        }
        public virtual void exitMarkMode()
        {
            if(ocx == null )
            {
                throw new AxHost.InvalidActiveXStateException("exitMarkMode", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.exitMarkMode();
        }
        /// <summary>
        /// The two corner points are forwarded as given. This wrapper does not reorder them, so a
        /// call with x1 greater than x2 reaches the control unchanged.
        /// </summary>
        public virtual void copyText(int x1, int y1, int x2, int y2)
        {
            if(ocx == null )
            {
                throw new AxHost.InvalidActiveXStateException("copyText", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.copyText( x1, y1, x2, y2);
        }
        /// <summary>
        /// lFlags is a typed enum that reaches the control unchanged. It comes with the same corner
        /// pair as copyText.
        /// </summary>
        public virtual void copyGraphics(int x1, int y1, int x2, int y2, ProxyCtlLib.CopyGraphicsFlags lFlags)
        {
            if(ocx == null )
            {
                throw new AxHost.InvalidActiveXStateException("copyGraphics", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.copyGraphics( x1, y1, x2, y2, lFlags);
        }
        /// <summary>
        /// Each out argument is assigned by the forwarded call. If the guard throws first, the
        /// caller never receives any of them.
        /// </summary>
        public virtual void getExtents(out int x1, out int y1, out int x2, out int y2)
        {
            if(ocx == null )
            {
                throw new AxHost.InvalidActiveXStateException("getExtents", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.getExtents(out x1, out y1, out x2, out y2);
        }
        public virtual void pause()
        {
            if(ocx == null )
            {
                throw new AxHost.InvalidActiveXStateException("pause", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.pause();
        }
        public virtual void resume()
        {
            if(ocx == null )
            {
                throw new AxHost.InvalidActiveXStateException("resume", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.resume();
        }
        /// <summary>
        /// pause, resume, fastForward, seek and synchronize forward playback commands. The double
        /// arguments pass through without range checks, so zero or negative values reach the
        /// control unchanged.
        /// </summary>
        public virtual void fastForward(double dFactor)
        {
            if(ocx == null )
            {
                throw new AxHost.InvalidActiveXStateException("fastForward", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.fastForward( dFactor);
        }
        public virtual void seek(double dPosition)
        {
            if(ocx == null )
            {
                throw new AxHost.InvalidActiveXStateException("seek", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.seek( dPosition);
        }
        public virtual void synchronize(double dTime)
        {
            if(ocx == null )
            {
                throw new AxHost.InvalidActiveXStateException("synchronize", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.synchronize( dTime);
        }
        /// <summary>
        /// bUnconditional is an int, not a bool, and is passed through unchanged.
        /// </summary>
        public virtual void takeInputControl(int bUnconditional)
        {
            if(ocx == null )
            {
                throw new AxHost.InvalidActiveXStateException("takeInputControl", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.takeInputControl( bUnconditional);
        }
        public virtual void releaseInputControl()
        {
            if(ocx == null )
            {
                throw new AxHost.InvalidActiveXStateException("releaseInputControl", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.releaseInputControl();
        }
        /// <summary>
        /// bVk is a single byte, so it covers values 0 to 255. dwFlags is forwarded untouched.
        /// </summary>
        public virtual void sendKey(byte bVk, int dwFlags)
        {
            if(ocx == null )
            {
                throw new AxHost.InvalidActiveXStateException("sendKey", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.sendKey( bVk, dwFlags);
        }
        /// <summary>
        /// getClipboard and putClipboard take no arguments and return nothing here. Any clipboard
        /// data is handled by the control, not passed back through this wrapper.
        /// </summary>
        public virtual void getClipboard()
        {
            if(ocx == null )
            {
                throw new AxHost.InvalidActiveXStateException("getClipboard", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.getClipboard();
        }
        public virtual void putClipboard()
        {
            if(ocx == null )
            {
                throw new AxHost.InvalidActiveXStateException("putClipboard", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.putClipboard();
        }
        public virtual void scrollToPoint(int x, int y)
        {
            if(ocx == null )
            {
                throw new AxHost.InvalidActiveXStateException("scrollToPoint", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.scrollToPoint( x, y);
        }
        /// <summary>
        /// Uses the same argument pattern as copyGraphics and forwards to a separate control
        /// method.
        /// </summary>
        public virtual void copyToClipboard(int x1, int y1, int x2, int y2, ProxyCtlLib.CopyGraphicsFlags lFlags)
        {
            if(ocx == null )
            {
                throw new AxHost.InvalidActiveXStateException("copyToClipboard", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.copyToClipboard( x1, y1, x2, y2, lFlags);
        }
        /// <summary>
        /// origin and size are interop structures handed to the control as given.
        /// </summary>
        public virtual void setView(ProxyCtlLib.tagPOINT origin, ProxyCtlLib.tagSIZE size)
        {
            if(ocx == null )
            {
                throw new AxHost.InvalidActiveXStateException("setView", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.setView( origin, size);
        }
        /// <summary>
        /// This is the only method here with a return value. The int result is stored in ret and
        /// returned unchanged.
        /// </summary>
        public virtual int queryHostPlatformCaps(int nID)
        {
            if(ocx == null )
            {
                throw new AxHost.InvalidActiveXStateException("queryHostPlatformCaps", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            int ret = ocx.queryHostPlatformCaps(nID);
            return ret;
        }
        /// <summary>
        /// The whole string is passed in one call. This wrapper does not split it into separate
        /// keys.
        /// </summary>
        public virtual void sendTextAsKeystrokes(string bstrText)
        {
            if(ocx == null )
            {
                throw new AxHost.InvalidActiveXStateException("sendTextAsKeystrokes", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.sendTextAsKeystrokes( bstrText);
        }
        /// <summary>
        /// Same five-argument shape as connectToHostViaGateway, forwarded to a different control
        /// method.
        /// </summary>
        public virtual void connectToMediaHostViaGateway(string bstrProtocol, string bstrGatewayStationSpecifier, string bstrHostKey, string bstrCredentials, PRXCMNLib.IProxyCertError pCertError)
        {
            if(ocx == null )
            {
                throw new AxHost.InvalidActiveXStateException("connectToMediaHostViaGateway", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.connectToMediaHostViaGateway( bstrProtocol, bstrGatewayStationSpecifier, bstrHostKey, bstrCredentials, pCertError);
        }
        /// <summary>
        /// AxHost calls this to hook up events. It needs ocx to be set first, because ocx is passed
        /// as the event source. Any exception is swallowed, so a failure leaves methods callable
        /// but with no event connection.
        /// </summary>
        protected override void CreateSink()
        {
            try
            {
                // The multicaster is created before the cookie, so it exists even when the
                // connection below fails.
                eventMulticaster = new AxProxyViewerEventMulticaster(this);
                // Connects the sink to the control's connection point for the _ProxyViewerEvents
                // interface. The returned cookie is the only handle kept for undoing this.
                cookie = new System.Windows.Forms.AxHost.ConnectionPointCookie( ocx, eventMulticaster, typeof(ProxyCtlLib._ProxyViewerEvents));
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// Breaks the event connection made in CreateSink. If cookie was never set, the call on
        /// null throws and the catch swallows it, so DetachSink never passes an error to its
        /// caller.
        /// </summary>
        protected override void DetachSink()
        {
            try
            {
                cookie.Disconnect();
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// AxHost calls this once the COM object exists. Whether every wrapper member works depends
        /// on this cast.
        /// </summary>
        protected override void AttachInterfaces()
        {
            try
            {
                // If the object does not support IProxyViewer4, the cast throws, the catch
                // swallows it and ocx stays null. Later calls then throw
                // InvalidActiveXStateException instead of failing here.
                ocx = (ProxyCtlLib.IProxyViewer4)GetOcx();
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// Each Raise method checks the event for subscribers and invokes it with the sender and
        /// arguments it was given. Because the methods are internal, only code in this assembly can
        /// fire the public events this way.
        /// </summary>
        internal void RaiseOnonConnectSucceeded(object sender,System.EventArgs e)
        {
            if(onConnectSucceeded != null) 
                onConnectSucceeded(sender, e);
        }

        /// <summary>
        /// Passes the typed event object through unchanged, so handlers see exactly what the caller
        /// built.
        /// </summary>
        internal void RaiseOnonConnectFailed(object sender,_ProxyViewerEvents_onConnectFailedEvent e)
        {
            if(onConnectFailed != null) 
                onConnectFailed(sender, e);
        }

        /// <summary>
        /// The disconnect event object is forwarded as received. This wrapper does not inspect it
        /// or change ocx.
        /// </summary>
        internal void RaiseOnonDisconnect(object sender,_ProxyViewerEvents_onDisconnectEvent e)
        {
            if(onDisconnect != null) 
                onDisconnect(sender, e);
        }

        internal void RaiseOnonHostModeSwitch(object sender,System.EventArgs e)
        {
            if(onHostModeSwitch != null) 
                onHostModeSwitch(sender, e);
        }

        /// <summary>
        /// Host message data reaches subscribers in the event object passed in. Nothing is stored
        /// in this wrapper.
        /// </summary>
        internal void RaiseOnonHostMessage(object sender,_ProxyViewerEvents_onHostMessageEvent e)
        {
            if(onHostMessage != null) 
                onHostMessage(sender, e);
        }

        internal void RaiseOnonClearHostMessage(object sender,System.EventArgs e)
        {
            if(onClearHostMessage != null) 
                onClearHostMessage(sender, e);
        }

        /// <summary>
        /// Forwards the mark-complete data. This wrapper does not change any mark-mode state of its
        /// own.
        /// </summary>
        internal void RaiseOnonMarkComplete(object sender,_ProxyViewerEvents_onMarkCompleteEvent e)
        {
            if(onMarkComplete != null) 
                onMarkComplete(sender, e);
        }

        internal void RaiseOnonCancelMarkMode(object sender,System.EventArgs e)
        {
            if(onCancelMarkMode != null) 
                onCancelMarkMode(sender, e);
        }

        internal void RaiseOnonSeekComplete(object sender,_ProxyViewerEvents_onSeekCompleteEvent e)
        {
            if(onSeekComplete != null) 
                onSeekComplete(sender, e);
        }

        /// <summary>
        /// Handlers run synchronously on the calling thread before this method returns.
        /// </summary>
        internal void RaiseOnonPlaybackProgress(object sender,_ProxyViewerEvents_onPlaybackProgressEvent e)
        {
            if(onPlaybackProgress != null) 
                onPlaybackProgress(sender, e);
        }

        internal void RaiseOnonEndOfSession(object sender,System.EventArgs e)
        {
            if(onEndOfSession != null) 
                onEndOfSession(sender, e);
        }

        internal void RaiseOnonInputControlChanged(object sender,System.EventArgs e)
        {
            if(onInputControlChanged != null) 
                onInputControlChanged(sender, e);
        }

        internal void RaiseOnonNewPalette(object sender,_ProxyViewerEvents_onNewPaletteEvent e)
        {
            if(onNewPalette != null) 
                onNewPalette(sender, e);
        }

        /// <summary>
        /// If a handler throws, the exception passes out of this method to whoever called it,
        /// because nothing here catches it.
        /// </summary>
        internal void RaiseOnonConnectProgress(object sender,_ProxyViewerEvents_onConnectProgressEvent e)
        {
            if(onConnectProgress != null) 
                onConnectProgress(sender, e);
        }

        internal void RaiseOnonConnectClipboard(object sender,System.EventArgs e)
        {
            if(onConnectClipboard != null) 
                onConnectClipboard(sender, e);
        }

        internal void RaiseOnonDisconnectClipboard(object sender,System.EventArgs e)
        {
            if(onDisconnectClipboard != null) 
                onDisconnectClipboard(sender, e);
        }

        /// <summary>
        /// Like the other typed Raise methods, it forwards a single event object with no copying or
        /// validation.
        /// </summary>
        internal void RaiseOnonClipboardResult(object sender,_ProxyViewerEvents_onClipboardResultEvent e)
        {
            if(onClipboardResult != null) 
                onClipboardResult(sender, e);
        }

        internal void RaiseOnonClipboardBusy(object sender,_ProxyViewerEvents_onClipboardBusyEvent e)
        {
            if(onClipboardBusy != null) 
                onClipboardBusy(sender, e);
        }

        /// <summary>
        /// Like the rest, this Raise method adds no checks or logging and only invokes the
        /// subscribed handlers.
        /// </summary>
        internal void RaiseOnonFeaturesAllowed(object sender,_ProxyViewerEvents_onFeaturesAllowedEvent e)
        {
            if(onFeaturesAllowed != null) 
                onFeaturesAllowed(sender, e);
        }
    }
}
