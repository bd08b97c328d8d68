/*
 * Holds one row of concurrent-user detail as an Entity Framework complex type: Guid identifiers,
 * required strings, Int32 values, a start time, a block of Boolean flags and six nullable fields.
 * CreateConcurrentUserDetailView fills all 29 non-nullable properties through their public setters
 * and leaves the six nullable ones at null. Every setter runs the same five steps in order: a
 * partial Changing hook, ReportPropertyChanging, validation and assignment through
 * StructuralObject.SetValidValue, ReportPropertyChanged, then a partial Changed hook. The
 * attributes let Entity Framework materialize an instance and let the data-contract serializer
 * write it, keeping object references because IsReference is true.
 */
namespace Proxy.Data
{
    using System;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    
    [EdmComplexTypeAttribute(NamespaceName="Proxy.Data.Model", Name="ConcurrentUserDetailView")]
    [DataContractAttribute(IsReference=true)]
    [SerializableAttribute()]
    public partial class ConcurrentUserDetailView : ComplexObject
    {
        #region Factory Method
        /// <summary>
        /// Create a new ConcurrentUserDetailView object.
        /// </summary>
        /// <param name="concurrentId">Initial value of ConcurrentId.</param>
        /// <param name="gatewayId">Initial value of GatewayId.</param>
        /// <param name="ipAddress">Initial value of IpAddress.</param>
        /// <param name="authenticatedUser">Initial value of AuthenticatedUser.</param>
        /// <param name="authority">Initial value of Authority.</param>
        /// <param name="tenant">Initial value of Tenant.</param>
        /// <param name="userCategory">Initial value of UserCategory.</param>
        /// <param name="licenseCount">Initial value of LicenseCount.</param>
        /// <param name="startTime">Initial value of StartTime.</param>
        /// <param name="applicationName">Initial value of ApplicationName.</param>
        /// <param name="processId">Initial value of ProcessId.</param>
        /// <param name="id">Initial value of Id.</param>
        /// <param name="appGroup">Initial value of AppGroup.</param>
        /// <param name="rC">Initial value of RC.</param>
        /// <param name="cL">Initial value of CL.</param>
        /// <param name="fT">Initial value of FT.</param>
        /// <param name="rP">Initial value of RP.</param>
        /// <param name="aD">Initial value of AD.</param>
        /// <param name="cH">Initial value of CH.</param>
        /// <param name="sP">Initial value of SP.</param>
        /// <param name="tM">Initial value of TM.</param>
        /// <param name="rM">Initial value of RM.</param>
        /// <param name="sD">Initial value of SD.</param>
        /// <param name="iC">Initial value of IC.</param>
        /// <param name="stationName">Initial value of StationName.</param>
        /// <param name="connectionType">Initial value of ConnectionType.</param>
        /// <param name="totalCount">Initial value of TotalCount.</param>
        /// <param name="iRP">Initial value of IRP.</param>
        /// <param name="identityId">Initial value of IdentityId.</param>
        public static ConcurrentUserDetailView CreateConcurrentUserDetailView(global::System.Guid concurrentId, global::System.Guid gatewayId, global::System.String ipAddress, global::System.String authenticatedUser, global::System.String authority, global::System.String tenant, global::System.Int32 userCategory, global::System.Int32 licenseCount, global::System.DateTime startTime, global::System.String applicationName, global::System.Guid processId, global::System.Guid id, global::System.String appGroup, global::System.Boolean rC, global::System.Boolean cL, global::System.Boolean fT, global::System.Boolean rP, global::System.Boolean aD, global::System.Boolean cH, global::System.Boolean sP, global::System.Boolean tM, global::System.Boolean rM, global::System.Boolean sD, global::System.Boolean iC, global::System.String stationName, global::System.String connectionType, global::System.Int32 totalCount, global::System.Boolean iRP, global::System.Int32 identityId)
        {
            // The object initializer runs after the parameterless constructor and assigns through
            // the setters in the listed order. Each value therefore passes through the full hook,
            // report and validation sequence instead of being written straight to a field. A null
            // for any required string stops construction at that setter. For example, with
            // ipAddress null, ConcurrentId and GatewayId are already set when the IpAddress setter
            // throws a ConstraintException, and no instance is returned. ClientWorkstationId,
            // HostKey, ClientKey, TotalDataServiceCount, TotalInputControlCount and RecStartTime
            // are not parameters, so they start as null and have to be set afterwards if needed.
            return new ConcurrentUserDetailView()
            {            
                ConcurrentId = concurrentId,            
                GatewayId = gatewayId,            
                IpAddress = ipAddress,            
                AuthenticatedUser = authenticatedUser,            
                Authority = authority,            
                Tenant = tenant,            
                UserCategory = userCategory,            
                LicenseCount = licenseCount,            
                StartTime = startTime,            
                ApplicationName = applicationName,            
                ProcessId = processId,            
                Id = id,            
                AppGroup = appGroup,            
                RC = rC,            
                CL = cL,            
                FT = fT,            
                RP = rP,            
                AD = aD,            
                CH = cH,            
                SP = sP,            
                TM = tM,            
                RM = rM,            
                SD = sD,            
                IC = iC,            
                StationName = stationName,            
                ConnectionType = connectionType,            
                TotalCount = totalCount,            
                IRP = iRP,            
                IdentityId = identityId            
            };
        }
        #endregion
        #region Primitive Properties
        /// <summary>
        /// EdmScalarProperty is the same attribute as the EdmScalarPropertyAttribute used on the
        /// other properties, because C# lets the Attribute suffix be dropped. EntityKeyProperty is
        /// false on every property, since a complex type carries no key of its own. IsNullable must
        /// stay in step with the validation used in the setter; a Guid cannot hold null in any
        /// case.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ConcurrentId
        {
            // Reads return the backing field directly, with no notification or validation; only
            // writes go through the tracked sequence below.
            get
            {
                return _ConcurrentId;
            }
            set
            {
                // Runs before anything is reported or stored, so an implementation in another part
                // of this partial class sees the incoming value while _ConcurrentId still holds
                // the old one. With no implementation, the call has no effect.
                OnConcurrentIdChanging(value);
                // This has to come before the write. Listeners, and the owning entity's change
                // tracking when this object is attached to an entity, are told a change is coming
                // while the old value is still readable.
                ReportPropertyChanging("ConcurrentId");
                // For a Guid this overload has nothing to reject and hands the value back, so this
                // assignment cannot fail.
                _ConcurrentId = StructuralObject.SetValidValue(value, "ConcurrentId");
                // Raised only after the field holds the new value. If an earlier step threw,
                // neither this report nor OnConcurrentIdChanged runs, even though the changing
                // report already went out.
                ReportPropertyChanged("ConcurrentId");
                // No equality check comes before these steps, so assigning the value the property
                // already holds still runs both reports and both hooks.
                OnConcurrentIdChanged();
            }
        }
        /// <summary>
        /// Writing this field directly instead of through ConcurrentId would skip the hooks, the
        /// validation and both change reports.
        /// </summary>
        private global::System.Guid _ConcurrentId;
        /// <summary>
        /// These partial methods are only declared here. Another part of this partial class may
        /// supply bodies; until one does, the calls in the setter do nothing.
        /// </summary>
        partial void OnConcurrentIdChanging(global::System.Guid value);
        partial void OnConcurrentIdChanged();
    
