/*
 * Represents a row of a client listing as an Entity Framework complex object, mapped to the
 * "ActiveClientView" complex type of the "Proxy.Data.Model" conceptual model.
 * CreateActiveClientView takes a value for each member declared IsNullable = false and assigns it
 * through the public setters. The remaining eleven members are left null until set directly:
 * ClientKey, TargetKey, ClientName, ApplicationName, ClientUser, AuthenticatedUser,
 * AuthenticationMethod, MachineName, Protocol, GatewayId and RecStartTime. Every setter reports
 * the property as changing, validates the value with StructuralObject.SetValidValue, stores it and
 * reports the change. For strings, that validation throws on null only when the member is marked
 * non-nullable. Several names shared with ActiveClientByIdView are nullable here but required
 * there, so values do not always move between the two types.
 */
namespace Proxy.Data {
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Objects.DataClasses.EdmComplexTypeAttribute(NamespaceName="Proxy.Data.Model", Name="ActiveClientView")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public class ActiveClientView : global::System.Data.Objects.DataClasses.ComplexObject {

        #region Factory Method
    
        /// <summary>
        /// Create a new ActiveClientView object.
        /// </summary>
        /// <param name="ipAddress">Initial value of the IpAddress property.</param>
        /// <param name="startTime">Initial value of the StartTime property.</param>
        /// <param name="clientTarget">Initial value of the ClientTarget property.</param>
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
        /// <param name="iC">Initial value of the IC property.</param>
        /// <param name="processId">Initial value of the ProcessId property.</param>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="userCategory">Initial value of the UserCategory property.</param>
        /// <param name="totalCount">Initial value of the TotalCount property.</param>
        /// <param name="iRP">Initial value of the IRP property.</param>
        /// <param name="identityId">Initial value of the IdentityId property.</param>
        /// <param name="authority">Initial value of the Authority property.</param>
        /// <param name="tenant">Initial value of the Tenant property.</param>
        public static ActiveClientView CreateActiveClientView(global::System.String ipAddress, global::System.DateTime startTime, global::System.String clientTarget, global::System.Boolean rC, global::System.Boolean cL, global::System.Boolean fT, global::System.Boolean rP, global::System.Boolean aD, global::System.Boolean cH, global::System.Boolean sP, global::System.Boolean tM, global::System.Boolean rM, global::System.Boolean sD, global::System.Boolean iC, global::System.Guid processId, global::System.Guid id, global::System.Int32 userCategory, global::System.Int32 totalCount, global::System.Boolean iRP, global::System.Int32 identityId, global::System.String authority, global::System.String tenant) {
            // The factory builds the object with the parameterless constructor and then runs each
            // setter in turn. A null string argument for a required member stops construction with
            // an exception, and no object is returned.
            ActiveClientView activeClientView = new ActiveClientView();
            // ipAddress is the first argument that can fail. With a null here, nothing else is
            // assigned before ConstraintException is thrown.
            activeClientView.IpAddress = ipAddress;
            activeClientView.StartTime = startTime;
            // clientTarget is required. A null here throws after IpAddress and StartTime are
            // already set on the discarded instance.
            activeClientView.ClientTarget = clientTarget;
            // The eleven Boolean arguments from rC to iC are copied one to one into the matching
            // properties in declaration order. None of them can fail validation.
            activeClientView.RC = rC;
            activeClientView.CL = cL;
            activeClientView.FT = fT;
            activeClientView.RP = rP;
            activeClientView.AD = aD;
            activeClientView.CH = cH;
            activeClientView.SP = sP;
            activeClientView.TM = tM;
            activeClientView.RM = rM;
            activeClientView.SD = sD;
            activeClientView.IC = iC;
            // processId and id are non-nullable Guids. GatewayId, by contrast, is nullable here
            // and has no parameter, so it stays null after the factory returns.
            activeClientView.ProcessId = processId;
            activeClientView.Id = id;
            activeClientView.UserCategory = userCategory;
            // TotalCount is stored like any other Int32 argument. No value is computed from the
            // other members.
            activeClientView.TotalCount = totalCount;
            activeClientView.IRP = iRP;
            activeClientView.IdentityId = identityId;
            // authority and tenant are the last two required strings. A null in either throws at
            // this point, after all earlier members have been assigned.
            activeClientView.Authority = authority;
            activeClientView.Tenant = tenant;
            // On return, every required member holds a caller-supplied value and the eleven
            // nullable members are null. For example, ClientName and RecStartTime read as null
            // until set.
            return activeClientView;
        }

        #endregion

        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String ClientKey {
            // The getter returns the backing field directly. For ClientKey that is null unless a
            // caller assigned it after construction.
            get {
                return _ClientKey;
            }
            set {
                // The changing notification goes before the assignment and the changed one after,
                // so observers see old and new values in order. Both fire even when the new value
                // equals the current one, because the setter does not compare them.
                this.ReportPropertyChanging("ClientKey");
                // Passing true lets null through. ClientKey is optional in this type, unlike
                // ActiveClientByIdView, where a null ClientKey throws.
                this._ClientKey = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "ClientKey");
                this.ReportPropertyChanged("ClientKey");
            }
        }
        private global::System.String _ClientKey;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String TargetKey {
            get {
                return _TargetKey;
            }
            set {
                this.ReportPropertyChanging("TargetKey");
                // TargetKey exists only in this type. It is nullable and never set by the factory.
                this._TargetKey = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "TargetKey");
                this.ReportPropertyChanged("TargetKey");
            }
        }
        private global::System.String _TargetKey;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String ClientName {
            get {
                return _ClientName;
            }
            set {
                this.ReportPropertyChanging("ClientName");
                // ClientName = null stores null without error. The name string passed here and to
                // both report calls must keep matching the property name.
                this._ClientName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "ClientName");
                this.ReportPropertyChanged("ClientName");
            }
        }
        private global::System.String _ClientName;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String ApplicationName {
            get {
                return _ApplicationName;
            }
            set {
                this.ReportPropertyChanging("ApplicationName");
                // ApplicationName accepts null here. Assigning this value into
                // ActiveClientByIdView.ApplicationName would throw ConstraintException there.
                this._ApplicationName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "ApplicationName");
                this.ReportPropertyChanged("ApplicationName");
            }
        }
        private global::System.String _ApplicationName;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String ClientUser {
            get {
                return _ClientUser;
            }
            set {
                this.ReportPropertyChanging("ClientUser");
                // ClientUser, AuthenticatedUser and AuthenticationMethod are all nullable in this
                // type but required in ActiveClientByIdView.
                this._ClientUser = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "ClientUser");
                this.ReportPropertyChanged("ClientUser");
            }
        }
        private global::System.String _ClientUser;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String AuthenticatedUser {
            get {
                return _AuthenticatedUser;
            }
            set {
                this.ReportPropertyChanging("AuthenticatedUser");
                this._AuthenticatedUser = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "AuthenticatedUser");
                this.ReportPropertyChanged("AuthenticatedUser");
            }
        }
        private global::System.String _AuthenticatedUser;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String AuthenticationMethod {
            get {
                return _AuthenticationMethod;
            }
            set {
                this.ReportPropertyChanging("AuthenticationMethod");
                this._AuthenticationMethod = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "AuthenticationMethod");
                this.ReportPropertyChanged("AuthenticationMethod");
            }
        }
        private global::System.String _AuthenticationMethod;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String MachineName {
            get {
                return _MachineName;
            }
            set {
                this.ReportPropertyChanging("MachineName");
                // MachineName is optional in both classes. This is the one string whose null rule
                // is the same in each.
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
        public global::System.String IpAddress {
            get {
                return _IpAddress;
            }
            set {
                this.ReportPropertyChanging("IpAddress");
                // IpAddress is the only required string among the first ten properties. Setting it
                // to null throws ConstraintException before _IpAddress changes, and the changed
                // notification is skipped.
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
        public global::System.String Protocol {
            get {
                return _Protocol;
            }
            set {
                this.ReportPropertyChanging("Protocol");
                // Protocol is nullable here, while ActiveClientByIdView requires it.
                this._Protocol = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "Protocol");
                this.ReportPropertyChanged("Protocol");
            }
        }
        private global::System.String _Protocol;
    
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
                // The DateTime is stored as given. The setter itself applies no time-zone or range
                // conversion.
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
        public global::System.String ClientTarget {
            get {
                return _ClientTarget;
            }
            set {
                this.ReportPropertyChanging("ClientTarget");
                // ClientTarget is required. An empty string passes, since only null is rejected.
                this._ClientTarget = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "ClientTarget");
                this.ReportPropertyChanged("ClientTarget");
            }
        }
        private global::System.String _ClientTarget;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean RC {
            // The getter returns the stored Boolean. It is false on an instance made without the
            // factory and never assigned.
            get {
                return _RC;
            }
            set {
                this.ReportPropertyChanging("RC");
                // For a Boolean, SetValidValue has no null to reject and returns the value
                // unchanged. The same holds for each of the flag properties that follow.
                this._RC = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "RC");
                this.ReportPropertyChanged("RC");
            }
        }
        private global::System.Boolean _RC;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean CL {
            get {
                return _CL;
            }
            set {
                this.ReportPropertyChanging("CL");
                this._CL = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "CL");
                this.ReportPropertyChanged("CL");
            }
        }
        private global::System.Boolean _CL;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean FT {
            get {
                return _FT;
            }
            set {
                this.ReportPropertyChanging("FT");
                // FT follows the same changing/validate/store/changed pattern as RC and CL. Only
                // the name string differs.
                this._FT = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "FT");
                this.ReportPropertyChanged("FT");
            }
        }
        private global::System.Boolean _FT;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean RP {
            get {
                return _RP;
            }
            set {
                this.ReportPropertyChanging("RP");
                this._RP = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "RP");
                this.ReportPropertyChanged("RP");
            }
        }
        private global::System.Boolean _RP;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean AD {
            get {
                return _AD;
            }
            set {
                this.ReportPropertyChanging("AD");
                // The name string "AD" must match the property name exactly, because both
                // notifications and the serialized member are identified by it.
                this._AD = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "AD");
                this.ReportPropertyChanged("AD");
            }
        }
        private global::System.Boolean _AD;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean CH {
            get {
                return _CH;
            }
            set {
                this.ReportPropertyChanging("CH");
                this._CH = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "CH");
                this.ReportPropertyChanged("CH");
            }
        }
        private global::System.Boolean _CH;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean SP {
            get {
                return _SP;
            }
            set {
                this.ReportPropertyChanging("SP");
                this._SP = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "SP");
                this.ReportPropertyChanged("SP");
            }
        }
        private global::System.Boolean _SP;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean TM {
            get {
                return _TM;
            }
            set {
                this.ReportPropertyChanging("TM");
                // TM is required in the model, but as a Boolean it always has a value. Only the
                // factory guarantees that value came from the caller.
                this._TM = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "TM");
                this.ReportPropertyChanged("TM");
            }
        }
        private global::System.Boolean _TM;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean RM {
            get {
                return _RM;
            }
            set {
                this.ReportPropertyChanging("RM");
                this._RM = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "RM");
                this.ReportPropertyChanged("RM");
            }
        }
        private global::System.Boolean _RM;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean SD {
            get {
                return _SD;
            }
            set {
                this.ReportPropertyChanging("SD");
                // SD is stored with no dependency on the other flags. Setting one flag never
                // changes another.
                this._SD = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "SD");
                this.ReportPropertyChanged("SD");
            }
        }
        private global::System.Boolean _SD;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean IC {
            get {
                return _IC;
            }
            set {
                this.ReportPropertyChanging("IC");
                // IC is the last of the eleven flags the factory sets between rC and iC.
                this._IC = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "IC");
                this.ReportPropertyChanged("IC");
            }
        }
        private global::System.Boolean _IC;
    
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
                // ProcessId is a non-nullable Guid. Guid.Empty is accepted, because the setter
                // does no emptiness check.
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
        public global::System.Guid Id {
            get {
                return _Id;
            }
            set {
                this.ReportPropertyChanging("Id");
                // Id is not an entity key: the attribute sets EntityKeyProperty = false, as on
                // every member of a complex type here.
                this._Id = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Id");
                this.ReportPropertyChanged("Id");
            }
        }
        private global::System.Guid _Id;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<global::System.Guid> GatewayId {
            // GatewayId is Nullable<Guid> here but a plain Guid in ActiveClientByIdView. Code that
            // copies it across must handle the null case.
            get {
                return _GatewayId;
            }
            set {
                this.ReportPropertyChanging("GatewayId");
                // Both null and a Guid value pass SetValidValue for the nullable type. Setting
                // GatewayId = null stores null and reports the change.
                this._GatewayId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "GatewayId");
                this.ReportPropertyChanged("GatewayId");
            }
        }
        private Nullable<global::System.Guid> _GatewayId;
    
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
        public global::System.Int32 TotalCount {
            get {
                return _TotalCount;
            }
            set {
                this.ReportPropertyChanging("TotalCount");
                // TotalCount is a plain stored Int32. Nothing in this class computes it or checks
                // it against anything else.
                this._TotalCount = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "TotalCount");
                this.ReportPropertyChanged("TotalCount");
            }
        }
        private global::System.Int32 _TotalCount;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean IRP {
            get {
                return _IRP;
            }
            set {
                this.ReportPropertyChanging("IRP");
                // IRP is a required Boolean set by the factory from iRP, though it sits after
                // TotalCount rather than with the other flags.
                this._IRP = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "IRP");
                this.ReportPropertyChanged("IRP");
            }
        }
        private global::System.Boolean _IRP;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<global::System.DateTime> RecStartTime {
            get {
                return _RecStartTime;
            }
            set {
                this.ReportPropertyChanging("RecStartTime");
                // RecStartTime is Nullable<DateTime> and has no factory parameter, so it is null
                // until a caller assigns it. Unlike StartTime, it can be cleared back to null.
                this._RecStartTime = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "RecStartTime");
                this.ReportPropertyChanged("RecStartTime");
            }
        }
        private Nullable<global::System.DateTime> _RecStartTime;
    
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
                // IdentityId has no range check, so zero or negative values are stored as given,
                // exactly as in ActiveClientByIdView.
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
        public global::System.String Authority {
            get {
                return _Authority;
            }
            set {
                this.ReportPropertyChanging("Authority");
                // Authority is required here as well. Null throws ConstraintException and leaves
                // _Authority unchanged.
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
                // Tenant rejects null like Authority. These two strings follow the same rule in
                // both classes.
                this._Tenant = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Tenant");
                this.ReportPropertyChanged("Tenant");
            }
        }
        /// <summary>
        /// The backing field is what binary serialization under [Serializable] writes. It stays
        /// null on an instance made with the parameterless constructor, since only the setter
        /// enforces the non-null rule.
        /// </summary>
        private global::System.String _Tenant;

        #endregion

    }

}
