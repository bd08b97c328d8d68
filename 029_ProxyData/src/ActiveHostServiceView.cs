/*
 * Holds one record of service details (identifiers, host key, address strings, protocol, optional
 * port, encryption flag and description, an input control id, a byte code, start time and station
 * name) as an Entity Framework complex type that DataContractSerializer and binary serialization
 * can carry. CreateActiveHostServiceView fills every required property through the setters,
 * leaving only Port null. Each setter calls ReportPropertyChanging, then
 * StructuralObject.SetValidValue, then ReportPropertyChanged, so a parent entity sees each edit.
 * The six string properties reject null, and Port is the only nullable member.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace Proxy.Data {
    /// <summary>
    /// Binds the class to the complex type ActiveHostServiceView in Proxy.Data.Model; both names
    /// must match for materialization. IsReference=true keeps shared instances shared across
    /// DataContractSerializer round trips.
    /// </summary>
    [EdmComplexTypeAttribute(NamespaceName="Proxy.Data.Model", Name="ActiveHostServiceView")]
    [DataContract(IsReference=true)]
    [Serializable()]
    public class ActiveHostServiceView : ComplexObject {
        #region Factory Method
        /// <summary>
        /// Create a new ActiveHostServiceView object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="gatewayId">Initial value of the GatewayId property.</param>
        /// <param name="hostKey">Initial value of the HostKey property.</param>
        /// <param name="encryptionDescription">Initial value of the EncryptionDescription property.</param>
        /// <param name="ipAddress">Initial value of the IpAddress property.</param>
        /// <param name="protocol">Initial value of the Protocol property.</param>
        /// <param name="isEncrypted">Initial value of the IsEncrypted property.</param>
        /// <param name="inputControlId">Initial value of the InputControlId property.</param>
        /// <param name="enumService">Initial value of the EnumService property.</param>
        /// <param name="startTime">Initial value of the StartTime property.</param>
        /// <param name="ipAddressSortable">Initial value of the IpAddressSortable property.</param>
        /// <param name="stationName">Initial value of the StationName property.</param>
        public static ActiveHostServiceView CreateActiveHostServiceView(global::System.Guid id, global::System.Guid gatewayId, global::System.String hostKey, global::System.String encryptionDescription, global::System.String ipAddress, global::System.String protocol, global::System.Boolean isEncrypted, global::System.Guid inputControlId, global::System.Byte enumService, global::System.DateTime startTime, global::System.String ipAddressSortable, global::System.String stationName) {
            // Values flow through the public setters in parameter order, so a bad argument fails
            // at its own setter. Example: null for hostKey throws at the HostKey assignment after
            // Id and GatewayId are set, and no object is returned.
            ActiveHostServiceView activeHostServiceView = new ActiveHostServiceView();
            activeHostServiceView.Id = id;
            activeHostServiceView.GatewayId = gatewayId;
            activeHostServiceView.HostKey = hostKey;
            activeHostServiceView.EncryptionDescription = encryptionDescription;
            activeHostServiceView.IpAddress = ipAddress;
            activeHostServiceView.Protocol = protocol;
            activeHostServiceView.IsEncrypted = isEncrypted;
            activeHostServiceView.InputControlId = inputControlId;
            activeHostServiceView.EnumService = enumService;
            activeHostServiceView.StartTime = startTime;
            activeHostServiceView.IpAddressSortable = ipAddressSortable;
            activeHostServiceView.StationName = stationName;
            // Port is not a parameter and stays null until a caller assigns it.
            return activeHostServiceView;
        }
        #endregion
        #region Primitive Properties
        
        /// <summary>
        /// Required Guid; as a value type it cannot be null, and EntityKeyProperty=false reflects
        /// that a complex type has no key of its own.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid Id {
            get {
                return _Id;
            }
            // Changing is reported before the field is replaced and Changed after it, so a tracker
            // sees both the old and the new value; an exception from SetValidValue skips the
            // Changed call.
            set {
                ReportPropertyChanging("Id");
                _Id = StructuralObject.SetValidValue(value, "Id");
                ReportPropertyChanged("Id");
            }
        }
        /// <summary>
        /// Binary serialization writes this field directly, without going through the setter and
        /// its reporting.
        /// </summary>
        private global::System.Guid _Id;
        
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
        public global::System.String HostKey {
            get {
                return _HostKey;
            }
            set {
                ReportPropertyChanging("HostKey");
                // The false argument makes SetValidValue throw a ConstraintException on null
                // before _HostKey is replaced.
                _HostKey = StructuralObject.SetValidValue(value, false, "HostKey");
                ReportPropertyChanged("HostKey");
            }
        }
        private global::System.String _HostKey;
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String EncryptionDescription {
            get {
                return _EncryptionDescription;
            }
            set {
                ReportPropertyChanging("EncryptionDescription");
                // EncryptionDescription is not checked against IsEncrypted; both are stored as
                // given.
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
                // IpAddress and IpAddressSortable are set separately, and nothing here keeps them
                // consistent; each setter checks only for null.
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
        /// The only nullable property: IsNullable=true and Nullable&lt;int&gt; let null stand for
        /// no port.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> Port {
            get {
                return _Port;
            }
            set {
                ReportPropertyChanging("Port");
                // No range check is applied, so any int, including a negative one, is stored.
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
                _IsEncrypted = StructuralObject.SetValidValue(value, "IsEncrypted");
                ReportPropertyChanged("IsEncrypted");
            }
        }
        private global::System.Boolean _IsEncrypted;
        
        /// <summary>
        /// Required Guid, set by the factory like Id and GatewayId.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid InputControlId {
            get {
                return _InputControlId;
            }
            set {
                ReportPropertyChanging("InputControlId");
                _InputControlId = StructuralObject.SetValidValue(value, "InputControlId");
                ReportPropertyChanged("InputControlId");
            }
        }
        private global::System.Guid _InputControlId;
        
        /// <summary>
        /// A byte limits the value to 0 through 255; SetValidValue adds no further check.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Byte EnumService {
            get {
                return _EnumService;
            }
            set {
                ReportPropertyChanging("EnumService");
                _EnumService = StructuralObject.SetValidValue(value, "EnumService");
                ReportPropertyChanged("EnumService");
            }
        }
        private global::System.Byte _EnumService;
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime StartTime {
            get {
                return _StartTime;
            }
            set {
                ReportPropertyChanging("StartTime");
                // The DateTime is kept exactly as passed, with its Kind unchanged.
                _StartTime = StructuralObject.SetValidValue(value, "StartTime");
                ReportPropertyChanged("StartTime");
            }
        }
        private global::System.DateTime _StartTime;
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String IpAddressSortable {
            get {
                return _IpAddressSortable;
            }
            set {
                ReportPropertyChanging("IpAddressSortable");
                // IpAddressSortable is a non-nullable string; null throws here just as for
                // IpAddress.
                _IpAddressSortable = StructuralObject.SetValidValue(value, false, "IpAddressSortable");
                ReportPropertyChanged("IpAddressSortable");
            }
        }
        private global::System.String _IpAddressSortable;
        
        /// <summary>
        /// DataMember on the property makes DataContractSerializer assign through this setter, so a
        /// payload with a null StationName fails to deserialize.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String StationName {
            get {
                return _StationName;
            }
            set {
                ReportPropertyChanging("StationName");
                // Last property of the type; null is refused by the same non-nullable check as the
                // other strings.
                _StationName = StructuralObject.SetValidValue(value, false, "StationName");
                ReportPropertyChanged("StationName");
            }
        }
        private global::System.String _StationName;
        #endregion
    }
}
