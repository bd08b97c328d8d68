/*
 * Holds one row of the ActiveMasterByIdView complex type: several identifiers, host and master
 * keys, user, address, protocol, session and tenant details. CreateActiveMasterByIdView assigns
 * each of the 21 non-nullable properties through its setter, so a null string argument throws
 * while the object is being built. MachineName, Port, SessionKey, AuthPackageName and StationName
 * are nullable and stay null until set. Every setter runs the partial Changing hook,
 * ReportPropertyChanging, SetValidValue, ReportPropertyChanged and the partial Changed hook, in
 * that order. Several members share names with ActiveHostView but differ from it in type, casing
 * or nullability.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace Proxy.Data
{
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmComplexTypeAttribute(NamespaceName = "Proxy.Data.Model", Name = "ActiveMasterByIdView")]
    [Serializable()]
    [DataContractAttribute(IsReference = true)]
    public partial class ActiveMasterByIdView : ComplexObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new ActiveMasterByIdView object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="gatewayId">Initial value of the GatewayId property.</param>
        /// <param name="processId">Initial value of the ProcessId property.</param>
        /// <param name="applicationName">Initial value of the ApplicationName property.</param>
        /// <param name="masterId">Initial value of the MasterId property.</param>
        /// <param name="hostKey">Initial value of the HostKey property.</param>
        /// <param name="masterKey">Initial value of the MasterKey property.</param>
        /// <param name="encryptionDescription">Initial value of the EncryptionDescription property.</param>
        /// <param name="masterUser">Initial value of the MasterUser property.</param>
        /// <param name="ipAddress">Initial value of the IpAddress property.</param>
        /// <param name="authenticatedUser">Initial value of the AuthenticatedUser property.</param>
        /// <param name="protocol">Initial value of the Protocol property.</param>
        /// <param name="isEncrypted">Initial value of the IsEncrypted property.</param>
        /// <param name="hasInputControl">Initial value of the HasInputControl property.</param>
        /// <param name="enumService">Initial value of the EnumService property.</param>
        /// <param name="startTime">Initial value of the StartTime property.</param>
        /// <param name="userCategory">Initial value of the UserCategory property.</param>
        /// <param name="identityId">Initial value of the IdentityId property.</param>
        /// <param name="ipAddressSortable">Initial value of the IpAddressSortable property.</param>
        /// <param name="authority">Initial value of the Authority property.</param>
        /// <param name="tenant">Initial value of the Tenant property.</param>
        public static ActiveMasterByIdView CreateActiveMasterByIdView(global::System.Guid id, global::System.Guid gatewayId, global::System.Guid processId, global::System.String applicationName, global::System.Int64 masterId, global::System.String hostKey, global::System.String masterKey, global::System.String encryptionDescription, global::System.String masterUser, global::System.String ipAddress, global::System.String authenticatedUser, global::System.String protocol, global::System.Boolean isEncrypted, global::System.Boolean hasInputControl, global::System.Byte enumService, global::System.DateTime startTime, global::System.Int32 userCategory, global::System.Int32 identityId, global::System.String ipAddressSortable, global::System.String authority, global::System.String tenant)
        {
            // The new instance starts with default field values; the assignments below cover every
            // non-nullable property and leave the five nullable ones null.
            ActiveMasterByIdView activeMasterByIdView = new ActiveMasterByIdView();
            // The three Guid arguments are assigned first. Value types cannot be null, so none of
            // these three assignments can fail in SetValidValue.
            activeMasterByIdView.Id = id;
            activeMasterByIdView.GatewayId = gatewayId;
            activeMasterByIdView.ProcessId = processId;
            // applicationName is the first string argument, so a null here throws before MasterId
            // or any key has been assigned.
            activeMasterByIdView.ApplicationName = applicationName;
            // masterId is an Int64, unlike the Guid identifiers above it, and is stored without
            // any range check.
            activeMasterByIdView.MasterId = masterId;
            // HostKey and MasterKey are spelled with a capital K here but Hostkey and Masterkey in
            // ActiveHostView. Code that copies between the two types must use each type's own
            // spelling.
            activeMasterByIdView.HostKey = hostKey;
            activeMasterByIdView.MasterKey = masterKey;
            activeMasterByIdView.EncryptionDescription = encryptionDescription;
            activeMasterByIdView.MasterUser = masterUser;
            activeMasterByIdView.IpAddress = ipAddress;
            activeMasterByIdView.AuthenticatedUser = authenticatedUser;
            // Protocol is required on this type, so a null protocol throws here. On
            // ActiveHostView, Protocol accepts null.
            activeMasterByIdView.Protocol = protocol;
            // isEncrypted and hasInputControl are plain bools. hasInputControl cannot carry null
            // here, unlike the nullable HasInputControl on ActiveHostView.
            activeMasterByIdView.IsEncrypted = isEncrypted;
            activeMasterByIdView.HasInputControl = hasInputControl;
            // enumService is a byte, so the type itself limits it to 0 through 255. The setter
            // attaches no meaning to particular values.
            activeMasterByIdView.EnumService = enumService;
            activeMasterByIdView.StartTime = startTime;
            // userCategory is a required int here. The factory always stores it, whereas
            // ActiveHostView leaves its nullable UserCategory null.
            activeMasterByIdView.UserCategory = userCategory;
            activeMasterByIdView.IdentityId = identityId;
            // ipAddressSortable is supplied separately from ipAddress. Nothing here derives one
            // from the other, so the caller must keep the two consistent.
            activeMasterByIdView.IpAddressSortable = ipAddressSortable;
            activeMasterByIdView.Authority = authority;
            activeMasterByIdView.Tenant = tenant;
            // authority and tenant are the last required strings, so a null in either throws only
            // after every earlier property has been assigned.
            return activeMasterByIdView;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Guid Id
        {
            get
            {
                return _Id;
            }
            // Id is a Guid with EntityKeyProperty=false. As a complex-type member it is not a key,
            // and the setter does not check it for uniqueness.
            set
            {
                // An implementation of this hook sees the new Id while _Id still holds the old
                // value. Throwing from the hook stops the change before anything is reported.
                OnIdChanging(value);
                ReportPropertyChanging("Id");
                // The Guid overload of SetValidValue takes only the property name, because a Guid
                // has no null to reject.
                _Id = StructuralObject.SetValidValue(value, "Id");
                ReportPropertyChanged("Id");
                // This report and the following hook run only after _Id has been written.
                // Listeners reading Id at this point therefore see the new value.
                OnIdChanged();
            }
        }
        /// <summary>
        /// This backing field is written only by the setter, which the factory also uses.
        /// </summary>
        private global::System.Guid _Id;
        partial void OnIdChanging(global::System.Guid value);
        partial void OnIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Guid GatewayId
        {
            get
            {
                return _GatewayId;
            }
            set
            {
                OnGatewayIdChanging(value);
                ReportPropertyChanging("GatewayId");
                // GatewayId follows the same order as Id. The two Guids are stored independently,
                // and nothing relates their values.
                _GatewayId = StructuralObject.SetValidValue(value, "GatewayId");
                ReportPropertyChanged("GatewayId");
                OnGatewayIdChanged();
            }
        }
        private global::System.Guid _GatewayId;
        partial void OnGatewayIdChanging(global::System.Guid value);
        partial void OnGatewayIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Guid ProcessId
        {
            get
            {
                return _ProcessId;
            }
            set
            {
                OnProcessIdChanging(value);
                ReportPropertyChanging("ProcessId");
                // ProcessId is the third required Guid. Like the other two, the factory always
                // assigns it.
                _ProcessId = StructuralObject.SetValidValue(value, "ProcessId");
                ReportPropertyChanged("ProcessId");
                OnProcessIdChanged();
            }
        }
        private global::System.Guid _ProcessId;
        partial void OnProcessIdChanging(global::System.Guid value);
        partial void OnProcessIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String ApplicationName
        {
            get
            {
                return _ApplicationName;
            }
            set
            {
                OnApplicationNameChanging(value);
                ReportPropertyChanging("ApplicationName");
                // false marks ApplicationName as non-nullable, so a null throws a constraint
                // error. This matches IsNullable=false on the attribute.
                _ApplicationName = StructuralObject.SetValidValue(value, false, "ApplicationName");
                ReportPropertyChanged("ApplicationName");
                OnApplicationNameChanged();
            }
        }
        private global::System.String _ApplicationName;
        partial void OnApplicationNameChanging(global::System.String value);
        partial void OnApplicationNameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Int64 MasterId
        {
            get
            {
                return _MasterId;
            }
            set
            {
                OnMasterIdChanging(value);
                ReportPropertyChanging("MasterId");
                // MasterId is an Int64, so the Int64 overload of SetValidValue is used; it takes
                // no nullable flag.
                _MasterId = StructuralObject.SetValidValue(value, "MasterId");
                ReportPropertyChanged("MasterId");
                OnMasterIdChanged();
            }
        }
        private global::System.Int64 _MasterId;
        partial void OnMasterIdChanging(global::System.Int64 value);
        partial void OnMasterIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String HostKey
        {
            get
            {
                return _HostKey;
            }
            set
            {
                OnHostKeyChanging(value);
                ReportPropertyChanging("HostKey");
                // A null HostKey is rejected. "HostKey" is passed so that the error names this
                // member.
                _HostKey = StructuralObject.SetValidValue(value, false, "HostKey");
                ReportPropertyChanged("HostKey");
                OnHostKeyChanged();
            }
        }
        private global::System.String _HostKey;
        partial void OnHostKeyChanging(global::System.String value);
        partial void OnHostKeyChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String MasterKey
        {
            get
            {
                return _MasterKey;
            }
            set
            {
                OnMasterKeyChanging(value);
                ReportPropertyChanging("MasterKey");
                // MasterKey is checked the same way as HostKey. An empty string is not null and is
                // accepted.
                _MasterKey = StructuralObject.SetValidValue(value, false, "MasterKey");
                ReportPropertyChanged("MasterKey");
                OnMasterKeyChanged();
            }
        }
        private global::System.String _MasterKey;
        partial void OnMasterKeyChanging(global::System.String value);
        partial void OnMasterKeyChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String EncryptionDescription
        {
            get
            {
                return _EncryptionDescription;
            }
            set
            {
                OnEncryptionDescriptionChanging(value);
                ReportPropertyChanging("EncryptionDescription");
                // The setter stores the description as given; it does no parsing or encryption.
                _EncryptionDescription = StructuralObject.SetValidValue(value, false, "EncryptionDescription");
                ReportPropertyChanged("EncryptionDescription");
                OnEncryptionDescriptionChanged();
            }
        }
        private global::System.String _EncryptionDescription;
        partial void OnEncryptionDescriptionChanging(global::System.String value);
        partial void OnEncryptionDescriptionChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String MasterUser
        {
            get
            {
                return _MasterUser;
            }
            set
            {
                OnMasterUserChanging(value);
                ReportPropertyChanging("MasterUser");
                // Same non-null rule as AuthenticatedUser; the two required user strings are set
                // independently.
                _MasterUser = StructuralObject.SetValidValue(value, false, "MasterUser");
                ReportPropertyChanged("MasterUser");
                OnMasterUserChanged();
            }
        }
        private global::System.String _MasterUser;
        partial void OnMasterUserChanging(global::System.String value);
        partial void OnMasterUserChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String IpAddress
        {
            get
            {
                return _IpAddress;
            }
            set
            {
                OnIpAddressChanging(value);
                ReportPropertyChanging("IpAddress");
                // The address is stored as a raw string with no format check; only null is
                // refused.
                _IpAddress = StructuralObject.SetValidValue(value, false, "IpAddress");
                ReportPropertyChanged("IpAddress");
                OnIpAddressChanged();
            }
        }
        private global::System.String _IpAddress;
        partial void OnIpAddressChanging(global::System.String value);
        partial void OnIpAddressChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.String MachineName
        {
            get
            {
                return _MachineName;
            }
            set
            {
                OnMachineNameChanging(value);
                ReportPropertyChanging("MachineName");
                // true allows null, so MachineName can be cleared. It is not a factory argument
                // and starts out null.
                _MachineName = StructuralObject.SetValidValue(value, true, "MachineName");
                ReportPropertyChanged("MachineName");
                OnMachineNameChanged();
            }
        }
        private global::System.String _MachineName;
        partial void OnMachineNameChanging(global::System.String value);
        partial void OnMachineNameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String AuthenticatedUser
        {
            get
            {
                return _AuthenticatedUser;
            }
            set
            {
                OnAuthenticatedUserChanging(value);
                ReportPropertyChanging("AuthenticatedUser");
                // If SetValidValue throws here, _AuthenticatedUser keeps its old value, but the
                // changing report on the line above has already been made.
                _AuthenticatedUser = StructuralObject.SetValidValue(value, false, "AuthenticatedUser");
                ReportPropertyChanged("AuthenticatedUser");
                OnAuthenticatedUserChanged();
            }
        }
        private global::System.String _AuthenticatedUser;
        partial void OnAuthenticatedUserChanging(global::System.String value);
        partial void OnAuthenticatedUserChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String Protocol
        {
            get
            {
                return _Protocol;
            }
            set
            {
                OnProtocolChanging(value);
                ReportPropertyChanging("Protocol");
                // Required on this type, so false is passed. ActiveHostView passes true for its
                // Protocol.
                _Protocol = StructuralObject.SetValidValue(value, false, "Protocol");
                ReportPropertyChanged("Protocol");
                OnProtocolChanged();
            }
        }
        private global::System.String _Protocol;
        partial void OnProtocolChanging(global::System.String value);
        partial void OnProtocolChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public Nullable<global::System.Int32> Port
        {
            get
            {
                return _Port;
            }
            set
            {
                OnPortChanging(value);
                ReportPropertyChanging("Port");
                // Nullable<int> uses the nullable overload, so null or any int value is stored
                // without a range check.
                _Port = StructuralObject.SetValidValue(value, "Port");
                ReportPropertyChanged("Port");
                OnPortChanged();
            }
        }
        /// <summary>
        /// This field starts as null and no factory argument sets it, so readers must handle a
        /// missing port.
        /// </summary>
        private Nullable<global::System.Int32> _Port;
        partial void OnPortChanging(Nullable<global::System.Int32> value);
        partial void OnPortChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Boolean IsEncrypted
        {
            get
            {
                return _IsEncrypted;
            }
            set
            {
                OnIsEncryptedChanging(value);
                ReportPropertyChanging("IsEncrypted");
                // IsEncrypted is a required bool set only from the factory argument or by a
                // caller; no other member updates it.
                _IsEncrypted = StructuralObject.SetValidValue(value, "IsEncrypted");
                ReportPropertyChanged("IsEncrypted");
                OnIsEncryptedChanged();
            }
        }
        private global::System.Boolean _IsEncrypted;
        partial void OnIsEncryptedChanging(global::System.Boolean value);
        partial void OnIsEncryptedChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Boolean HasInputControl
        {
            get
            {
                return _HasInputControl;
            }
            set
            {
                OnHasInputControlChanging(value);
                ReportPropertyChanging("HasInputControl");
                // HasInputControl is a plain bool here, so it is always true or false, never null.
                _HasInputControl = StructuralObject.SetValidValue(value, "HasInputControl");
                ReportPropertyChanged("HasInputControl");
                OnHasInputControlChanged();
            }
        }
        private global::System.Boolean _HasInputControl;
        partial void OnHasInputControlChanging(global::System.Boolean value);
        partial void OnHasInputControlChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Byte EnumService
        {
            get
            {
                return _EnumService;
            }
            set
            {
                OnEnumServiceChanging(value);
                ReportPropertyChanging("EnumService");
                // The byte overload stores the value unchanged, and the type already bounds it to
                // 0 through 255.
                _EnumService = StructuralObject.SetValidValue(value, "EnumService");
                ReportPropertyChanged("EnumService");
                OnEnumServiceChanged();
            }
        }
        private global::System.Byte _EnumService;
        partial void OnEnumServiceChanging(global::System.Byte value);
        partial void OnEnumServiceChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.DateTime StartTime
        {
            get
            {
                return _StartTime;
            }
            set
            {
                OnStartTimeChanging(value);
                ReportPropertyChanging("StartTime");
                // Any DateTime value is stored; the value-type overload has no null to reject.
                _StartTime = StructuralObject.SetValidValue(value, "StartTime");
                ReportPropertyChanged("StartTime");
                OnStartTimeChanged();
            }
        }
        private global::System.DateTime _StartTime;
        partial void OnStartTimeChanging(global::System.DateTime value);
        partial void OnStartTimeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Int32 UserCategory
        {
            get
            {
                return _UserCategory;
            }
            set
            {
                OnUserCategoryChanging(value);
                ReportPropertyChanging("UserCategory");
                // UserCategory is a required int here, so the non-nullable Int32 overload is used.
                // On ActiveHostView it is a nullable int.
                _UserCategory = StructuralObject.SetValidValue(value, "UserCategory");
                ReportPropertyChanged("UserCategory");
                OnUserCategoryChanged();
            }
        }
        private global::System.Int32 _UserCategory;
        partial void OnUserCategoryChanging(global::System.Int32 value);
        partial void OnUserCategoryChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.String SessionKey
        {
            get
            {
                return _SessionKey;
            }
            set
            {
                OnSessionKeyChanging(value);
                ReportPropertyChanging("SessionKey");
                // SessionKey is nullable and is not a factory argument. Passing true lets a caller
                // set it back to null.
                _SessionKey = StructuralObject.SetValidValue(value, true, "SessionKey");
                ReportPropertyChanged("SessionKey");
                OnSessionKeyChanged();
            }
        }
        private global::System.String _SessionKey;
        partial void OnSessionKeyChanging(global::System.String value);
        partial void OnSessionKeyChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.String AuthPackageName
        {
            get
            {
                return _AuthPackageName;
            }
            set
            {
                OnAuthPackageNameChanging(value);
                ReportPropertyChanging("AuthPackageName");
                // AuthPackageName is optional like SessionKey; a null is stored rather than
                // rejected.
                _AuthPackageName = StructuralObject.SetValidValue(value, true, "AuthPackageName");
                ReportPropertyChanged("AuthPackageName");
                OnAuthPackageNameChanged();
            }
        }
        private global::System.String _AuthPackageName;
        partial void OnAuthPackageNameChanging(global::System.String value);
        partial void OnAuthPackageNameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Int32 IdentityId
        {
            get
            {
                return _IdentityId;
            }
            set
            {
                OnIdentityIdChanging(value);
                ReportPropertyChanging("IdentityId");
                // IdentityId is a required Int32. Zero and negative values pass, because no range
                // is enforced.
                _IdentityId = StructuralObject.SetValidValue(value, "IdentityId");
                ReportPropertyChanged("IdentityId");
                OnIdentityIdChanged();
            }
        }
        private global::System.Int32 _IdentityId;
        partial void OnIdentityIdChanging(global::System.Int32 value);
        partial void OnIdentityIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String IpAddressSortable
        {
            get
            {
                return _IpAddressSortable;
            }
            set
            {
                OnIpAddressSortableChanging(value);
                ReportPropertyChanging("IpAddressSortable");
                // IpAddressSortable is required, and setting it does not read or change IpAddress.
                _IpAddressSortable = StructuralObject.SetValidValue(value, false, "IpAddressSortable");
                ReportPropertyChanged("IpAddressSortable");
                OnIpAddressSortableChanged();
            }
        }
        private global::System.String _IpAddressSortable;
        partial void OnIpAddressSortableChanging(global::System.String value);
        partial void OnIpAddressSortableChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.String StationName
        {
            get
            {
                return _StationName;
            }
            set
            {
                OnStationNameChanging(value);
                ReportPropertyChanging("StationName");
                // StationName is nullable and starts as null, so readers must handle its absence.
                _StationName = StructuralObject.SetValidValue(value, true, "StationName");
                ReportPropertyChanged("StationName");
                OnStationNameChanged();
            }
        }
        private global::System.String _StationName;
        partial void OnStationNameChanging(global::System.String value);
        partial void OnStationNameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String Authority
        {
            get
            {
                return _Authority;
            }
            set
            {
                OnAuthorityChanging(value);
                ReportPropertyChanging("Authority");
                // Authority is required, and a null throws before the field or the changed report
                // is touched.
                _Authority = StructuralObject.SetValidValue(value, false, "Authority");
                ReportPropertyChanged("Authority");
                OnAuthorityChanged();
            }
        }
        private global::System.String _Authority;
        partial void OnAuthorityChanging(global::System.String value);
        partial void OnAuthorityChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String Tenant
        {
            get
            {
                return _Tenant;
            }
            set
            {
                OnTenantChanging(value);
                ReportPropertyChanging("Tenant");
                // Tenant is the last required string and is checked for null the same way as
                // Authority.
                _Tenant = StructuralObject.SetValidValue(value, false, "Tenant");
                ReportPropertyChanged("Tenant");
                OnTenantChanged();
            }
        }
        /// <summary>
        /// The factory writes this field last, so a null tenant throws only after every other
        /// required field has been assigned.
        /// </summary>
        private global::System.String _Tenant;
        partial void OnTenantChanging(global::System.String value);
        partial void OnTenantChanged();

        #endregion
    
    
    }
}
