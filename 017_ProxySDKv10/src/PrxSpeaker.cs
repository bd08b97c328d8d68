/*
 * Declares managed bindings for a COM speaker proxy: a creatable COM class with two string
 * properties, an IDispatch event interface, one delegate per event and an enum of the event
 * dispatch IDs. Property calls on the class cross into the COM object, and the object raises
 * events back through the event interface. The DispId numbers are the only link between each event
 * member, its enum value and the COM side, so all three must stay equal.
 */
namespace ProxySDKv10 {
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// ComImport with this GUID makes `new` create the COM object registered under that class ID
    /// instead of running managed code. ClassInterfaceType.None generates no class interface, so
    /// callers reach the object only through its two listed interfaces.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("F6323221-2910-11E2-A0AC-005056C00008")]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate)]
    public class ProxySpeakerCustomizationClass : IProxyCustomization, ProxySpeakerCustomization {
        
        /// <summary>
        /// DispId 1 names this property for late-bound IDispatch calls. The extern InternalCall
        /// accessors have no managed body, so the runtime forwards each get and set to the COM
        /// object.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        public virtual extern string productName {
            // The returned BSTR is converted into a managed string.
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            // The value is marshalled into a BSTR and passed in only, so the COM side's changes to
            // it never reach the caller.
            [param: System.Runtime.InteropServices.InAttribute()] [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set; }
        
        /// <summary>
        /// DispId 2 must differ from productName's 1, or IDispatch calls would reach the wrong
        /// property.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        public virtual extern string messageCaption {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [param: System.Runtime.InteropServices.InAttribute()] [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set; }
    }
    
    /// <summary>
    /// FDispatchable with InterfaceIsIDispatch means every member is invoked by DispId through
    /// IDispatch::Invoke, not by vtable order, so reordering members here is harmless but
    /// renumbering is not.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.TypeLibTypeAttribute((System.Runtime.InteropServices.TypeLibTypeFlags.FNonExtensible | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable))]
    [System.Runtime.InteropServices.GuidAttribute("F63235A2-2910-11E2-A0AC-005056C00008")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface _ProxySpeakerEvents {
        
        /// <summary>
        /// The COM source raises this event by DispId 100, the same value as
        /// DID_PKR__WE_ONCONNECTSUCCEEDED.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(100)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void onConnectSucceeded();
        
        /// <summary>
        /// The failure code arrives as a plain 32-bit int, not as an exception.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(101)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void onConnectFailed(
                    int hr);
        
        [System.Runtime.InteropServices.DispIdAttribute(102)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void onDisconnect(
                    int hrResult);
        
        /// <summary>
        /// The string comes in as a BSTR and is read-only for the handler.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(104)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void onExchangeIDs([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrControlID);
        
        [System.Runtime.InteropServices.DispIdAttribute(107)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void onConnectProgress([System.Runtime.InteropServices.InAttribute()] int nProgress);
        
        [System.Runtime.InteropServices.DispIdAttribute(113)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void onHelpInfo([System.Runtime.InteropServices.InAttribute()] int nHelpID);
        
        /// <summary>
        /// Muted and unmuted use the adjacent IDs 130 and 131, kept as a pair in the enum.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(130)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void onSpeakerMuted();
        
        [System.Runtime.InteropServices.DispIdAttribute(131)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void onSpeakerUnmuted();
    }
    
    /// <summary>
    /// ComVisible(false) keeps these delegates out of COM. Each one copies the parameter list of
    /// one event member, so a handler of that type can accept that event's arguments.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _ProxySpeakerEvents_onConnectFailedEventHandler(int hr);
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _ProxySpeakerEvents_onConnectProgressEventHandler([System.Runtime.InteropServices.InAttribute()] int nProgress);
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _ProxySpeakerEvents_onConnectSucceededEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _ProxySpeakerEvents_onDisconnectEventHandler(int hrResult);
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _ProxySpeakerEvents_onExchangeIDsEventHandler([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrControlID);
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _ProxySpeakerEvents_onHelpInfoEventHandler([System.Runtime.InteropServices.InAttribute()] int nHelpID);
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _ProxySpeakerEvents_onSpeakerMutedEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _ProxySpeakerEvents_onSpeakerUnmutedEventHandler();
    
    /// <summary>
    /// Each value repeats the DispIdAttribute of the matching event member. For example,
    /// DID_PKR__WE_ONEXCHANGEIDS is 104, as on onExchangeIDs. IDs such as 103 are skipped because
    /// no member here uses them.
    /// </summary>
    public enum ProxySpeakerEventsDispIDs {
        
        DID_PKR__WE_ONCONNECTSUCCEEDED = 100,
        
        DID_PKR__WE_ONCONNECTFAILED = 101,
        
        DID_PKR__WE_ONDISCONNECT = 102,
        
        DID_PKR__WE_ONEXCHANGEIDS = 104,
        
        DID_PKR__WE_ONCONNECTPROGRESS = 107,
        
        /// <summary>
        /// 113 matches onHelpInfo's DispId. Changing only one of them would break code that maps an
        /// ID to its event.
        /// </summary>
        DID_PKR__WE_ONHELPINFO = 113,
        
        DID_PKR__WE_ONSPEAKERMUTED = 130,
        
        DID_PKR__WE_ONSPEAKERUNMUTED = 131,
    }
}
