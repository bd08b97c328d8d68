/*
 * Wraps an ActiveX control in a Windows Forms AxHost so .NET code can read and set its properties,
 * call its connect, mute and audio-endpoint methods, and receive its callbacks as ordinary .NET
 * events. AxProxySpeaker keeps the control's typed interface once AxHost has created the control
 * and called AttachInterfaces. Every property and method forwards to that interface and throws if
 * it is missing. For callbacks, CreateSink registers an AxProxySpeakerEventMulticaster on the
 * control's _ProxySpeakerEvents connection point. The control calls the multicaster, which packs
 * the arguments into the small event-data classes and calls the matching internal Raise method on
 * its parent to invoke subscribers, and DetachSink removes that registration.
 */
namespace AxPRXSPEAKERLib {
    using System;
    using System.ComponentModel;
    using System.Drawing.Design;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using PRXSPEAKERLib;
    using PRXCMNLib;
    
    
    /// <summary>The UI layer of the Proxy Speaker control</summary>
    [System.ComponentModel.DesignTimeVisible(true)]
    [System.Windows.Forms.AxHost.ClsidAttribute("{f632321f-2910-11e2-a0ac-005056c00008}")]
    public class AxProxySpeaker : System.Windows.Forms.AxHost {
        
        /// <summary>
        /// Typed interface of the hosted control, set only by AttachInterfaces. It stays null
        /// before the control is created or if the cast in AttachInterfaces fails. Every public
        /// member tests it first, so such calls raise InvalidActiveXStateException instead of a
        /// NullReferenceException.
        /// </summary>
        private PRXSPEAKERLib.IProxySpeaker ocx;
        
        /// <summary>
        /// Sink object created in CreateSink; it receives the control's callbacks and forwards each
        /// one to this instance's Raise methods.
        /// </summary>
        private AxPRXSPEAKERLib.AxProxySpeakerEventMulticaster eventMulticaster;
        
        /// <summary>
        /// Registration of eventMulticaster on the control's connection point, which DetachSink
        /// disconnects. It stays null if CreateSink never ran or failed before the assignment.
        /// </summary>
        private AxHost.ConnectionPointCookie cookie;

        /// <summary>
        /// Backing delegates for the eight public events below, one per callback of
        /// _ProxySpeakerEvents. A null field means no subscriber. The add and remove accessors
        /// replace a field with a new combined delegate rather than changing it in place, and the
        /// Raise methods read it to invoke subscribers.
        /// </summary>
        private EventHandler onConnectSucceededEvent;
        private _ProxySpeakerEvents_onConnectFailedEventHandler onConnectFailedEvent;
        private _ProxySpeakerEvents_onDisconnectEventHandler onDisconnectEvent;
        private _ProxySpeakerEvents_onExchangeIDsEventHandler onExchangeIDsEvent;
        private _ProxySpeakerEvents_onConnectProgressEventHandler onConnectProgressEvent;
        private _ProxySpeakerEvents_onHelpInfoEventHandler onHelpInfoEvent;
        private EventHandler onSpeakerMutedEvent;
        private EventHandler onSpeakerUnmutedEvent;

        /// <summary>
        /// Passes the control's class ID to AxHost, which uses it when it creates the control. The
        /// same ID appears in the ClsidAttribute on the class, so the two must change together.
        /// </summary>
        public AxProxySpeaker() : 
                base("f632321f-2910-11e2-a0ac-005056c00008") {
        }

