/*
 * Holds one record of connection details (identifiers, host name, tenant, address, protocol,
 * optional port, flags, a status number, start time and a count) as an Entity Framework complex
 * type that DataContractSerializer and binary serialization can carry.
 * CreateActiveHostConnectionView fills every non-nullable property through the public setters and
 * leaves the two nullable ones, Port and Transience, as null. Each setter takes the same three
 * steps: it calls ReportPropertyChanging, passes the value through StructuralObject.SetValidValue,
 * then calls ReportPropertyChanged, so a parent entity can observe the edit. All string properties
 * are declared non-nullable, so assigning null to any of them throws and leaves the old value in
 * place.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace Proxy.Data {
    /// <summary>
    /// The attribute binds this class to the complex type ActiveHostConnectionView in the
    /// Proxy.Data.Model conceptual namespace, and materialization needs the names on both sides to
    /// match. IsReference=true makes DataContractSerializer keep object identity, so an instance
    /// referenced twice in one graph is written once and is still shared after deserialization. As
    /// a ComplexObject this type has no entity key of its own, which matches
    /// EntityKeyProperty=false on every property.
    /// </summary>
    [EdmComplexTypeAttribute(NamespaceName="Proxy.Data.Model", Name="ActiveHostConnectionView")]
    [DataContract(IsReference=true)]
    [Serializable()]
    public class ActiveHostConnectionView : ComplexObject {
        #region Factory Method
        /// <summary>
        /// Create a new ActiveHostConnectionView object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="gatewayId">Initial value of the GatewayId property.</param>
        /// <param name="workstationId">Initial value of the WorkstationId property.</param>
        /// <param name="hostName">Initial value of the HostName property.</param>
        /// <param name="tenant">Initial value of the Tenant property.</param>
        /// <param name="encryptionDescription">Initial value of the EncryptionDescription property.</param>
        /// <param name="ipAddress">Initial value of the IpAddress property.</param>
        /// <param name="protocol">Initial value of the Protocol property.</param>
        /// <param name="isEncrypted">Initial value of the IsEncrypted property.</param>
        /// <param name="isControlConnection">Initial value of the IsControlConnection property.</param>
        /// <param name="isConnected">Initial value of the IsConnected property.</param>
        /// <param name="hostStatus">Initial value of the HostStatus property.</param>
        /// <param name="startTime">Initial value of the StartTime property.</param>
        /// <param name="totalCount">Initial value of the TotalCount property.</param>
        /// <param name="isInbound">Initial value of the IsInbound property.</param>
        public static ActiveHostConnectionView CreateActiveHostConnectionView(global::System.Guid id, global::System.Guid gatewayId, global::System.Guid workstationId, global::System.String hostName, global::System.String tenant, global::System.String encryptionDescription, global::System.String ipAddress, global::System.String protocol, global::System.Boolean isEncrypted, global::System.Boolean isControlConnection, global::System.Boolean isConnected, global::System.Int64 hostStatus, global::System.DateTime startTime, global::System.Int32 totalCount, global::System.Boolean isInbound) {
            // The object is built with the parameterless constructor and then filled through the
            // public setters, so each argument gets the same validation and change reporting as a
            // later assignment. Example: passing null for tenant throws at the Tenant assignment
            // after Id, GatewayId, WorkstationId and HostName are already set, and the half-filled
            // object is never returned to the caller.
            ActiveHostConnectionView activeHostConnectionView = new ActiveHostConnectionView();
            activeHostConnectionView.Id = id;
            activeHostConnectionView.GatewayId = gatewayId;
            activeHostConnectionView.WorkstationId = workstationId;
            activeHostConnectionView.HostName = hostName;
            activeHostConnectionView.Tenant = tenant;
            activeHostConnectionView.EncryptionDescription = encryptionDescription;
            activeHostConnectionView.IpAddress = ipAddress;
            activeHostConnectionView.Protocol = protocol;
            activeHostConnectionView.IsEncrypted = isEncrypted;
            activeHostConnectionView.IsControlConnection = isControlConnection;
            activeHostConnectionView.IsConnected = isConnected;
            activeHostConnectionView.HostStatus = hostStatus;
            activeHostConnectionView.StartTime = startTime;
            activeHostConnectionView.TotalCount = totalCount;
            activeHostConnectionView.IsInbound = isInbound;
            // Port and Transience have no parameters here; callers who need values there must set
            // them after this returns, otherwise they stay null.
            return activeHostConnectionView;
        }
        #endregion
        #region Primitive Properties
        
        /// <summary>
        /// IsNullable=false declares this a required plain value. Guid is a value type, so nothing
        /// assigned through this property can be null.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid Id {
            get {
                return _Id;
            }
            // ReportPropertyChanging must run before the field changes so a tracker can capture
            // the old value; ReportPropertyChanged then marks the property modified. If
            // SetValidValue throws, the Changed call is skipped and the field keeps its old value.
            set {
                ReportPropertyChanging("Id");
                // For a Guid, SetValidValue returns the value as given.
                _Id = StructuralObject.SetValidValue(value, "Id");
                ReportPropertyChanged("Id");
            }
        }
        /// <summary>
        /// Backing field read directly by the getter. Binary serialization under [Serializable]
        /// writes fields like this one rather than properties, so it does not go through the
        /// setter's validation or change reporting.
        /// </summary>
        private global::System.Guid _Id;
        
        /// <summary>
        /// GatewayId and WorkstationId follow the same required Guid pattern as Id.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid GatewayId {
            get {
                return _GatewayId;
            }
            set {
                ReportPropertyChanging("GatewayId");
                _GatewayId = StructuralObject.SetValidValue(value, "GatewayId");
                ReportPropertyChanged("GatewayId");
            }
        }
        private global::System.Guid _GatewayId;
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid WorkstationId {
            get {
                return _WorkstationId;
            }
            set {
                ReportPropertyChanging("WorkstationId");
                _WorkstationId = StructuralObject.SetValidValue(value, "WorkstationId");
                ReportPropertyChanged("WorkstationId");
            }
        }
        private global::System.Guid _WorkstationId;
        
        /// <summary>
        /// Because DataMember sits on the property, DataContractSerializer assigns through this
        /// setter, so a payload carrying a null HostName fails to deserialize.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String HostName {
            get {
                return _HostName;
            }
            set {
                ReportPropertyChanging("HostName");
                // The false argument marks the string as non-nullable: a null value makes
                // SetValidValue throw a ConstraintException after ReportPropertyChanging has run
                // but before _HostName is replaced.
                _HostName = StructuralObject.SetValidValue(value, false, "HostName");
                ReportPropertyChanged("HostName");
            }
        }
        private global::System.String _HostName;
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Tenant {
            get {
                return _Tenant;
            }
            set {
                ReportPropertyChanging("Tenant");
                // Tenant uses the same non-nullable string check as HostName, so null is refused.
                _Tenant = StructuralObject.SetValidValue(value, false, "Tenant");
                ReportPropertyChanged("Tenant");
            }
        }
        private global::System.String _Tenant;
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String EncryptionDescription {
            get {
                return _EncryptionDescription;
            }
            set {
                ReportPropertyChanging("EncryptionDescription");
                // Nothing here ties EncryptionDescription to IsEncrypted; each is stored as given.
                _EncryptionDescription = StructuralObject.SetValidValue(value, false, "EncryptionDescription");
                ReportPropertyChanged("EncryptionDescription");
            }
        }
        private global::System.String _EncryptionDescription;
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String IpAddress {
            get {
                return _IpAddress;
            }
            set {
                ReportPropertyChanging("IpAddress");
                // The address is kept as a string, and SetValidValue only rejects null; it applies
                // no format check.
                _IpAddress = StructuralObject.SetValidValue(value, false, "IpAddress");
                ReportPropertyChanged("IpAddress");
            }
        }
        private global::System.String _IpAddress;
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Protocol {
            get {
                return _Protocol;
            }
            set {
                ReportPropertyChanging("Protocol");
                _Protocol = StructuralObject.SetValidValue(value, false, "Protocol");
                ReportPropertyChanged("Protocol");
            }
        }
        private global::System.String _Protocol;
        
        /// <summary>
        /// IsNullable=true matches the Nullable&lt;int&gt; type, so null is accepted here and means
        /// no port value is held.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> Port {
            get {
                return _Port;
            }
            set {
                ReportPropertyChanging("Port");
                // No range check is applied: a negative number or one above 65535 is stored as
                // given.
                _Port = StructuralObject.SetValidValue(value, "Port");
                ReportPropertyChanged("Port");
            }
        }
        private Nullable<global::System.Int32> _Port;
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean IsEncrypted {
            get {
                return _IsEncrypted;
            }
            set {
                ReportPropertyChanging("IsEncrypted");
                // IsEncrypted, IsControlConnection, IsConnected and IsInbound are independent
                // flags; no setter checks them against each other.
                _IsEncrypted = StructuralObject.SetValidValue(value, "IsEncrypted");
                ReportPropertyChanged("IsEncrypted");
            }
        }
        private global::System.Boolean _IsEncrypted;
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean IsControlConnection {
            get {
                return _IsControlConnection;
            }
            set {
                ReportPropertyChanging("IsControlConnection");
                _IsControlConnection = StructuralObject.SetValidValue(value, "IsControlConnection");
                ReportPropertyChanged("IsControlConnection");
            }
        }
        private global::System.Boolean _IsControlConnection;
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean IsConnected {
            get {
                return _IsConnected;
            }
            set {
                ReportPropertyChanging("IsConnected");
                _IsConnected = StructuralObject.SetValidValue(value, "IsConnected");
                ReportPropertyChanged("IsConnected");
            }
        }
        private global::System.Boolean _IsConnected;
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 HostStatus {
            get {
                return _HostStatus;
            }
            set {
                ReportPropertyChanging("HostStatus");
                // HostStatus is stored as a 64-bit number with no check on its range or meaning.
                _HostStatus = StructuralObject.SetValidValue(value, "HostStatus");
                ReportPropertyChanged("HostStatus");
            }
        }
        private global::System.Int64 _HostStatus;
        
        /// <summary>
        /// Like Port, Transience is nullable and is left null by the factory.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> Transience {
            get {
                return _Transience;
            }
            set {
                ReportPropertyChanging("Transience");
                _Transience = StructuralObject.SetValidValue(value, "Transience");
                ReportPropertyChanged("Transience");
            }
        }
        private Nullable<global::System.Int32> _Transience;
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime StartTime {
            get {
                return _StartTime;
            }
            set {
                ReportPropertyChanging("StartTime");
                // The DateTime is stored exactly as passed; SetValidValue does not alter its value
                // or its Kind.
                _StartTime = StructuralObject.SetValidValue(value, "StartTime");
                ReportPropertyChanged("StartTime");
            }
        }
        private global::System.DateTime _StartTime;
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 TotalCount {
            get {
                return _TotalCount;
            }
            set {
                ReportPropertyChanging("TotalCount");
                // TotalCount has no lower bound here, so a negative count is stored unchanged.
                _TotalCount = StructuralObject.SetValidValue(value, "TotalCount");
                ReportPropertyChanged("TotalCount");
            }
        }
        private global::System.Int32 _TotalCount;
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean IsInbound {
            get {
                return _IsInbound;
            }
            set {
                ReportPropertyChanging("IsInbound");
                _IsInbound = StructuralObject.SetValidValue(value, "IsInbound");
                // Last property of the type; the Changed call marks it modified in the parent
                // entity, if there is one.
                ReportPropertyChanged("IsInbound");
            }
        }
        private global::System.Boolean _IsInbound;
        #endregion
    }
}
