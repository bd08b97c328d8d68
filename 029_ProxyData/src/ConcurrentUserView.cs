/*
 * Holds one row of concurrent-user summary as an Entity Framework complex type. Its first nine
 * properties match those of ConcurrentUserDetailView; after them come a nullable WorkstationId,
 * five Boolean flags and three more Int32 values. CreateConcurrentUserView sets all 17
 * non-nullable properties through their setters and leaves WorkstationId null. Each setter runs
 * the partial Changing hook, ReportPropertyChanging, StructuralObject.SetValidValue,
 * ReportPropertyChanged and the partial Changed hook, in that order, so tracking and listeners see
 * every write. Instances are marked Serializable and are data-contract serializable with reference
 * preservation.
 */
namespace Proxy.Data
{
    using System;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    
    [EdmComplexTypeAttribute(NamespaceName="Proxy.Data.Model", Name="ConcurrentUserView")]
    [DataContractAttribute(IsReference=true)]
    [SerializableAttribute()]
    public partial class ConcurrentUserView : ComplexObject
    {
        #region Factory Method
        /// <summary>
        /// Create a new ConcurrentUserView object.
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
        /// <param name="pRP">Initial value of PRP.</param>
        /// <param name="pMC">Initial value of PMC.</param>
        /// <param name="pGW">Initial value of PGW.</param>
        /// <param name="pWC">Initial value of PWC.</param>
        /// <param name="pRC">Initial value of PRC.</param>
        /// <param name="hostCount">Initial value of HostCount.</param>
        /// <param name="totalCount">Initial value of TotalCount.</param>
        /// <param name="identityId">Initial value of IdentityId.</param>
        public static ConcurrentUserView CreateConcurrentUserView(global::System.Guid concurrentId, global::System.Guid gatewayId, global::System.String ipAddress, global::System.String authenticatedUser, global::System.String authority, global::System.String tenant, global::System.Int32 userCategory, global::System.Int32 licenseCount, global::System.DateTime startTime, global::System.Boolean pRP, global::System.Boolean pMC, global::System.Boolean pGW, global::System.Boolean pWC, global::System.Boolean pRC, global::System.Int32 hostCount, global::System.Int32 totalCount, global::System.Int32 identityId)
        {
            // Assignments run through the setters in order. A null ipAddress, authenticatedUser,
            // authority or tenant makes the matching setter throw, and the factory returns
            // nothing; the properties set before it were set on an object that is then discarded.
            // Only these four strings can fail, because the Guid, Int32, DateTime and Boolean
            // arguments always pass validation.
            return new ConcurrentUserView()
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
                PRP = pRP,            
                PMC = pMC,            
                PGW = pGW,            
                PWC = pWC,            
                PRC = pRC,            
                HostCount = hostCount,            
                TotalCount = totalCount,            
                IdentityId = identityId            
            };
        }
        #endregion
        #region Primitive Properties
        /// <summary>
        /// Every property in this type uses EdmScalarPropertyAttribute with
        /// EntityKeyProperty=false. IsNullable matches the validation in each setter and is true
        /// only for WorkstationId.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ConcurrentId
        {
            get
            {
                return _ConcurrentId;
            }
            set
            {
                // Hook order matters to implementers: OnConcurrentIdChanging runs before the
                // report and the write, and OnConcurrentIdChanged runs after both. Only the
                // Changed hook can read the new value from the getter.
                OnConcurrentIdChanging(value);
                // When this object is the value of a complex property on an entity, the report
                // reaches that entity's change tracking. A standalone instance still raises its
                // own PropertyChanging event.
                ReportPropertyChanging("ConcurrentId");
                _ConcurrentId = StructuralObject.SetValidValue(value, "ConcurrentId");
                ReportPropertyChanged("ConcurrentId");
                OnConcurrentIdChanged();
            }
        }
        private global::System.Guid _ConcurrentId;
        partial void OnConcurrentIdChanging(global::System.Guid value);
        partial void OnConcurrentIdChanged();
    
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
                ReportPropertyChanging("GatewayId");
                _GatewayId = StructuralObject.SetValidValue(value, "GatewayId");
                ReportPropertyChanged("GatewayId");
                OnGatewayIdChanged();
            }
        }
        private global::System.Guid _GatewayId;
        partial void OnGatewayIdChanging(global::System.Guid value);
        partial void OnGatewayIdChanged();
    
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
                // The false argument means a null IpAddress throws before _IpAddress is touched,
                // so the prior value stays readable.
                _IpAddress = StructuralObject.SetValidValue(value, false, "IpAddress");
                ReportPropertyChanged("IpAddress");
                OnIpAddressChanged();
            }
        }
        private global::System.String _IpAddress;
        partial void OnIpAddressChanging(global::System.String value);
        partial void OnIpAddressChanged();
    
        /// <summary>
        /// AuthenticatedUser, Authority and Tenant use the same null check as IpAddress, so each of
        /// them can make a write or the factory fail.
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
        /// UserCategory and LicenseCount are unconstrained Int32 values. For example, assigning
        /// LicenseCount = -1 stores -1, because the Int32 overload of SetValidValue performs no
        /// range check.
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
        /// factory, it reads DateTime.MinValue until set.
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
        /// WorkstationId is the only nullable property in this type: a Nullable&lt;Guid&gt; with
        /// IsNullable=true that the factory does not take, so it reads null until assigned.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> WorkstationId
        {
            get
            {
                return _WorkstationId;
            }
            set
            {
                OnWorkstationIdChanging(value);
                ReportPropertyChanging("WorkstationId");
                // The Nullable<Guid> overload accepts both null and a value, so clearing
                // WorkstationId is a valid write that still raises both reports.
                _WorkstationId = StructuralObject.SetValidValue(value, "WorkstationId");
                ReportPropertyChanged("WorkstationId");
                OnWorkstationIdChanged();
            }
        }
        private Nullable<global::System.Guid> _WorkstationId;
        partial void OnWorkstationIdChanging(Nullable<global::System.Guid> value);
        partial void OnWorkstationIdChanged();
    
        /// <summary>
        /// PRP, PMC, PGW, PWC and PRC are five required Booleans set from the factory's pRP through
        /// pRC. Each write raises its own pair of notifications.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean PRP
        {
            get
            {
                return _PRP;
            }
            set
            {
                OnPRPChanging(value);
                ReportPropertyChanging("PRP");
                _PRP = StructuralObject.SetValidValue(value, "PRP");
                ReportPropertyChanged("PRP");
                OnPRPChanged();
            }
        }
        private global::System.Boolean _PRP;
        partial void OnPRPChanging(global::System.Boolean value);
        partial void OnPRPChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean PMC
        {
            get
            {
                return _PMC;
            }
            set
            {
                OnPMCChanging(value);
                ReportPropertyChanging("PMC");
                _PMC = StructuralObject.SetValidValue(value, "PMC");
                ReportPropertyChanged("PMC");
                OnPMCChanged();
            }
        }
        private global::System.Boolean _PMC;
        partial void OnPMCChanging(global::System.Boolean value);
        partial void OnPMCChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean PGW
        {
            get
            {
                return _PGW;
            }
            set
            {
                OnPGWChanging(value);
                ReportPropertyChanging("PGW");
                _PGW = StructuralObject.SetValidValue(value, "PGW");
                ReportPropertyChanged("PGW");
                OnPGWChanged();
            }
        }
        private global::System.Boolean _PGW;
        partial void OnPGWChanging(global::System.Boolean value);
        partial void OnPGWChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean PWC
        {
            get
            {
                return _PWC;
            }
            set
            {
                OnPWCChanging(value);
                ReportPropertyChanging("PWC");
                _PWC = StructuralObject.SetValidValue(value, "PWC");
                ReportPropertyChanged("PWC");
                OnPWCChanged();
            }
        }
        private global::System.Boolean _PWC;
        partial void OnPWCChanging(global::System.Boolean value);
        partial void OnPWCChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean PRC
        {
            get
            {
                return _PRC;
            }
            set
            {
                OnPRCChanging(value);
                ReportPropertyChanging("PRC");
                _PRC = StructuralObject.SetValidValue(value, "PRC");
                ReportPropertyChanged("PRC");
                OnPRCChanged();
            }
        }
        private global::System.Boolean _PRC;
        partial void OnPRCChanging(global::System.Boolean value);
        partial void OnPRCChanged();
    
        /// <summary>
        /// HostCount and TotalCount are required Int32 values. They are 0 on an instance made with
        /// new and take the factory's hostCount and totalCount arguments.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 HostCount
        {
            get
            {
                return _HostCount;
            }
            set
            {
                OnHostCountChanging(value);
                ReportPropertyChanging("HostCount");
                _HostCount = StructuralObject.SetValidValue(value, "HostCount");
                ReportPropertyChanged("HostCount");
                OnHostCountChanged();
            }
        }
        private global::System.Int32 _HostCount;
        partial void OnHostCountChanging(global::System.Int32 value);
        partial void OnHostCountChanged();
    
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
        /// IdentityId is the factory's last argument. As in every setter in this type, its Changed
        /// hook runs last, once the new value is readable.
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
        /// DataMember sits on the property, so the data-contract serializer reads this field
        /// through the getter and deserialization writes it through the setter, which fires the
        /// hooks and reports.
        /// </summary>
        private global::System.Int32 _IdentityId;
        partial void OnIdentityIdChanging(global::System.Int32 value);
        partial void OnIdentityIdChanged();
        #endregion
    }
}