        /// <summary>
        /// Read-only pass-through of the control's controlID. Hidden serialization stops the forms
        /// designer from writing it into form code, and DispId gives the dispatch ID the property
        /// carries on the control's interface.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(2)]
        public virtual string controlID {
            get {
                // Guard shared by every member. With no attached interface, the call fails with
                // InvalidActiveXStateException, naming the member and whether it was a get, a set
                // or a method call, so callers must wait until the control has been created and
                // attached.
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("controlID", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.controlID;
            }
        }

        /// <summary>
        /// Read-only, like controlID. Nothing is cached, so each read is a fresh call into the
        /// control and returns the string exactly as the control reports it.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(3)]
        public virtual string workstationID {
            get {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("workstationID", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.workstationID;
            }
        }

        /// <summary>
        /// Browsable(false) hides this interface-typed property from the Properties window. The
        /// getter returns the object exactly as the control hands it over.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(4)]
        public virtual PRXCMNLib.IProxyVersion Version {
            get {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("Version", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.Version;
            }
        }

        /// <summary>
        /// Read-only access to the control's station object; connectToHost takes this same
        /// IProxyStation type as its pHost argument.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(6)]
        public virtual PRXCMNLib.IProxyStation currentStation {
            get {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("currentStation", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.currentStation;
            }
        }

        /// <summary>
        /// Readable and writable; the getter and the setter each run the null guard separately.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(7)]
        public virtual PRXCMNLib.IProxyCustomization customization {
            get {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("customization", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.customization;
            }
            // The assigned object goes to the control with no check here, so accepting or
            // rejecting null or unsuitable values is left entirely to the control.
            set {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("customization", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.customization = value;
            }
        }

        /// <summary>
        /// Integer forwarded both ways; this wrapper applies no unit conversion or range check, so
        /// the value reaches the control exactly as assigned.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(17)]
        public virtual int deadConnectionTimeout {
            get {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("deadConnectionTimeout", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.deadConnectionTimeout;
            }
            set {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("deadConnectionTimeout", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.deadConnectionTimeout = value;
            }
        }

        /// <summary>
        /// Read-only int rather than bool; the raw value is returned without conversion, so callers
        /// decide how to interpret it.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(18)]
        public virtual int isEncrypted {
            get {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("isEncrypted", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.isEncrypted;
            }
        }

        /// <summary>
        /// Read-only interface object from the control, hidden from the Properties window like the
        /// other interface-typed properties.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(19)]
        public virtual PRXCMNLib.IProxyEncryptionState encryptionState {
            get {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("encryptionState", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.encryptionState;
            }
        }

        /// <summary>
        /// Read-only; connectToHost and connectToHostViaGateway also take an IProxyCertError
        /// argument, the same interface type returned here.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(20)]
        public virtual PRXCMNLib.IProxyCertError certError {
            get {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("certError", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.certError;
            }
        }

        /// <summary>
        /// Read-write int forwarded unchanged in both directions, with no validation in this
        /// wrapper.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(21)]
        public virtual int displayMessages {
            get {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("displayMessages", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.displayMessages;
            }
            set {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("displayMessages", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.displayMessages = value;
            }
        }

        /// <summary>
        /// Read-write string; a null or empty assignment is passed to the control as is.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(22)]
        public virtual string appname {
            get {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("appname", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.appname;
            }
            set {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("appname", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.appname = value;
            }
        }

        /// <summary>
        /// Read-only interface object from the control, not shown in the Properties window.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(24)]
        public virtual PRXCMNLib.IProxyServerAuthInfo serverAuthInfo {
            get {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("serverAuthInfo", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.serverAuthInfo;
            }
        }

        /// <summary>
        /// Read-write endpoint string. setOutputAudioEndpointById is a separate call on the
        /// control, and this wrapper does nothing to keep the two in step.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispId(25)]
        public virtual string audioEndpoint {
            get {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("audioEndpoint", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.audioEndpoint;
            }
            set {
                if ((this.ocx == null)) {
                    throw new AxHost.InvalidActiveXStateException("audioEndpoint", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.audioEndpoint = value;
            }
        }

        /// <summary>
        /// Subscriptions update onConnectSucceededEvent without a lock. Each accessor takes a
        /// snapshot and builds a new multicast delegate from it. Interlocked.CompareExchange then
        /// publishes that delegate only if the field still holds the snapshot. If another thread
        /// changed the field meanwhile, CompareExchange returns the newer value and the loop
        /// retries with it, so concurrent adds or removes are not lost.
        /// </summary>
        public event System.EventHandler onConnectSucceeded
        {
            add
            {
                System.EventHandler handler;
                System.EventHandler oldEventHandler = this.onConnectSucceededEvent;
                System.EventHandler newEventHandler;
                do
                {
                    handler = oldEventHandler;
                    // Delegate.Combine never alters handler. It returns a new invocation list with
                    // value appended, or value alone when handler is null, and handler unchanged
                    // when value is null.
                    newEventHandler = ((System.EventHandler)(System.Delegate.Combine(handler, value)));
                    // Example: two threads both read a null field. Thread A publishes its delegate
                    // first. Thread B's CompareExchange then finds the field no longer equals B's
                    // null snapshot, gets A's delegate back, and loops to combine B onto it.
                    oldEventHandler = System.Threading.Interlocked.CompareExchange(ref onConnectSucceededEvent, newEventHandler, handler);
                }
                while ((object)oldEventHandler != (object)handler);
            }
            remove
            {
                System.EventHandler handler;
                System.EventHandler oldEventHandler = this.onConnectSucceededEvent;
                System.EventHandler newEventHandler;
                do
                {
                    handler = oldEventHandler;
                    // Delegate.Remove drops the last occurrence of value from the list, and
                    // removing the only subscriber yields null. Removing a delegate that was never
                    // added returns handler unchanged, so the exchange still succeeds and the loop
                    // ends.
                    newEventHandler = ((System.EventHandler)(System.Delegate.Remove(handler, value)));
                    oldEventHandler = System.Threading.Interlocked.CompareExchange(ref onConnectSucceededEvent, newEventHandler, handler);
                }
                while ((object)oldEventHandler != (object)handler);
            }
        }

        /// <summary>
        /// Same lock-free add and remove scheme as onConnectSucceeded, applied to
        /// onConnectFailedEvent. Handlers receive the integer the control passed, wrapped in
        /// _ProxySpeakerEvents_onConnectFailedEvent.
        /// </summary>
        public event _ProxySpeakerEvents_onConnectFailedEventHandler onConnectFailed
        {
            add
            {
                _ProxySpeakerEvents_onConnectFailedEventHandler handler;
                _ProxySpeakerEvents_onConnectFailedEventHandler oldEventHandler = this.onConnectFailedEvent;
                _ProxySpeakerEvents_onConnectFailedEventHandler newEventHandler;
                do
                {
                    handler = oldEventHandler;
                    newEventHandler = (_ProxySpeakerEvents_onConnectFailedEventHandler)System.Delegate.Combine(handler, value);
                    oldEventHandler = System.Threading.Interlocked.CompareExchange(ref onConnectFailedEvent, newEventHandler, handler);
                }
                while ((object)oldEventHandler != (object)handler);
            }
            remove
            {
                _ProxySpeakerEvents_onConnectFailedEventHandler handler;
                _ProxySpeakerEvents_onConnectFailedEventHandler oldEventHandler = this.onConnectFailedEvent;
                _ProxySpeakerEvents_onConnectFailedEventHandler newEventHandler;
                do
                {
                    handler = oldEventHandler;
                    newEventHandler = (_ProxySpeakerEvents_onConnectFailedEventHandler)System.Delegate.Remove(handler, value);
                    oldEventHandler = System.Threading.Interlocked.CompareExchange(ref onConnectFailedEvent, newEventHandler, handler);
                }
                while ((object)oldEventHandler != (object)handler);
            }
        }

        /// <summary>
        /// Same compare-and-swap subscription loop; subscribers receive the control's hrResult
        /// value inside _ProxySpeakerEvents_onDisconnectEvent.
        /// </summary>
        public event _ProxySpeakerEvents_onDisconnectEventHandler onDisconnect
        {
            add
            {
                _ProxySpeakerEvents_onDisconnectEventHandler handler;
                _ProxySpeakerEvents_onDisconnectEventHandler oldEventHandler = this.onDisconnectEvent;
                _ProxySpeakerEvents_onDisconnectEventHandler newEventHandler;
                do
                {
                    handler = oldEventHandler;
                    newEventHandler = (_ProxySpeakerEvents_onDisconnectEventHandler)System.Delegate.Combine(handler, value);
                    oldEventHandler = System.Threading.Interlocked.CompareExchange(ref onDisconnectEvent, newEventHandler, handler);
                }
                while ((object)oldEventHandler != (object)handler);
            }
            remove
            {
                _ProxySpeakerEvents_onDisconnectEventHandler handler;
                _ProxySpeakerEvents_onDisconnectEventHandler oldEventHandler = this.onDisconnectEvent;
                _ProxySpeakerEvents_onDisconnectEventHandler newEventHandler;
                do
                {
                    handler = oldEventHandler;
                    newEventHandler = (_ProxySpeakerEvents_onDisconnectEventHandler)System.Delegate.Remove(handler, value);
                    oldEventHandler = System.Threading.Interlocked.CompareExchange(ref onDisconnectEvent, newEventHandler, handler);
                }
                while ((object)oldEventHandler != (object)handler);
            }
        }

        /// <summary>
        /// Same subscription scheme; handlers get the string the control sent, in the bstrControlID
        /// field of the event data.
        /// </summary>
        public event _ProxySpeakerEvents_onExchangeIDsEventHandler onExchangeIDs
        {
            add
            {
                _ProxySpeakerEvents_onExchangeIDsEventHandler handler;
                _ProxySpeakerEvents_onExchangeIDsEventHandler oldEventHandler = this.onExchangeIDsEvent;
                _ProxySpeakerEvents_onExchangeIDsEventHandler newEventHandler;
                do
                {
                    handler = oldEventHandler;
                    newEventHandler = (_ProxySpeakerEvents_onExchangeIDsEventHandler)System.Delegate.Combine(handler, value);
                    oldEventHandler = System.Threading.Interlocked.CompareExchange(ref onExchangeIDsEvent, newEventHandler, handler);
                }
                while ((object)oldEventHandler != (object)handler);
            }
            remove
            {
                _ProxySpeakerEvents_onExchangeIDsEventHandler handler;
                _ProxySpeakerEvents_onExchangeIDsEventHandler oldEventHandler = this.onExchangeIDsEvent;
                _ProxySpeakerEvents_onExchangeIDsEventHandler newEventHandler;
                do
                {
                    handler = oldEventHandler;
                    newEventHandler = (_ProxySpeakerEvents_onExchangeIDsEventHandler)System.Delegate.Remove(handler, value);
                    oldEventHandler = System.Threading.Interlocked.CompareExchange(ref onExchangeIDsEvent, newEventHandler, handler);
                }
                while ((object)oldEventHandler != (object)handler);
            }
        }

        /// <summary>
        /// Same subscription scheme; each raise carries the control's nProgress integer, passed
        /// through without scaling or bounds.
        /// </summary>
        public event _ProxySpeakerEvents_onConnectProgressEventHandler onConnectProgress
        {
            add
            {
                _ProxySpeakerEvents_onConnectProgressEventHandler handler;
                _ProxySpeakerEvents_onConnectProgressEventHandler oldEventHandler = this.onConnectProgressEvent;
                _ProxySpeakerEvents_onConnectProgressEventHandler newEventHandler;
                do
                {
                    handler = oldEventHandler;
                    newEventHandler = (_ProxySpeakerEvents_onConnectProgressEventHandler)System.Delegate.Combine(handler, value);
                    oldEventHandler = System.Threading.Interlocked.CompareExchange(ref onConnectProgressEvent, newEventHandler, handler);
                }
                while ((object)oldEventHandler != (object)handler);
            }
            remove
            {
                _ProxySpeakerEvents_onConnectProgressEventHandler handler;
                _ProxySpeakerEvents_onConnectProgressEventHandler oldEventHandler = this.onConnectProgressEvent;
                _ProxySpeakerEvents_onConnectProgressEventHandler newEventHandler;
                do
                {
                    handler = oldEventHandler;
                    newEventHandler = (_ProxySpeakerEvents_onConnectProgressEventHandler)System.Delegate.Remove(handler, value);
                    oldEventHandler = System.Threading.Interlocked.CompareExchange(ref onConnectProgressEvent, newEventHandler, handler);
                }
                while ((object)oldEventHandler != (object)handler);
            }
        }

        /// <summary>
        /// Same subscription scheme; the event data carries the nHelpID integer exactly as the
        /// control reported it.
        /// </summary>
        public event _ProxySpeakerEvents_onHelpInfoEventHandler onHelpInfo
        {
            add
            {
                _ProxySpeakerEvents_onHelpInfoEventHandler handler;
                _ProxySpeakerEvents_onHelpInfoEventHandler oldEventHandler = this.onHelpInfoEvent;
                _ProxySpeakerEvents_onHelpInfoEventHandler newEventHandler;
                do
                {
                    handler = oldEventHandler;
                    newEventHandler = (_ProxySpeakerEvents_onHelpInfoEventHandler)System.Delegate.Combine(handler, value);
                    oldEventHandler = System.Threading.Interlocked.CompareExchange(ref onHelpInfoEvent, newEventHandler, handler);
                }
                while ((object)oldEventHandler != (object)handler);
            }
            remove
            {
                _ProxySpeakerEvents_onHelpInfoEventHandler handler;
                _ProxySpeakerEvents_onHelpInfoEventHandler oldEventHandler = this.onHelpInfoEvent;
                _ProxySpeakerEvents_onHelpInfoEventHandler newEventHandler;
                do
                {
                    handler = oldEventHandler;
                    newEventHandler = (_ProxySpeakerEvents_onHelpInfoEventHandler)System.Delegate.Remove(handler, value);
                    oldEventHandler = System.Threading.Interlocked.CompareExchange(ref onHelpInfoEvent, newEventHandler, handler);
                }
                while ((object)oldEventHandler != (object)handler);
            }
        }

        /// <summary>
        /// Same scheme with a plain EventHandler. The control's callback has no arguments, so
        /// subscribers get a new empty EventArgs.
        /// </summary>
        public event System.EventHandler onSpeakerMuted
        {
            add
            {
                System.EventHandler handler;
                System.EventHandler oldEventHandler = this.onSpeakerMutedEvent;
                System.EventHandler newEventHandler;
                do
                {
                    handler = oldEventHandler;
                    newEventHandler = ((System.EventHandler)(System.Delegate.Combine(handler, value)));
                    oldEventHandler = System.Threading.Interlocked.CompareExchange(ref onSpeakerMutedEvent, newEventHandler, handler);
                }
                while ((object)oldEventHandler != (object)handler);
            }
            remove
            {
                System.EventHandler handler;
                System.EventHandler oldEventHandler = this.onSpeakerMutedEvent;
                System.EventHandler newEventHandler;
                do
                {
                    handler = oldEventHandler;
                    newEventHandler = ((System.EventHandler)(System.Delegate.Remove(handler, value)));
                    oldEventHandler = System.Threading.Interlocked.CompareExchange(ref onSpeakerMutedEvent, newEventHandler, handler);
                }
                while ((object)oldEventHandler != (object)handler);
            }
        }

        /// <summary>
        /// Counterpart of onSpeakerMuted with its own backing field, so subscribing to one does not
        /// subscribe to the other.
        /// </summary>
        public event System.EventHandler onSpeakerUnmuted
        {
            add
            {
                System.EventHandler handler;
                System.EventHandler oldEventHandler = this.onSpeakerUnmutedEvent;
                System.EventHandler newEventHandler;
                do
                {
                    handler = oldEventHandler;
                    newEventHandler = ((System.EventHandler)(System.Delegate.Combine(handler, value)));
                    oldEventHandler = System.Threading.Interlocked.CompareExchange(ref onSpeakerUnmutedEvent, newEventHandler, handler);
                }
                while ((object)oldEventHandler != (object)handler);
            }
            remove
            {
                System.EventHandler handler;
                System.EventHandler oldEventHandler = this.onSpeakerUnmutedEvent;
                System.EventHandler newEventHandler;
                do
                {
                    handler = oldEventHandler;
                    newEventHandler = ((System.EventHandler)(System.Delegate.Remove(handler, value)));
                    oldEventHandler = System.Threading.Interlocked.CompareExchange(ref onSpeakerUnmutedEvent, newEventHandler, handler);
                }
                while ((object)oldEventHandler != (object)handler);
            }
        }

        /// <summary>
        /// Forwards the station and cert-error objects to the control unchanged. Anything the
        /// control reports back through its callbacks reaches .NET subscribers only if CreateSink
        /// registered the sink; otherwise it is dropped.
        /// </summary>
        public virtual void connectToHost(PRXCMNLib.IProxyStation pHost, PRXCMNLib.IProxyCertError pCertError) {
            if ((this.ocx == null)) {
                throw new AxHost.InvalidActiveXStateException("connectToHost", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.connectToHost(pHost, pCertError);
        }

        /// <summary>
        /// Passes the three strings unchanged. This wrapper neither parses nor validates them, so
        /// empty or null values reach the control as given.
        /// </summary>
        public virtual void connectToHostByName(string bstrProtocol, string bstrStationSpecifier, string bstrCredentials) {
            if ((this.ocx == null)) {
                throw new AxHost.InvalidActiveXStateException("connectToHostByName", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.connectToHostByName(bstrProtocol, bstrStationSpecifier, bstrCredentials);
        }

        /// <summary>
        /// The five arguments are forwarded in the order the control's interface declares them. The
        /// specifier, key and credential strings share one type, so swapping them here would not be
        /// caught at compile time.
        /// </summary>
        public virtual void connectToHostViaGateway(string bstrProtocol, string bstrGatewayStationSpecifier, string bstrHostKey, string bstrCredentials, PRXCMNLib.IProxyCertError pCertError) {
            if ((this.ocx == null)) {
                throw new AxHost.InvalidActiveXStateException("connectToHostViaGateway", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.connectToHostViaGateway(bstrProtocol, bstrGatewayStationSpecifier, bstrHostKey, bstrCredentials, pCertError);
        }

        /// <summary>
        /// Guarded forward to the control's disconnect. It leaves event subscriptions and the
        /// connection-point registration in place.
        /// </summary>
        public virtual void disconnect() {
            if ((this.ocx == null)) {
                throw new AxHost.InvalidActiveXStateException("disconnect", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.disconnect();
        }

        /// <summary>
        /// Forwards to the control with no local state. This wrapper keeps no muted flag, so
        /// callers track state through onSpeakerMuted and onSpeakerUnmuted.
        /// </summary>
        public virtual void mute() {
            if ((this.ocx == null)) {
                throw new AxHost.InvalidActiveXStateException("mute", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.mute();
        }

        /// <summary>
        /// Mirror of mute. Calling it repeatedly just repeats the forwarded call, since nothing
        /// here records the current state.
        /// </summary>
        public virtual void unmute() {
            if ((this.ocx == null)) {
                throw new AxHost.InvalidActiveXStateException("unmute", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.unmute();
        }

        /// <summary>
        /// Fills the three out arguments with whatever objects the control returns. They arrive
        /// typed as object, so callers must cast them. If the guard throws, none of them is
        /// assigned.
        /// </summary>
        public virtual void getActiveAudioEndpoints(out object pvarEndpointNames, out object pvarEndpointIDs, out object pvarEndpointStates) {
            if ((this.ocx == null)) {
                throw new AxHost.InvalidActiveXStateException("getActiveAudioEndpoints", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.getActiveAudioEndpoints(out pvarEndpointNames, out pvarEndpointIDs, out pvarEndpointStates);
        }

        /// <summary>
        /// Passes the ID string to the control unchanged; this wrapper does not check it against
        /// what getActiveAudioEndpoints returned.
        /// </summary>
        public virtual void setOutputAudioEndpointById(string bstrEndpointId) {
            if ((this.ocx == null)) {
                throw new AxHost.InvalidActiveXStateException("setOutputAudioEndpointById", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.setOutputAudioEndpointById(bstrEndpointId);
        }

        /// <summary>
        /// AxHost override that connects callbacks. It builds the multicaster for this instance,
        /// registers it on the control's _ProxySpeakerEvents connection point, and keeps the
        /// resulting cookie for DetachSink.
        /// </summary>
        protected override void CreateSink() {
            try {
                // Created before the cookie because ConnectionPointCookie needs the sink object to
                // register.
                this.eventMulticaster = new AxProxySpeakerEventMulticaster(this);
                // Any failure to register is swallowed by the catch below. The control then still
                // works, but none of the eight events is ever raised, and callers see no error.
                this.cookie = new AxHost.ConnectionPointCookie(this.ocx, this.eventMulticaster, typeof(PRXSPEAKERLib._ProxySpeakerEvents));
            }
            catch (System.Exception ) {
            }
        }

        /// <summary>
        /// AxHost override that unregisters the sink by disconnecting the cookie saved in
        /// CreateSink.
        /// </summary>
        protected override void DetachSink() {
            try {
                // If CreateSink failed before cookie was set, cookie is null, and the resulting
                // exception is caught here, so detaching does not throw to AxHost.
                this.cookie.Disconnect();
            }
            catch (System.Exception ) {
            }
        }

        /// <summary>
        /// Called by AxHost once the control exists; it casts the raw object from GetOcx to
        /// IProxySpeaker and stores it in ocx.
        /// </summary>
        protected override void AttachInterfaces() {
            try {
                // A failed cast is swallowed, leaving ocx null. Every property and method then
                // throws InvalidActiveXStateException later, rather than the failure surfacing
                // here.
                this.ocx = ((PRXSPEAKERLib.IProxySpeaker)(this.GetOcx()));
            }
            catch (System.Exception ) {
            }
        }

        /// <summary>
        /// Called by the multicaster when the control fires the callback. It invokes every
        /// subscriber in the order they were added. An exception from a handler propagates back to
        /// the multicaster and skips the handlers after it.
        /// </summary>
        internal void RaiseOnonConnectSucceeded(object sender, System.EventArgs e) {
            // A null field means nobody subscribed, and the callback is dropped.
            if ((this.onConnectSucceededEvent != null)) {
                this.onConnectSucceededEvent(sender, e);
            }
        }

        /// <summary>
        /// Passes the multicaster's event-data object to every subscriber. All handlers share that
        /// one instance, so a change one handler makes to its public field is seen by the handlers
        /// after it.
        /// </summary>
        internal void RaiseOnonConnectFailed(object sender, _ProxySpeakerEvents_onConnectFailedEvent e) {
            if ((this.onConnectFailedEvent != null)) {
                this.onConnectFailedEvent(sender, e);
            }
        }

        /// <summary>
        /// Like the other Raise methods, this does nothing when onDisconnectEvent is null.
        /// </summary>
        internal void RaiseOnonDisconnect(object sender, _ProxySpeakerEvents_onDisconnectEvent e) {
            if ((this.onDisconnectEvent != null)) {
                this.onDisconnectEvent(sender, e);
            }
        }

        /// <summary>
        /// Delivers the bstrControlID string exactly as the control sent it, null included.
        /// </summary>
        internal void RaiseOnonExchangeIDs(object sender, _ProxySpeakerEvents_onExchangeIDsEvent e) {
            if ((this.onExchangeIDsEvent != null)) {
                this.onExchangeIDsEvent(sender, e);
            }
        }

        /// <summary>
        /// No throttling is applied, so each progress callback from the control produces exactly
        /// one invocation of the subscribers.
        /// </summary>
        internal void RaiseOnonConnectProgress(object sender, _ProxySpeakerEvents_onConnectProgressEvent e) {
            if ((this.onConnectProgressEvent != null)) {
                this.onConnectProgressEvent(sender, e);
            }
        }

        /// <summary>
        /// Forwards the help-info data to every onHelpInfo subscriber, or does nothing if there are
        /// none.
        /// </summary>
        internal void RaiseOnonHelpInfo(object sender, _ProxySpeakerEvents_onHelpInfoEvent e) {
            if ((this.onHelpInfoEvent != null)) {
                this.onHelpInfoEvent(sender, e);
            }
        }

        /// <summary>
        /// Invokes onSpeakerMuted subscribers; sender is the AxProxySpeaker instance passed in by
        /// the multicaster.
        /// </summary>
        internal void RaiseOnonSpeakerMuted(object sender, System.EventArgs e) {
            if ((this.onSpeakerMutedEvent != null)) {
                this.onSpeakerMutedEvent(sender, e);
            }
        }

        /// <summary>
        /// Unmute counterpart; the EventArgs instance carries no data.
        /// </summary>
        internal void RaiseOnonSpeakerUnmuted(object sender, System.EventArgs e) {
            if ((this.onSpeakerUnmutedEvent != null)) {
                this.onSpeakerUnmutedEvent(sender, e);
            }
        }
    }

    /// <summary>Definition of event member in the event interface._onConnectFailed</summary>
    public delegate void _ProxySpeakerEvents_onConnectFailedEventHandler(object sender, _ProxySpeakerEvents_onConnectFailedEvent e);
    
    /// <summary>Class implementing the data for ax event _ProxySpeakerEvents.onConnectFailed </summary>
    public class _ProxySpeakerEvents_onConnectFailedEvent {
        
        /// <summary>
        /// Integer the control passed to its onConnectFailed callback, stored unchanged; the field
        /// is public and writable.
        /// </summary>
        public int hr;
        
        /// <summary>
        /// Copies the callback argument; the multicaster builds one instance per callback.
        /// </summary>
        public _ProxySpeakerEvents_onConnectFailedEvent(int hr) {
            this.hr = hr;
        }
    }
    
    /// <summary>Definition of event member in the event interface._onDisconnect</summary>
    public delegate void _ProxySpeakerEvents_onDisconnectEventHandler(object sender, _ProxySpeakerEvents_onDisconnectEvent e);
    
    /// <summary>Class implementing the data for ax event _ProxySpeakerEvents.onDisconnect </summary>
    public class _ProxySpeakerEvents_onDisconnectEvent {
        
        /// <summary>
        /// Value from the control's onDisconnect callback, copied without interpretation.
        /// </summary>
        public int hrResult;
        
        public _ProxySpeakerEvents_onDisconnectEvent(int hrResult) {
            this.hrResult = hrResult;
        }
    }
    
    /// <summary>Definition of event member in the event interface._onExchangeIDs</summary>
    public delegate void _ProxySpeakerEvents_onExchangeIDsEventHandler(object sender, _ProxySpeakerEvents_onExchangeIDsEvent e);
    
    /// <summary>Class implementing the data for ax event _ProxySpeakerEvents.onExchangeIDs </summary>
    public class _ProxySpeakerEvents_onExchangeIDsEvent {
        
        /// <summary>
        /// String received with onExchangeIDs. Nothing here checks it, so it is null or empty
        /// whenever the control sends that.
        /// </summary>
        public string bstrControlID;
        
        public _ProxySpeakerEvents_onExchangeIDsEvent(string bstrControlID) {
            this.bstrControlID = bstrControlID;
        }
    }
    
    /// <summary>Definition of event member in the event interface._onConnectProgress</summary>
    public delegate void _ProxySpeakerEvents_onConnectProgressEventHandler(object sender, _ProxySpeakerEvents_onConnectProgressEvent e);
    
    /// <summary>Class implementing the data for ax event _ProxySpeakerEvents.onConnectProgress </summary>
    public class _ProxySpeakerEvents_onConnectProgressEvent {
        
        /// <summary>
        /// Progress value as the control reported it; no range is enforced here.
        /// </summary>
        public int nProgress;
        
        public _ProxySpeakerEvents_onConnectProgressEvent(int nProgress) {
            this.nProgress = nProgress;
        }
    }
    
    /// <summary>Definition of event member in the event interface._onHelpInfo</summary>
    public delegate void _ProxySpeakerEvents_onHelpInfoEventHandler(object sender, _ProxySpeakerEvents_onHelpInfoEvent e);
    
    /// <summary>Class implementing the data for ax event _ProxySpeakerEvents.onHelpInfo </summary>
    public class _ProxySpeakerEvents_onHelpInfoEvent {
        
        /// <summary>
        /// Help identifier from onHelpInfo, passed through as a plain integer.
        /// </summary>
        public int nHelpID;
        
        public _ProxySpeakerEvents_onHelpInfoEvent(int nHelpID) {
            this.nHelpID = nHelpID;
        }
    }
    
    /// <summary>
    /// ClassInterfaceType.None stops COM from seeing an automatic class interface, so the control
    /// reaches this sink only through _ProxySpeakerEvents. Each method of that interface builds the
    /// matching event-data object and calls the parent's internal Raise method, passing the parent
    /// as sender.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class AxProxySpeakerEventMulticaster : PRXSPEAKERLib._ProxySpeakerEvents {
        
        /// <summary>
        /// Owning wrapper whose Raise methods receive every callback; set once in the constructor.
        /// </summary>
        private AxProxySpeaker parent;
        
        /// <summary>
        /// CreateSink passes the owning AxProxySpeaker here; the argument is stored without a null
        /// check.
        /// </summary>
        public AxProxySpeakerEventMulticaster(AxProxySpeaker parent) {
            this.parent = parent;
        }
        
        /// <summary>
        /// Argument-free callback: a new empty EventArgs is created and sent to subscribers with
        /// the parent as sender.
        /// </summary>
        public virtual void onConnectSucceeded() {
            System.EventArgs e = new System.EventArgs();
            this.parent.RaiseOnonConnectSucceeded(parent, e);
        }
        
        /// <summary>
        /// Wraps hr in its event-data object before raising, so handlers read it from e.hr.
        /// </summary>
        public virtual void onConnectFailed(int hr) {
            _ProxySpeakerEvents_onConnectFailedEvent e = new _ProxySpeakerEvents_onConnectFailedEvent(hr);
            this.parent.RaiseOnonConnectFailed(parent, e);
        }
        
        /// <summary>
        /// Wraps hrResult and raises onDisconnect on the parent.
        /// </summary>
        public virtual void onDisconnect(int hrResult) {
            _ProxySpeakerEvents_onDisconnectEvent e = new _ProxySpeakerEvents_onDisconnectEvent(hrResult);
            this.parent.RaiseOnonDisconnect(parent, e);
        }
        
        /// <summary>
        /// Forwards the control ID string inside a new event-data object.
        /// </summary>
        public virtual void onExchangeIDs(string bstrControlID) {
            _ProxySpeakerEvents_onExchangeIDsEvent e = new _ProxySpeakerEvents_onExchangeIDsEvent(bstrControlID);
            this.parent.RaiseOnonExchangeIDs(parent, e);
        }
        
        /// <summary>
        /// One event-data object per progress callback; values are not merged or filtered.
        /// </summary>
        public virtual void onConnectProgress(int nProgress) {
            _ProxySpeakerEvents_onConnectProgressEvent e = new _ProxySpeakerEvents_onConnectProgressEvent(nProgress);
            this.parent.RaiseOnonConnectProgress(parent, e);
        }
        
        /// <summary>
        /// Wraps nHelpID and raises onHelpInfo on the parent.
        /// </summary>
        public virtual void onHelpInfo(int nHelpID) {
            _ProxySpeakerEvents_onHelpInfoEvent e = new _ProxySpeakerEvents_onHelpInfoEvent(nHelpID);
            this.parent.RaiseOnonHelpInfo(parent, e);
        }
        
        /// <summary>
        /// Raises onSpeakerMuted on the parent with an empty EventArgs.
        /// </summary>
        public virtual void onSpeakerMuted() {
            System.EventArgs e = new System.EventArgs();
            this.parent.RaiseOnonSpeakerMuted(parent, e);
        }
        
        /// <summary>
        /// Raises onSpeakerUnmuted. Like every method here, it returns to the control only after
        /// all of the parent's subscribers have run.
        /// </summary>
        public virtual void onSpeakerUnmuted() {
            System.EventArgs e = new System.EventArgs();
            this.parent.RaiseOnonSpeakerUnmuted(parent, e);
        }
    }
}
