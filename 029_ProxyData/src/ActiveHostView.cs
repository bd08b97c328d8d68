/*
 * Holds one row of the ActiveHostView complex type from the Proxy.Data.Model namespace: host,
 * master and user strings, ten Boolean flags, addresses, a start time, identifiers and a count.
 * CreateActiveHostView builds an instance by sending every non-nullable value through its property
 * setter, so a new object gets the same null checks and change reports as a later edit. Each
 * setter runs in a fixed order: a partial Changing hook, ReportPropertyChanging,
 * StructuralObject.SetValidValue, ReportPropertyChanged, then a partial Changed hook. MasterName,
 * Protocol, HasInputControl and UserCategory are nullable and are not factory arguments, so they
 * stay null until a caller sets them.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace Proxy.Data
{
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmComplexTypeAttribute(NamespaceName = "Proxy.Data.Model", Name = "ActiveHostView")]
    [Serializable()]
    [DataContractAttribute(IsReference = true)]
    public partial class ActiveHostView : ComplexObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new ActiveHostView object.
        /// </summary>
        /// <param name="hostkey">Initial value of the Hostkey property.</param>
        /// <param name="masterkey">Initial value of the Masterkey property.</param>
        /// <param name="authenticatedUser">Initial value of the AuthenticatedUser property.</param>
        /// <param name="masterUser">Initial value of the MasterUser property.</param>
        /// <param name="encryptionDescription">Initial value of the EncryptionDescription property.</param>
        /// <param name="rC">Initial value of the RC property.</param>
        /// <param name="cL">Initial value of the CL property.</param>
        /// <param name="fT">Initial value of the FT property.</param>
        /// <param name="rP">Initial value of the RP property.</param>
        /// <param name="aD">Initial value of the AD property.</param>
        /// <param name="cH">Initial value of the CH property.</param>
        /// <param name="sP">Initial value of the SP property.</param>
        /// <param name="tM">Initial value of the TM property.</param>
        /// <param name="rM">Initial value of the RM property.</param>
        /// <param name="sD">Initial value of the SD property.</param>
        /// <param name="hostName">Initial value of the HostName property.</param>
        /// <param name="hostMachineName">Initial value of the HostMachineName property.</param>
        /// <param name="hostIpAddress">Initial value of the HostIpAddress property.</param>
        /// <param name="hostProtocol">Initial value of the HostProtocol property.</param>
        /// <param name="startTime">Initial value of the StartTime property.</param>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="gatewayId">Initial value of the GatewayId property.</param>
        /// <param name="applicationName">Initial value of the ApplicationName property.</param>
        /// <param name="totalCount">Initial value of the TotalCount property.</param>
        /// <param name="ipAddress">Initial value of the IpAddress property.</param>
        public static ActiveHostView CreateActiveHostView(global::System.String hostkey, global::System.String masterkey, global::System.String authenticatedUser, global::System.String masterUser, global::System.String encryptionDescription, global::System.Boolean rC, global::System.Boolean cL, global::System.Boolean fT, global::System.Boolean rP, global::System.Boolean aD, global::System.Boolean cH, global::System.Boolean sP, global::System.Boolean tM, global::System.Boolean rM, global::System.Boolean sD, global::System.String hostName, global::System.String hostMachineName, global::System.String hostIpAddress, global::System.String hostProtocol, global::System.DateTime startTime, global::System.Guid id, global::System.Guid gatewayId, global::System.String applicationName, global::System.Int32 totalCount, global::System.String ipAddress)
        {
            // A new instance starts with every field at its type default: null strings, false
            // flags, a zero TotalCount and a default StartTime. The assignments below replace all
            // of these except the four nullable members.
            ActiveHostView activeHostView = new ActiveHostView();
            // The assignment goes through the Hostkey setter rather than the field. A null hostkey
            // therefore makes SetValidValue throw at this point, and the factory returns nothing.
            // Every later string argument through ipAddress is handled the same way.
            activeHostView.Hostkey = hostkey;
            activeHostView.Masterkey = masterkey;
            activeHostView.AuthenticatedUser = authenticatedUser;
            activeHostView.MasterUser = masterUser;
            // encryptionDescription is the last of the five leading required strings. Control
            // reaches this assignment only if hostkey, masterkey, authenticatedUser and masterUser
            // were all non-null.
            activeHostView.EncryptionDescription = encryptionDescription;
            // The ten Boolean arguments from rC to sD are assigned in declaration order. A bool
            // cannot be null, so SetValidValue rejects none of them, and each stored flag equals
            // its argument.
            activeHostView.RC = rC;
            activeHostView.CL = cL;
            activeHostView.FT = fT;
            activeHostView.RP = rP;
            activeHostView.AD = aD;
            activeHostView.CH = cH;
            activeHostView.SP = sP;
            activeHostView.TM = tM;
            activeHostView.RM = rM;
            activeHostView.SD = sD;
            // The four host strings are checked for null one by one. A null hostProtocol throws
            // here even though the separate Protocol property accepts null.
            activeHostView.HostName = hostName;
            activeHostView.HostMachineName = hostMachineName;
            activeHostView.HostIpAddress = hostIpAddress;
            activeHostView.HostProtocol = hostProtocol;
            // startTime, id and gatewayId are value types, so SetValidValue has no null to reject.
            // The only further checks on them come from any partial Changing hooks that are
            // implemented.
            activeHostView.StartTime = startTime;
            activeHostView.Id = id;
            activeHostView.GatewayId = gatewayId;
            activeHostView.ApplicationName = applicationName;
            // totalCount is stored unchanged. Zero and negative values pass, because the setter
            // enforces no range.
            activeHostView.TotalCount = totalCount;
            activeHostView.IpAddress = ipAddress;
            // MasterName, Protocol, HasInputControl and UserCategory are still null here. This
            // matches their IsNullable=true mapping, and callers fill them in afterwards if
            // needed.
            return activeHostView;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String Hostkey
        {
            // The getter returns the backing field directly and calls no hook or report, so
            // reading a property has no side effects.
            get
            {
                return _Hostkey;
            }
            set
            {
                // The Changing hook runs before any report or validation. An implementation
                // elsewhere in this partial class sees the proposed value while _Hostkey still
                // holds the old one, so it can inspect the change or throw to cancel it.
                OnHostkeyChanging(value);
                // The report is made before the field is written, so anything notified of the
                // coming change can still read the old value.
                ReportPropertyChanging("Hostkey");
                // The false argument tells SetValidValue that null is not allowed, so a null value
                // throws a constraint error instead of being stored. Keep this flag in step with
                // IsNullable=false on the attribute when changing either one.
                _Hostkey = StructuralObject.SetValidValue(value, false, "Hostkey");
                // This report is reached only after the assignment succeeds. If SetValidValue
                // throws, the field keeps its old value and neither this report nor
                // OnHostkeyChanged runs, although the changing report above has already been made.
                ReportPropertyChanged("Hostkey");
                OnHostkeyChanged();
            }
        }
        /// <summary>
        /// This backing field is read by the getter and written only through the setter, so every
        /// stored value has passed the null check.
        /// </summary>
        private global::System.String _Hostkey;
        /// <summary>
        /// Calls to a partial method that has no implementing declaration are dropped under the
        /// language rules. Adding a body in another part of this class is how to validate or react
        /// to Hostkey edits without editing these members.
        /// </summary>
        partial void OnHostkeyChanging(global::System.String value);
        partial void OnHostkeyChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String Masterkey
        {
            get
            {
                return _Masterkey;
            }
            set
            {
                OnMasterkeyChanging(value);
                // Change tracking names the member by this string, so it must be spelled exactly
                // like the property. The same name is passed again to SetValidValue and
                // ReportPropertyChanged.
                ReportPropertyChanging("Masterkey");
                // As with Hostkey, a null is rejected here. "Masterkey" is passed so that the
                // resulting error names the member that failed.
                _Masterkey = StructuralObject.SetValidValue(value, false, "Masterkey");
                ReportPropertyChanged("Masterkey");
                OnMasterkeyChanged();
            }
        }
        private global::System.String _Masterkey;
        partial void OnMasterkeyChanging(global::System.String value);
        partial void OnMasterkeyChanged();
    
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
                // AuthenticatedUser and MasterUser are both required strings, but nothing here
                // ties one to the other, so either can change on its own.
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
                // Same non-null rule as the other required strings. An empty string is not null
                // and passes unchanged.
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
                // The setter stores this text exactly as given; it does no parsing or encryption.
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
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public global::System.String MasterName
        {
            get
            {
                return _MasterName;
            }
            set
            {
                OnMasterNameChanging(value);
                ReportPropertyChanging("MasterName");
                // Here true is passed, so a null MasterName is accepted and stored. This matches
                // IsNullable=true and explains why the factory has no masterName argument.
                _MasterName = StructuralObject.SetValidValue(value, true, "MasterName");
                ReportPropertyChanged("MasterName");
                OnMasterNameChanged();
            }
        }
        /// <summary>
        /// The factory leaves this field null. Null is a valid stored state, so readers must handle
        /// it.
        /// </summary>
        private global::System.String _MasterName;
        partial void OnMasterNameChanging(global::System.String value);
        partial void OnMasterNameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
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
                // Protocol is nullable and the factory does not set it, unlike the required
                // HostProtocol. The same-named property on ActiveMasterByIdView is non-nullable.
                _Protocol = StructuralObject.SetValidValue(value, true, "Protocol");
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
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Boolean RC
        {
            get
            {
                return _RC;
            }
            set
            {
                OnRCChanging(value);
                ReportPropertyChanging("RC");
                // The Boolean overload of SetValidValue takes no nullable flag because a bool has
                // no null to reject; only the property name is passed.
                _RC = StructuralObject.SetValidValue(value, "RC");
                ReportPropertyChanged("RC");
                OnRCChanged();
            }
        }
        /// <summary>
        /// This field is false until the factory or a caller assigns it.
        /// </summary>
        private global::System.Boolean _RC;
        partial void OnRCChanging(global::System.Boolean value);
        partial void OnRCChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Boolean CL
        {
            get
            {
                return _CL;
            }
            set
            {
                OnCLChanging(value);
                ReportPropertyChanging("CL");
                // Each flag is stored on its own. Setting CL changes no other flag, and no
                // combination of flags is checked.
                _CL = StructuralObject.SetValidValue(value, "CL");
                ReportPropertyChanged("CL");
                OnCLChanged();
            }
        }
        private global::System.Boolean _CL;
        partial void OnCLChanging(global::System.Boolean value);
        partial void OnCLChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Boolean FT
        {
            get
            {
                return _FT;
            }
            set
            {
                OnFTChanging(value);
                ReportPropertyChanging("FT");
                // Same order as every setter: the hook and changing report run before _FT is
                // written, and the changed report and hook run after.
                _FT = StructuralObject.SetValidValue(value, "FT");
                ReportPropertyChanged("FT");
                OnFTChanged();
            }
        }
        private global::System.Boolean _FT;
        partial void OnFTChanging(global::System.Boolean value);
        partial void OnFTChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Boolean RP
        {
            get
            {
                return _RP;
            }
            set
            {
                OnRPChanging(value);
                ReportPropertyChanging("RP");
                // Because the attribute marks RP as non-nullable, the model expects a true or
                // false value in every row.
                _RP = StructuralObject.SetValidValue(value, "RP");
                ReportPropertyChanged("RP");
                OnRPChanged();
            }
        }
        private global::System.Boolean _RP;
        partial void OnRPChanging(global::System.Boolean value);
        partial void OnRPChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Boolean AD
        {
            get
            {
                return _AD;
            }
            set
            {
                OnADChanging(value);
                ReportPropertyChanging("AD");
                // A value equal to the current one still goes through both reports and both hooks;
                // the setter does not compare before writing.
                _AD = StructuralObject.SetValidValue(value, "AD");
                ReportPropertyChanged("AD");
                OnADChanged();
            }
        }
        private global::System.Boolean _AD;
        partial void OnADChanging(global::System.Boolean value);
        partial void OnADChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Boolean CH
        {
            get
            {
                return _CH;
            }
            set
            {
                OnCHChanging(value);
                ReportPropertyChanging("CH");
                _CH = StructuralObject.SetValidValue(value, "CH");
                ReportPropertyChanged("CH");
                OnCHChanged();
            }
        }
        private global::System.Boolean _CH;
        partial void OnCHChanging(global::System.Boolean value);
        partial void OnCHChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Boolean SP
        {
            get
            {
                return _SP;
            }
            set
            {
                OnSPChanging(value);
                ReportPropertyChanging("SP");
                // Like the other required flags, SP is a factory argument and is serialized
                // through its DataMember attribute.
                _SP = StructuralObject.SetValidValue(value, "SP");
                ReportPropertyChanged("SP");
                OnSPChanged();
            }
        }
        private global::System.Boolean _SP;
        partial void OnSPChanging(global::System.Boolean value);
        partial void OnSPChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Boolean TM
        {
            get
            {
                return _TM;
            }
            set
            {
                OnTMChanging(value);
                ReportPropertyChanging("TM");
                _TM = StructuralObject.SetValidValue(value, "TM");
                ReportPropertyChanged("TM");
                OnTMChanged();
            }
        }
        private global::System.Boolean _TM;
        partial void OnTMChanging(global::System.Boolean value);
        partial void OnTMChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Boolean RM
        {
            get
            {
                return _RM;
            }
            set
            {
                OnRMChanging(value);
                ReportPropertyChanging("RM");
                _RM = StructuralObject.SetValidValue(value, "RM");
                ReportPropertyChanged("RM");
                OnRMChanged();
            }
        }
        private global::System.Boolean _RM;
        partial void OnRMChanging(global::System.Boolean value);
        partial void OnRMChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.Boolean SD
        {
            get
            {
                return _SD;
            }
            set
            {
                OnSDChanging(value);
                ReportPropertyChanging("SD");
                // SD is the last of the ten required flags, matching the factory's parameter order
                // from rC to sD.
                _SD = StructuralObject.SetValidValue(value, "SD");
                ReportPropertyChanged("SD");
                OnSDChanged();
            }
        }
        private global::System.Boolean _SD;
        partial void OnSDChanging(global::System.Boolean value);
        partial void OnSDChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public Nullable<global::System.Boolean> HasInputControl
        {
            get
            {
                return _HasInputControl;
            }
            set
            {
                OnHasInputControlChanging(value);
                ReportPropertyChanging("HasInputControl");
                // Nullable<bool> uses the nullable overload, which accepts null, so this member
                // can be true, false or null. On ActiveMasterByIdView the property of the same
                // name is a plain bool.
                _HasInputControl = StructuralObject.SetValidValue(value, "HasInputControl");
                ReportPropertyChanged("HasInputControl");
                OnHasInputControlChanged();
            }
        }
        /// <summary>
        /// The field starts as null, which is distinct from false, so code reading it must tell the
        /// two apart.
        /// </summary>
        private Nullable<global::System.Boolean> _HasInputControl;
        partial void OnHasInputControlChanging(Nullable<global::System.Boolean> value);
        partial void OnHasInputControlChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String HostName
        {
            get
            {
                return _HostName;
            }
            set
            {
                OnHostNameChanging(value);
                ReportPropertyChanging("HostName");
                // HostName is required and is checked for null just like the key strings. An empty
                // value is stored as given.
                _HostName = StructuralObject.SetValidValue(value, false, "HostName");
                ReportPropertyChanged("HostName");
                OnHostNameChanged();
            }
        }
        private global::System.String _HostName;
        partial void OnHostNameChanging(global::System.String value);
        partial void OnHostNameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String HostMachineName
        {
            get
            {
                return _HostMachineName;
            }
            set
            {
                OnHostMachineNameChanging(value);
                ReportPropertyChanging("HostMachineName");
                // HostMachineName is required here, whereas ActiveMasterByIdView keeps its
                // MachineName nullable.
                _HostMachineName = StructuralObject.SetValidValue(value, false, "HostMachineName");
                ReportPropertyChanged("HostMachineName");
                OnHostMachineNameChanged();
            }
        }
        private global::System.String _HostMachineName;
        partial void OnHostMachineNameChanging(global::System.String value);
        partial void OnHostMachineNameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String HostIpAddress
        {
            get
            {
                return _HostIpAddress;
            }
            set
            {
                OnHostIpAddressChanging(value);
                ReportPropertyChanging("HostIpAddress");
                // HostIpAddress is kept as a plain string; the setter does not parse it or check
                // its format.
                _HostIpAddress = StructuralObject.SetValidValue(value, false, "HostIpAddress");
                ReportPropertyChanged("HostIpAddress");
                OnHostIpAddressChanged();
            }
        }
        private global::System.String _HostIpAddress;
        partial void OnHostIpAddressChanging(global::System.String value);
        partial void OnHostIpAddressChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public global::System.String HostProtocol
        {
            get
            {
                return _HostProtocol;
            }
            set
            {
                OnHostProtocolChanging(value);
                ReportPropertyChanging("HostProtocol");
                // This required string is separate from the nullable Protocol property, and
                // assigning one does not update the other.
                _HostProtocol = StructuralObject.SetValidValue(value, false, "HostProtocol");
                ReportPropertyChanged("HostProtocol");
                OnHostProtocolChanged();
            }
        }
        private global::System.String _HostProtocol;
        partial void OnHostProtocolChanging(global::System.String value);
        partial void OnHostProtocolChanged();
    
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
                // StartTime goes through the value-type overload, so there is no null check. Any
                // DateTime value is stored.
                _StartTime = StructuralObject.SetValidValue(value, "StartTime");
                ReportPropertyChanged("StartTime");
                OnStartTimeChanged();
            }
        }
        /// <summary>
        /// The factory always assigns this field from startTime, so it holds the DateTime default
        /// only on instances built another way.
        /// </summary>
        private global::System.DateTime _StartTime;
        partial void OnStartTimeChanging(global::System.DateTime value);
        partial void OnStartTimeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public Nullable<global::System.Int32> UserCategory
        {
            get
            {
                return _UserCategory;
            }
            set
            {
                OnUserCategoryChanging(value);
                ReportPropertyChanging("UserCategory");
                // UserCategory is an int? here, so null is allowed and the factory leaves it null.
                // ActiveMasterByIdView maps UserCategory as a required int.
                _UserCategory = StructuralObject.SetValidValue(value, "UserCategory");
                ReportPropertyChanged("UserCategory");
                OnUserCategoryChanged();
            }
        }
        private Nullable<global::System.Int32> _UserCategory;
        partial void OnUserCategoryChanging(Nullable<global::System.Int32> value);
        partial void OnUserCategoryChanged();
    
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
            set
            {
                OnIdChanging(value);
                ReportPropertyChanging("Id");
                // EntityKeyProperty=false applies to Id as well. A complex type carries no key, so
                // nothing here makes Id unique across instances.
                _Id = StructuralObject.SetValidValue(value, "Id");
                ReportPropertyChanged("Id");
                OnIdChanged();
            }
        }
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
                // GatewayId is a required Guid and is assigned by the factory right after Id.
                // Nothing relates its value to Id.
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
                // ApplicationName is a required string, checked for null like the others. The
                // factory sets it from the applicationName argument.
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
        public global::System.Int32 TotalCount
        {
            get
            {
                return _TotalCount;
            }
            set
            {
                OnTotalCountChanging(value);
                ReportPropertyChanging("TotalCount");
                // No range is enforced, so any Int32 value, zero or negative included, is stored
                // as given.
                _TotalCount = StructuralObject.SetValidValue(value, "TotalCount");
                ReportPropertyChanged("TotalCount");
                OnTotalCountChanged();
            }
        }
        private global::System.Int32 _TotalCount;
        partial void OnTotalCountChanging(global::System.Int32 value);
        partial void OnTotalCountChanged();
    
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
                // IpAddress and HostIpAddress are separate required strings. Each is checked for
                // null on its own and neither is derived from the other.
                _IpAddress = StructuralObject.SetValidValue(value, false, "IpAddress");
                ReportPropertyChanged("IpAddress");
                OnIpAddressChanged();
            }
        }
        /// <summary>
        /// The factory writes this field last, so a null ipAddress throws only after every other
        /// field has been assigned.
        /// </summary>
        private global::System.String _IpAddress;
        partial void OnIpAddressChanging(global::System.String value);
        partial void OnIpAddressChanged();

        #endregion
    
    
    }
}
