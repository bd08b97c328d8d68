/*
 * Declares managed views of COM interfaces so the runtime can call into an external object model
 * of groups, hosts, host control connections, poll schedules with their timing fields, host
 * grouping rules and sessions. No member has a managed body: each call goes through COM interop to
 * the object behind the interface's GUID, with strings crossing as BSTRs and objects as interface
 * pointers. The collection interfaces pair an enumerator at DispId -4 with an Item lookup at
 * DispId 0, so callers can either foreach over them or index them. Objects lead to one another
 * only through returned interface pointers: a group creates subgroups and hands out security
 * objects, and a poll schedule hands out its timing schedule.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ProxySDKv10
{
    /// <summary>
    /// ComImport with this Guid binds the interface to the COM type with that GUID, and
    /// TypeIdentifier makes it type-equivalent to any other declaration carrying the same GUID, so
    /// the GUID must never change. DefaultMember names groupName, which carries DispId 0, so
    /// late-bound default access reads the group name.
    /// </summary>
    [ComImport]
    [Guid("F632333E-2910-11E2-A0AC-005056C00008")]
    [TypeIdentifier]
    [DefaultMember("groupName")]
    public interface IProxyGWGroup
    {
        /// <summary>
        /// For a ComImport interface the declaration order of members sets the slot each
        /// early-bound call uses, so members here must not be reordered, inserted or removed.
        /// </summary>
        [DispId(1)]
        string groupID
        {
            // InternalCall with no body means the runtime supplies the call; the BStr return makes
            // the marshaler copy the returned BSTR into a managed string. With only a getter, the
            // id is read-only through this interface.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(1)]
            get;
        }

        /// <summary>
        /// DispId 0 is the dispatch id of the default member, which matches the DefaultMember
        /// attribute on the interface; change both together or neither.
        /// </summary>
        [DispId(0)]
        string groupName
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(0)]
            get;
            // Because of In, the new name is sent as a BSTR for the duration of the call and
            // nothing is copied back into the managed string.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(2)]
        string description
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(2)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// No MarshalAs is given, so this value crosses with the default marshaling for its type.
        /// </summary>
        [DispId(3)]
        GroupType GroupType
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(3)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(3)]
            [param: In]
            set;
        }

        /// <summary>
        /// The host travels as an IProxyGWHost interface pointer, so it should be one obtained from
        /// this same object model, for example from a collection's Item.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(102)]
        void addHost([In][MarshalAs(UnmanagedType.Interface)] IProxyGWHost pHost);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(103)]
        void removeHost([In][MarshalAs(UnmanagedType.Interface)] IProxyGWHost pHost);

        /// <summary>
        /// DispIds on this interface are 101, 102, 103 and 106 with gaps between them; the numbers
        /// belong to the COM server's contract and must not be renumbered. The new group comes back
        /// as an interface pointer built from the name, description and type passed in.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(106)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IProxyGWGroup addGroup([In][MarshalAs(UnmanagedType.BStr)] string bstrGroupName, [In][MarshalAs(UnmanagedType.BStr)] string bstrDescription, [In] GroupType eType);

        /// <summary>
        /// Takes no arguments and acts on the group behind this pointer; the managed reference
        /// still exists afterwards and nothing here marks it unusable.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(101)]
        void deleteGroup();

        /// <summary>
        /// Three read-only getters at DispIds 5, 6 and 7 each return a separate IProxySecurity_v9
        /// pointer; DispId 4 is not used on this interface.
        /// </summary>
        [DispId(5)]
        IProxySecurity_v9 groupSecurity
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(5)]
            get;
        }

        [DispId(6)]
        IProxySecurity_v9 sessionSecurity
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(6)]
            get;
        }

        [DispId(7)]
        IProxySecurity_v9 hostSecurity
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(7)]
            get;
        }
    }

    /// <summary>
    /// Same GUID and default-member rules as the group interface, with the read-only key at DispId
    /// 0 as the default.
    /// </summary>
    [ComImport]
    [Guid("F6323328-2910-11E2-A0AC-005056C00008")]
    [TypeIdentifier]
    [DefaultMember("key")]
    public interface IProxyGWHost
    {
        [DispId(0)]
        string key
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(0)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(101)]
        void deleteHost();

        /// <summary>
        /// Exposed as a plain int with no boolean marshaling, so callers read and write the raw
        /// integer the COM object uses.
        /// </summary>
        [DispId(20)]
        int isManaged
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(20)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(20)]
            [param: In]
            set;
        }

        /// <summary>
        /// Read-only through this interface; there is no setter to change it.
        /// </summary>
        [DispId(38)]
        int transience
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(38)]
            get;
        }

        /// <summary>
        /// This and the next two calls take no arguments and return nothing, so any failure
        /// reported by the COM object as an HRESULT surfaces as an exception from the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(103)]
        void sendWOLSignal();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(104)]
        void updateHostStatus();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(105)]
        void stopHostInstance();
    }

    /// <summary>
    /// Inheriting IEnumerable lets foreach use the GetEnumerator declared below.
    /// </summary>
    [ComImport]
    [Guid("F6323417-2910-11E2-A0AC-005056C00008")]
    [TypeIdentifier]
    [DefaultMember("Item")]
    public interface IProxyGWHostCtrlConnections : System.Collections.IEnumerable
    {
        /// <summary>
        /// DispId -4 is the standard COM new-enum id; the custom marshaler wraps the returned
        /// IEnumVARIANT as an IEnumerator, so items arrive as objects that the caller casts to
        /// IProxyGWHostCtrlConnection.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [DispId(-4)]
        System.Collections.IEnumerator GetEnumerator();

        /// <summary>
        /// The index is marshaled as a VARIANT, so any value that fits one can be passed and the
        /// COM object decides how to read it; the match returns as an interface pointer.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(0)]
        IProxyGWHostCtrlConnection Item([In][MarshalAs(UnmanagedType.Struct)] object varIndex);
    }

    /// <summary>
    /// All five fields are read/write BSTRs at DispIds 1 through 5 and are passed through
    /// unchanged, so their format is set only by the COM object; this interface has no DispId 0 and
    /// no default member.
    /// </summary>
    [ComImport]
    [Guid("F632332F-2910-11E2-A0AC-005056C00008")]
    [TypeIdentifier]
    public interface IProxyGWSchedule
    {
        [DispId(1)]
        string months
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(1)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(2)]
        string daysofmonth
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(2)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(3)]
        string daysofweek
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(3)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(3)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(4)]
        string hours
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(4)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(4)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(5)]
        string minutes
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(5)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(5)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }

    /// <summary>
    /// Derives from IProxyGWGroup2 even though that interface is declared further down; C# resolves
    /// types regardless of their order in the file.
    /// </summary>
    [ComImport]
    [Guid("F6323593-2910-11E2-A0AC-005056C00008")]
    [TypeIdentifier]
    [DefaultMember("groupName")]
    public interface IProxyGWGroup3 : IProxyGWGroup2
    {
        /// <summary>
        /// Takes the base IProxyGWGroup type, so a pointer to any group interface version can be
        /// given as the new parent.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(111)]
        void reparentGroup([In][MarshalAs(UnmanagedType.Interface)] IProxyGWGroup pNewParentGroup);

        /// <summary>
        /// Redeclared with new so that this interface has its own DispId 0 default member matching
        /// its DefaultMember attribute.
        /// </summary>
        [DispId(0)]
        new string groupName { [MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)][DispId(0)] get; [MethodImpl(MethodImplOptions.InternalCall)][DispId(0)][param: In][param: MarshalAs(UnmanagedType.BStr)] set; }
    }

    /// <summary>
    /// Adds only a redeclared groupName over IProxyGWGroup, hiding the inherited one.
    /// </summary>
    [ComImport]
    [Guid("F6323577-2910-11E2-A0AC-005056C00008")]
    [TypeIdentifier]
    [DefaultMember("groupName")]
    public interface IProxyGWGroup2 : IProxyGWGroup
    {
        [DispId(0)]
        new string groupName { [MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)][DispId(0)] get; [MethodImpl(MethodImplOptions.InternalCall)][DispId(0)][param: In][param: MarshalAs(UnmanagedType.BStr)] set; }
    }

    /// <summary>
    /// Item returns the base group interface; casting the result to IProxyGWGroup2 or
    /// IProxyGWGroup3 makes the runtime query the COM object for that interface and throws
    /// InvalidCastException if the object lacks it.
    /// </summary>
    [ComImport]
    [Guid("F632333D-2910-11E2-A0AC-005056C00008")]
    [TypeIdentifier]
    [DefaultMember("Item")]
    public interface IProxyGWGroups : System.Collections.IEnumerable
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [DispId(-4)]
        System.Collections.IEnumerator GetEnumerator();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(0)]
        IProxyGWGroup Item([In][MarshalAs(UnmanagedType.Struct)] object varIndex);
    }

    /// <summary>
    /// Same enumerator and VARIANT-indexed Item pattern as the other collections, yielding poll
    /// schedules.
    /// </summary>
    [ComImport]
    [Guid("F6323330-2910-11E2-A0AC-005056C00008")]
    [TypeIdentifier]
    [DefaultMember("Item")]
    public interface IProxyGWPollSchedules : System.Collections.IEnumerable
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [DispId(-4)]
        System.Collections.IEnumerator GetEnumerator();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(0)]
        IProxyGWPollSchedule Item([In][MarshalAs(UnmanagedType.Struct)] object varIndex);
    }

    /// <summary>
    /// Same collection pattern again, yielding host grouping rules.
    /// </summary>
    [ComImport]
    [Guid("F6323519-2910-11E2-A0AC-005056C00008")]
    [TypeIdentifier]
    [DefaultMember("Item")]
    public interface IProxyGWHostGroupingRules : System.Collections.IEnumerable
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [DispId(-4)]
        System.Collections.IEnumerator GetEnumerator();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(0)]
        IProxyGWHostGroupingRule Item([In][MarshalAs(UnmanagedType.Struct)] object varIndex);
    }

    /// <summary>
    /// The key is read-only, while protocol and address can be set through this interface.
    /// </summary>
    [ComImport]
    [Guid("F6323331-2910-11E2-A0AC-005056C00008")]
    [TypeIdentifier]
    [DefaultMember("key")]
    public interface IProxyGWPollSchedule
    {
        [DispId(0)]
        string key
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(0)]
            get;
        }

        [DispId(2)]
        string protocol
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(2)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(3)]
        string address
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(3)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(3)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// The property itself is read-only, but the returned schedule has writable fields, so
        /// timing is changed on that object rather than by replacing it.
        /// </summary>
        [DispId(4)]
        IProxyGWSchedule schedule
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(4)]
            get;
        }

        /// <summary>
        /// Read-only int exposed without boolean marshaling; like runningAddress below, only the
        /// COM object sets it.
        /// </summary>
        [DispId(5)]
        int running
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(5)]
            get;
        }

        [DispId(6)]
        string runningAddress
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(6)]
            get;
        }

        /// <summary>
        /// Delete and poll use DispIds 100 and 101, in the same ids as the other action methods on
        /// this interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(100)]
        void deleteSchedule();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(101)]
        void pollNow();
    }

    /// <summary>
    /// Both properties are read-only; disconnectHost is the only call that acts on the connection.
    /// </summary>
    [ComImport]
    [Guid("F6323418-2910-11E2-A0AC-005056C00008")]
    [TypeIdentifier]
    [DefaultMember("key")]
    public interface IProxyGWHostCtrlConnection
    {
        [DispId(0)]
        string key
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(0)]
            get;
        }

        [DispId(6)]
        string workstationID
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(6)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(100)]
        void disconnectHost();
    }

    /// <summary>
    /// The rule type, content and group can all be set; the key is read-only and serves as the
    /// default member.
    /// </summary>
    [ComImport]
    [Guid("F632351A-2910-11E2-A0AC-005056C00008")]
    [TypeIdentifier]
    [DefaultMember("key")]
    public interface IProxyGWHostGroupingRule
    {
        [DispId(0)]
        string key
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(0)]
            get;
        }

        [DispId(2)]
        HostGroupingRuleType ruleType
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            [param: In]
            set;
        }

        [DispId(3)]
        string content
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(3)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(3)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Unlike the group interfaces, the group here is a plain string and not an interface
        /// pointer.
        /// </summary>
        [DispId(4)]
        string group
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(4)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(4)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Same DispId 101 used for deletion as on the group and host interfaces.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(101)]
        void deleteRule();
    }

    /// <summary>
    /// Redeclares key with new to keep a DispId 0 default member on the derived interface.
    /// </summary>
    [ComImport]
    [Guid("F632341C-2910-11E2-A0AC-005056C00008")]
    [TypeIdentifier]
    [DefaultMember("key")]
    public interface IProxyGWHost2 : IProxyGWHost
    {
        [DispId(0)]
        new string key { [MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)][DispId(0)] get; }

        /// <summary>
        /// Both groups are passed as BSTR strings rather than group interface pointers.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(106)]
        void moveHost([In][MarshalAs(UnmanagedType.BStr)] string bstrFromGroupID, [In][MarshalAs(UnmanagedType.BStr)] string bstrToGroupID);
    }

    /// <summary>
    /// A session is reached by its read-only key and offers only deletion.
    /// </summary>
    [ComImport]
    [Guid("F632332A-2910-11E2-A0AC-005056C00008")]
    [TypeIdentifier]
    [DefaultMember("key")]
    public interface IProxyGWSession
    {
        [DispId(0)]
        string key
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(0)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(100)]
        void deleteSession();
    }
}
