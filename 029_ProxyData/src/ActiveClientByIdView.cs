/*
 * Holds one row of a client record as an Entity Framework complex object, mapped to the
 * "ActiveClientByIdView" complex type of the "Proxy.Data.Model" conceptual model. Callers build it
 * with CreateActiveClientByIdView, which runs every setter for the non-nullable members;
 * MachineName and Port are then set separately or stay null. Each setter follows the same three
 * steps. It reports the property as changing, passes the value through
 * StructuralObject.SetValidValue (which rejects null for strings marked non-nullable), stores it
 * in the backing field and reports the change. The attributes let DataContractSerializer keep
 * object references and allow the fields to be binary-serialized.
 */
namespace Proxy.Data {
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmComplexTypeAttribute(NamespaceName="Proxy.Data.Model", Name="ActiveClientByIdView")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public class ActiveClientByIdView : global::System.Data.Objects.DataClasses.ComplexObject {

        #region Factory Method
    
        /// <summary>
        /// Create a new ActiveClientByIdView object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="gatewayId">Initial value of the GatewayId property.</param>
        /// <param name="processId">Initial value of the ProcessId property.</param>
        /// <param name="applicationName">Initial value of the ApplicationName property.</param>
        /// <param name="clientKey">Initial value of the ClientKey property.</param>
        /// <param name="encryptionDescription">Initial value of the EncryptionDescription property.</param>
        /// <param name="clientUser">Initial value of the ClientUser property.</param>
        /// <param name="ipAddress">Initial value of the IpAddress property.</param>
        /// <param name="authenticatedUser">Initial value of the AuthenticatedUser property.</param>
        /// <param name="authenticationMethod">Initial value of the AuthenticationMethod property.</param>
        /// <param name="protocol">Initial value of the Protocol property.</param>
        /// <param name="isEncrypted">Initial value of the IsEncrypted property.</param>
        /// <param name="startTime">Initial value of the StartTime property.</param>
        /// <param name="identityId">Initial value of the IdentityId property.</param>
        /// <param name="ipAddressSortable">Initial value of the IpAddressSortable property.</param>
        /// <param name="userCategory">Initial value of the UserCategory property.</param>
        /// <param name="authority">Initial value of the Authority property.</param>
        /// <param name="tenant">Initial value of the Tenant property.</param>
        public static ActiveClientByIdView CreateActiveClientByIdView(global::System.Guid id, global::System.Guid gatewayId, global::System.Guid processId, global::System.String applicationName, global::System.String clientKey, global::System.String encryptionDescription, global::System.String clientUser, global::System.String ipAddress, global::System.String authenticatedUser, global::System.String authenticationMethod, global::System.String protocol, global::System.Boolean isEncrypted, global::System.DateTime startTime, global::System.Int32 identityId, global::System.String ipAddressSortable, global::System.Int32 userCategory, global::System.String authority, global::System.String tenant) {
            // The factory starts from the parameterless constructor and then assigns through the
            // public setters rather than the fields. That way the same null checks apply here as
            // on any later assignment. A fresh instance has no listeners yet, so the change
            // notifications raised during construction reach nobody.
            ActiveClientByIdView activeClientByIdView = new ActiveClientByIdView();
            // Guid, Boolean, Int32 and DateTime arguments cannot be null, so only the string
            // arguments can make construction fail.
            activeClientByIdView.Id = id;
            activeClientByIdView.GatewayId = gatewayId;
            activeClientByIdView.ProcessId = processId;
            // If applicationName is null, this setter throws ConstraintException. At that point
            // Id, GatewayId and ProcessId are already set, but the partly built object is never
            // returned to the caller.
            activeClientByIdView.ApplicationName = applicationName;
            activeClientByIdView.ClientKey = clientKey;
            activeClientByIdView.EncryptionDescription = encryptionDescription;
            // ClientUser, IpAddress, AuthenticatedUser, AuthenticationMethod and Protocol follow
            // the same rule: null for any of them stops construction with an exception naming that
            // property.
            activeClientByIdView.ClientUser = clientUser;
            activeClientByIdView.IpAddress = ipAddress;
            activeClientByIdView.AuthenticatedUser = authenticatedUser;
            activeClientByIdView.AuthenticationMethod = authenticationMethod;
            activeClientByIdView.Protocol = protocol;
            activeClientByIdView.IsEncrypted = isEncrypted;
            activeClientByIdView.StartTime = startTime;
            activeClientByIdView.IdentityId = identityId;
            // IpAddressSortable is taken as a separate argument. Nothing here derives it from
            // ipAddress, so the caller must keep the two consistent.
            activeClientByIdView.IpAddressSortable = ipAddressSortable;
            activeClientByIdView.UserCategory = userCategory;
            activeClientByIdView.Authority = authority;
            // Tenant is the last required member. Once it is set without throwing, every property
            // declared with IsNullable = false holds a caller-supplied value.
            activeClientByIdView.Tenant = tenant;
            // MachineName and Port have no parameters, so the returned object carries null in both
            // until a caller sets them.
            return activeClientByIdView;
        }

        #endregion

        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid Id {
            // The getter returns the backing field without any check. On an instance made with the
            // parameterless constructor and never assigned, this is Guid.Empty.
            get {
                return _Id;
            }
            set {
                // The changing notification must come before the field is overwritten and the
                // changed notification after it, so observers see the old value first and then the
                // new one. The setter has no equality test, so assigning the current value still
                // raises both.
                this.ReportPropertyChanging("Id");
                // For a Guid, SetValidValue has no null to reject and returns the value. The name
                // string passed here and in both report calls must stay equal to the property
                // name, because the notifications and any error identify the member by it.
                this._Id = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Id");
                this.ReportPropertyChanged("Id");
            }
        }
        /// <summary>
        /// The backing field is what binary serialization under [Serializable] writes. The
        /// [DataMember] property is what the data-contract serializer writes.
        /// </summary>
        private global::System.Guid _Id;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid GatewayId {
            get {
                return _GatewayId;
            }
            set {
                this.ReportPropertyChanging("GatewayId");
                this._GatewayId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "GatewayId");
                this.ReportPropertyChanged("GatewayId");
            }
        }
        private global::System.Guid _GatewayId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid ProcessId {
            get {
                return _ProcessId;
            }
            set {
                this.ReportPropertyChanging("ProcessId");
                this._ProcessId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ProcessId");
                this.ReportPropertyChanged("ProcessId");
            }
        }
        private global::System.Guid _ProcessId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String ApplicationName {
            get {
                return _ApplicationName;
            }
            set {
                this.ReportPropertyChanging("ApplicationName");
                // Passing false marks the string as required. Setting ApplicationName = null
                // throws ConstraintException from SetValidValue before the assignment, so
                // _ApplicationName keeps its old value, and ReportPropertyChanged is never
                // reached.
                this._ApplicationName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "ApplicationName");
                this.ReportPropertyChanged("ApplicationName");
            }
        }
        private global::System.String _ApplicationName;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String ClientKey {
            get {
                return _ClientKey;
            }
            set {
                this.ReportPropertyChanging("ClientKey");
                // ClientKey is required here, yet nullable in ActiveClientView, so a view row with
                // a null key cannot be copied into this type.
                this._ClientKey = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "ClientKey");
                this.ReportPropertyChanged("ClientKey");
            }
        }
        private global::System.String _ClientKey;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String EncryptionDescription {
            get {
                return _EncryptionDescription;
            }
            set {
                this.ReportPropertyChanging("EncryptionDescription");
                // An empty string passes the check: only null is rejected, not blank or whitespace
                // text.
                this._EncryptionDescription = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "EncryptionDescription");
                this.ReportPropertyChanged("EncryptionDescription");
            }
        }
        private global::System.String _EncryptionDescription;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String ClientUser {
            get {
                return _ClientUser;
            }
            set {
                this.ReportPropertyChanging("ClientUser");
                this._ClientUser = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "ClientUser");
                this.ReportPropertyChanged("ClientUser");
            }
        }
        private global::System.String _ClientUser;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String IpAddress {
            get {
                return _IpAddress;
            }
            set {
                this.ReportPropertyChanging("IpAddress");
                // Changing IpAddress does not touch IpAddressSortable. Each is validated and
                // reported independently.
                this._IpAddress = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "IpAddress");
                this.ReportPropertyChanged("IpAddress");
            }
        }
        private global::System.String _IpAddress;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String MachineName {
            // MachineName is one of only two members declared IsNullable = true, and the factory
            // never sets it.
            get {
                return _MachineName;
            }
            set {
                this.ReportPropertyChanging("MachineName");
                // Passing true lets null through: MachineName = null stores null and raises both
                // notifications without error.
                this._MachineName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "MachineName");
                this.ReportPropertyChanged("MachineName");
            }
        }
        private global::System.String _MachineName;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String AuthenticatedUser {
            get {
                return _AuthenticatedUser;
            }
            set {
                this.ReportPropertyChanging("AuthenticatedUser");
                this._AuthenticatedUser = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "AuthenticatedUser");
                this.ReportPropertyChanged("AuthenticatedUser");
            }
        }
        private global::System.String _AuthenticatedUser;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String AuthenticationMethod {
            get {
                return _AuthenticationMethod;
            }
            set {
                this.ReportPropertyChanging("AuthenticationMethod");
                this._AuthenticationMethod = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "AuthenticationMethod");
                this.ReportPropertyChanged("AuthenticationMethod");
            }
        }
        private global::System.String _AuthenticationMethod;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Protocol {
            get {
                return _Protocol;
            }
            set {
                this.ReportPropertyChanging("Protocol");
                this._Protocol = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Protocol");
                this.ReportPropertyChanged("Protocol");
            }
        }
        private global::System.String _Protocol;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<global::System.Int32> Port {
            get {
                return _Port;
            }
            set {
                this.ReportPropertyChanging("Port");
                // Port is a nullable Int32, so both Port = 8080 and Port = null are accepted. The
                // setter applies no range check, and a negative number is stored as given.
                this._Port = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Port");
                this.ReportPropertyChanged("Port");
            }
        }
        private Nullable<global::System.Int32> _Port;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean IsEncrypted {
            get {
                return _IsEncrypted;
            }
            set {
                this.ReportPropertyChanging("IsEncrypted");
                // A Boolean cannot be null. SetValidValue returns it unchanged, so the default
                // false remains until a value is assigned.
                this._IsEncrypted = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "IsEncrypted");
                this.ReportPropertyChanged("IsEncrypted");
            }
        }
        private global::System.Boolean _IsEncrypted;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.DateTime StartTime {
            get {
                return _StartTime;
            }
            set {
                this.ReportPropertyChanging("StartTime");
                // The setter does no conversion of its own. The DateTime is stored with whatever
                // Kind the caller supplied.
                this._StartTime = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "StartTime");
                this.ReportPropertyChanged("StartTime");
            }
        }
        private global::System.DateTime _StartTime;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 IdentityId {
            get {
                return _IdentityId;
            }
            set {
                this.ReportPropertyChanging("IdentityId");
                // IdentityId has no range check in the setter, so zero or negative values are
                // stored as given.
                this._IdentityId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "IdentityId");
                this.ReportPropertyChanged("IdentityId");
            }
        }
        private global::System.Int32 _IdentityId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String IpAddressSortable {
            get {
                return _IpAddressSortable;
            }
            set {
                this.ReportPropertyChanging("IpAddressSortable");
                // IpAddressSortable is required like IpAddress. A null here throws even when
                // IpAddress is set.
                this._IpAddressSortable = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "IpAddressSortable");
                this.ReportPropertyChanged("IpAddressSortable");
            }
        }
        private global::System.String _IpAddressSortable;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 UserCategory {
            get {
                return _UserCategory;
            }
            set {
                this.ReportPropertyChanging("UserCategory");
                // UserCategory is a plain Int32. Any value, including 0 from an unset instance, is
                // accepted.
                this._UserCategory = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "UserCategory");
                this.ReportPropertyChanged("UserCategory");
            }
        }
        private global::System.Int32 _UserCategory;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Authority {
            get {
                return _Authority;
            }
            set {
                this.ReportPropertyChanging("Authority");
                // Authority and Tenant are the two required strings this type shares with
                // ActiveClientView. Both reject null the same way in both classes.
                this._Authority = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Authority");
                this.ReportPropertyChanged("Authority");
            }
        }
        private global::System.String _Authority;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Tenant {
            get {
                return _Tenant;
            }
            set {
                this.ReportPropertyChanging("Tenant");
                // Tenant = null throws ConstraintException before the field changes, leaving the
                // previous tenant in place.
                this._Tenant = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Tenant");
                this.ReportPropertyChanged("Tenant");
            }
        }
        /// <summary>
        /// Like the other string fields, this stays null on an instance made with the parameterless
        /// constructor, even though the property is declared non-nullable. Only the setter enforces
        /// the rule.
        /// </summary>
        private global::System.String _Tenant;

        #endregion

    }

}