        /// <summary>
        /// GatewayId repeats the ConcurrentId pattern exactly: a required Guid whose setter cannot
        /// fail validation.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid GatewayId
        {
            get
            {
                return _GatewayId;
            }
            set
            {
                OnGatewayIdChanging(value);
                // The string passed to both reports must match the property name exactly, because
                // change tracking and PropertyChanged handlers identify the member by it. Renaming
                // the property without changing these literals would report a change to the wrong
                // name.
                ReportPropertyChanging("GatewayId");
                _GatewayId = StructuralObject.SetValidValue(value, "GatewayId");
                ReportPropertyChanged("GatewayId");
                OnGatewayIdChanged();
            }
        }
        private global::System.Guid _GatewayId;
        partial void OnGatewayIdChanging(global::System.Guid value);
        partial void OnGatewayIdChanged();
    
        /// <summary>
        /// This is the first required string; IsNullable=false on the attribute pairs with the
        /// false argument in the setter.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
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
                // The false argument makes SetValidValue throw a ConstraintException for null
                // instead of storing it. When that happens _IpAddress keeps its previous value.
                // Only null is rejected; other strings pass unchanged.
                _IpAddress = StructuralObject.SetValidValue(value, false, "IpAddress");
                ReportPropertyChanged("IpAddress");
                OnIpAddressChanged();
            }
        }
        /// <summary>
        /// Null on an instance made with new until IpAddress is assigned. The factory always
        /// assigns it and cannot pass null, so instances returned by CreateConcurrentUserDetailView
        /// never hold null here.
        /// </summary>
        private global::System.String _IpAddress;
        partial void OnIpAddressChanging(global::System.String value);
        partial void OnIpAddressChanged();
    
        /// <summary>
        /// AuthenticatedUser, Authority and Tenant below follow the same rules as IpAddress: they
        /// are required strings, checked for null on every write.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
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
                _AuthenticatedUser = StructuralObject.SetValidValue(value, false, "AuthenticatedUser");
                ReportPropertyChanged("AuthenticatedUser");
                OnAuthenticatedUserChanged();
            }
        }
        private global::System.String _AuthenticatedUser;
        partial void OnAuthenticatedUserChanging(global::System.String value);
        partial void OnAuthenticatedUserChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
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
                _Authority = StructuralObject.SetValidValue(value, false, "Authority");
                ReportPropertyChanged("Authority");
                OnAuthorityChanged();
            }
        }
        private global::System.String _Authority;
        partial void OnAuthorityChanging(global::System.String value);
        partial void OnAuthorityChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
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
                _Tenant = StructuralObject.SetValidValue(value, false, "Tenant");
                ReportPropertyChanged("Tenant");
                OnTenantChanged();
            }
        }
        private global::System.String _Tenant;
        partial void OnTenantChanging(global::System.String value);
        partial void OnTenantChanged();
    
        /// <summary>
        /// UserCategory is a plain Int32. Any value, including zero or a negative number, passes
        /// SetValidValue unchanged, so any range rule would have to live in the partial hooks or in
        /// callers.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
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
                _UserCategory = StructuralObject.SetValidValue(value, "UserCategory");
                ReportPropertyChanged("UserCategory");
                OnUserCategoryChanged();
            }
        }
        private global::System.Int32 _UserCategory;
        partial void OnUserCategoryChanging(global::System.Int32 value);
        partial void OnUserCategoryChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 LicenseCount
        {
            get
            {
                return _LicenseCount;
            }
            // Worked example: changing LicenseCount from 3 to 5 calls OnLicenseCountChanging(5)
            // while the getter still returns 3. It then reports the change, stores 5, reports
            // completion, and finally calls OnLicenseCountChanged, by which time the getter
            // returns 5.
            set
            {
                OnLicenseCountChanging(value);
                ReportPropertyChanging("LicenseCount");
                _LicenseCount = StructuralObject.SetValidValue(value, "LicenseCount");
                ReportPropertyChanged("LicenseCount");
                OnLicenseCountChanged();
            }
        }
        private global::System.Int32 _LicenseCount;
        partial void OnLicenseCountChanging(global::System.Int32 value);
        partial void OnLicenseCountChanged();
    
        /// <summary>
        /// StartTime is a non-nullable DateTime. On an instance built with new rather than by the
        /// factory, it reads DateTime.MinValue until it is assigned.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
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
                _StartTime = StructuralObject.SetValidValue(value, "StartTime");
                ReportPropertyChanged("StartTime");
                OnStartTimeChanged();
            }
        }
        private global::System.DateTime _StartTime;
        partial void OnStartTimeChanging(global::System.DateTime value);
        partial void OnStartTimeChanged();
    
        /// <summary>
        /// ClientWorkstationId is the first nullable property: a Nullable&lt;Guid&gt; with
        /// IsNullable=true, so null is a legal stored value. The factory has no parameter for it.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> ClientWorkstationId
        {
            get
            {
                return _ClientWorkstationId;
            }
            set
            {
                OnClientWorkstationIdChanging(value);
                ReportPropertyChanging("ClientWorkstationId");
                // The Nullable<Guid> overload accepts null as well as any Guid, so this assignment
                // never fails.
                _ClientWorkstationId = StructuralObject.SetValidValue(value, "ClientWorkstationId");
                ReportPropertyChanged("ClientWorkstationId");
                OnClientWorkstationIdChanged();
            }
        }
        /// <summary>
        /// Null on new instances and on those returned by the factory alike.
        /// </summary>
        private Nullable<global::System.Guid> _ClientWorkstationId;
        partial void OnClientWorkstationIdChanging(Nullable<global::System.Guid> value);
        partial void OnClientWorkstationIdChanged();
    
        /// <summary>
        /// ApplicationName is a required string: writing null throws before _ApplicationName
        /// changes.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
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
                _ApplicationName = StructuralObject.SetValidValue(value, false, "ApplicationName");
                ReportPropertyChanged("ApplicationName");
                OnApplicationNameChanged();
            }
        }
        private global::System.String _ApplicationName;
        partial void OnApplicationNameChanging(global::System.String value);
        partial void OnApplicationNameChanged();
    
        /// <summary>
        /// HostKey differs from the required strings only in nullability: it is true both on the
        /// attribute and in the SetValidValue call.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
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
                // Passing true lets null through, so clearing HostKey is a valid write, and it
                // still raises both change reports.
                _HostKey = StructuralObject.SetValidValue(value, true, "HostKey");
                ReportPropertyChanged("HostKey");
                OnHostKeyChanged();
            }
        }
        private global::System.String _HostKey;
        partial void OnHostKeyChanging(global::System.String value);
        partial void OnHostKeyChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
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
                _ProcessId = StructuralObject.SetValidValue(value, "ProcessId");
                ReportPropertyChanged("ProcessId");
                OnProcessIdChanged();
            }
        }
        private global::System.Guid _ProcessId;
        partial void OnProcessIdChanging(global::System.Guid value);
        partial void OnProcessIdChanged();
    
        /// <summary>
        /// ProcessId above and Id here are further required Guids. EntityKeyProperty=false means Id
        /// plays no key role for Entity Framework despite its name.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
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
                _Id = StructuralObject.SetValidValue(value, "Id");
                ReportPropertyChanged("Id");
                OnIdChanged();
            }
        }
        private global::System.Guid _Id;
        partial void OnIdChanging(global::System.Guid value);
        partial void OnIdChanged();
    
        /// <summary>
        /// AppGroup is a required string; the setter rejects null.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String AppGroup
        {
            get
            {
                return _AppGroup;
            }
            set
            {
                OnAppGroupChanging(value);
                ReportPropertyChanging("AppGroup");
                _AppGroup = StructuralObject.SetValidValue(value, false, "AppGroup");
                ReportPropertyChanged("AppGroup");
                OnAppGroupChanged();
            }
        }
        private global::System.String _AppGroup;
        partial void OnAppGroupChanging(global::System.String value);
        partial void OnAppGroupChanged();
    
        /// <summary>
        /// RC begins a run of eleven required Boolean properties, RC through IC, and each follows
        /// the same sequence. A Boolean cannot be null, so SetValidValue returns the value
        /// unchanged.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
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
                // Each flag assignment produces its own changing and changed pair, so the factory
                // emits one pair per flag rather than one for the whole group.
                _RC = StructuralObject.SetValidValue(value, "RC");
                ReportPropertyChanged("RC");
                OnRCChanged();
            }
        }
        private global::System.Boolean _RC;
        partial void OnRCChanging(global::System.Boolean value);
        partial void OnRCChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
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
                _CL = StructuralObject.SetValidValue(value, "CL");
                ReportPropertyChanged("CL");
                OnCLChanged();
            }
        }
        private global::System.Boolean _CL;
        partial void OnCLChanging(global::System.Boolean value);
        partial void OnCLChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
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
                _FT = StructuralObject.SetValidValue(value, "FT");
                ReportPropertyChanged("FT");
                OnFTChanged();
            }
        }
        private global::System.Boolean _FT;
        partial void OnFTChanging(global::System.Boolean value);
        partial void OnFTChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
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
                _RP = StructuralObject.SetValidValue(value, "RP");
                ReportPropertyChanged("RP");
                OnRPChanged();
            }
        }
        private global::System.Boolean _RP;
        partial void OnRPChanging(global::System.Boolean value);
        partial void OnRPChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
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
                _AD = StructuralObject.SetValidValue(value, "AD");
                ReportPropertyChanged("AD");
                OnADChanged();
            }
        }
        private global::System.Boolean _AD;
        partial void OnADChanging(global::System.Boolean value);
        partial void OnADChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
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
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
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
                _SP = StructuralObject.SetValidValue(value, "SP");
                ReportPropertyChanged("SP");
                OnSPChanged();
            }
        }
        private global::System.Boolean _SP;
        partial void OnSPChanging(global::System.Boolean value);
        partial void OnSPChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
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
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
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
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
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
                _SD = StructuralObject.SetValidValue(value, "SD");
                ReportPropertyChanged("SD");
                OnSDChanged();
            }
        }
        private global::System.Boolean _SD;
        partial void OnSDChanging(global::System.Boolean value);
        partial void OnSDChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean IC
        {
            get
            {
                return _IC;
            }
            set
            {
                OnICChanging(value);
                ReportPropertyChanging("IC");
                _IC = StructuralObject.SetValidValue(value, "IC");
                ReportPropertyChanged("IC");
                OnICChanged();
            }
        }
        /// <summary>
        /// _IC and the other flag fields are false on an instance made with new; the factory
        /// overwrites each one with its argument.
        /// </summary>
        private global::System.Boolean _IC;
        partial void OnICChanging(global::System.Boolean value);
        partial void OnICChanged();
    
        /// <summary>
        /// ClientKey is a nullable string handled the same way as HostKey, and the factory leaves
        /// it null.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String ClientKey
        {
            get
            {
                return _ClientKey;
            }
            set
            {
                OnClientKeyChanging(value);
                ReportPropertyChanging("ClientKey");
                _ClientKey = StructuralObject.SetValidValue(value, true, "ClientKey");
                ReportPropertyChanged("ClientKey");
                OnClientKeyChanged();
            }
        }
        private global::System.String _ClientKey;
        partial void OnClientKeyChanging(global::System.String value);
        partial void OnClientKeyChanged();
    
        /// <summary>
        /// StationName and ConnectionType are required strings again, so the factory's stationName
        /// and connectionType arguments must not be null.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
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
                _StationName = StructuralObject.SetValidValue(value, false, "StationName");
                ReportPropertyChanged("StationName");
                OnStationNameChanged();
            }
        }
        private global::System.String _StationName;
        partial void OnStationNameChanging(global::System.String value);
        partial void OnStationNameChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String ConnectionType
        {
            get
            {
                return _ConnectionType;
            }
            set
            {
                OnConnectionTypeChanging(value);
                ReportPropertyChanging("ConnectionType");
                _ConnectionType = StructuralObject.SetValidValue(value, false, "ConnectionType");
                ReportPropertyChanged("ConnectionType");
                OnConnectionTypeChanged();
            }
        }
        private global::System.String _ConnectionType;
        partial void OnConnectionTypeChanging(global::System.String value);
        partial void OnConnectionTypeChanged();
    
        /// <summary>
        /// TotalCount is a required Int32, unlike the two nullable values that follow it. A fresh
        /// instance reads 0 here but null for those two, so "not set" can be told apart from 0 only
        /// for the nullable ones.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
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
                _TotalCount = StructuralObject.SetValidValue(value, "TotalCount");
                ReportPropertyChanged("TotalCount");
                OnTotalCountChanged();
            }
        }
        private global::System.Int32 _TotalCount;
        partial void OnTotalCountChanging(global::System.Int32 value);
        partial void OnTotalCountChanged();
    
        /// <summary>
        /// TotalDataServiceCount is a Nullable&lt;Int32&gt; with IsNullable=true and is not set by
        /// the factory. It reads null until assigned, and the setter accepts null or any Int32.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> TotalDataServiceCount
        {
            get
            {
                return _TotalDataServiceCount;
            }
            set
            {
                OnTotalDataServiceCountChanging(value);
                ReportPropertyChanging("TotalDataServiceCount");
                _TotalDataServiceCount = StructuralObject.SetValidValue(value, "TotalDataServiceCount");
                ReportPropertyChanged("TotalDataServiceCount");
                OnTotalDataServiceCountChanged();
            }
        }
        private Nullable<global::System.Int32> _TotalDataServiceCount;
        partial void OnTotalDataServiceCountChanging(Nullable<global::System.Int32> value);
        partial void OnTotalDataServiceCountChanged();
    
        /// <summary>
        /// TotalInputControlCount behaves exactly like TotalDataServiceCount: it is nullable,
        /// absent from the factory and never rejected by validation.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> TotalInputControlCount
        {
            get
            {
                return _TotalInputControlCount;
            }
            set
            {
                OnTotalInputControlCountChanging(value);
                ReportPropertyChanging("TotalInputControlCount");
                _TotalInputControlCount = StructuralObject.SetValidValue(value, "TotalInputControlCount");
                ReportPropertyChanged("TotalInputControlCount");
                OnTotalInputControlCountChanged();
            }
        }
        private Nullable<global::System.Int32> _TotalInputControlCount;
        partial void OnTotalInputControlCountChanging(Nullable<global::System.Int32> value);
        partial void OnTotalInputControlCountChanged();
    
        /// <summary>
        /// IRP is a required Boolean placed after the nullable Int32 properties; the factory sets
        /// it from iRP, its second-to-last argument.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean IRP
        {
            get
            {
                return _IRP;
            }
            set
            {
                OnIRPChanging(value);
                ReportPropertyChanging("IRP");
                _IRP = StructuralObject.SetValidValue(value, "IRP");
                ReportPropertyChanged("IRP");
                OnIRPChanged();
            }
        }
        private global::System.Boolean _IRP;
        partial void OnIRPChanging(global::System.Boolean value);
        partial void OnIRPChanged();
    
        /// <summary>
        /// RecStartTime is a nullable DateTime, so unlike StartTime it can hold null. It does hold
        /// null on every instance from the factory until it is set.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> RecStartTime
        {
            get
            {
                return _RecStartTime;
            }
            set
            {
                OnRecStartTimeChanging(value);
                ReportPropertyChanging("RecStartTime");
                _RecStartTime = StructuralObject.SetValidValue(value, "RecStartTime");
                ReportPropertyChanged("RecStartTime");
                OnRecStartTimeChanged();
            }
        }
        private Nullable<global::System.DateTime> _RecStartTime;
        partial void OnRecStartTimeChanging(Nullable<global::System.DateTime> value);
        partial void OnRecStartTimeChanged();
    
        /// <summary>
        /// IdentityId is the factory's last argument and the last required property; as an Int32 it
        /// accepts any value.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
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
                _IdentityId = StructuralObject.SetValidValue(value, "IdentityId");
                ReportPropertyChanged("IdentityId");
                OnIdentityIdChanged();
            }
        }
        /// <summary>
        /// DataMember sits on the property, not on this field, so the data-contract serializer
        /// reads through the IdentityId getter. On deserialization it writes through the setter,
        /// which runs the hooks and reports as well.
        /// </summary>
        private global::System.Int32 _IdentityId;
        partial void OnIdentityIdChanging(global::System.Int32 value);
        partial void OnIdentityIdChanged();
        #endregion
    }
}
