/*
 * Holds one user-session record as an Entity Framework complex type, with a factory that fills
 * every non-nullable property in one call. Every property setter follows the same five steps: the
 * partial Changing hook with the incoming value, the base class's changing report, validation
 * through StructuralObject.SetValidValue, the changed report, then the partial Changed hook.
 * Strings marked non-nullable reject null in that validation, and Transience and GatewayId are the
 * only properties that accept null. The class attributes register it in the Proxy.Data.Model
 * namespace and mark it for DataContract and binary serialization.
 */
namespace Proxy.Data {
    using System;
    using System.Data.EntityClient;
    using System.Data.Objects;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmComplexTypeAttribute(NamespaceName="Proxy.Data.Model", Name="UserSessionView")]
    [DataContractAttribute(IsReference=true)]
    [Serializable()]
    public partial class UserSessionView : ComplexObject {
        /// <summary>
        /// Create a new UserSessionView object.
        /// </summary>
        /// <param name="sessionId">Initial value of the SessionId property.</param>
        /// <param name="workstationId">Initial value of the WorkstationId property.</param>
        /// <param name="hostKey">Initial value of the HostKey property.</param>
        /// <param name="stationName">Initial value of the StationName property.</param>
        /// <param name="groupStationName">Initial value of the GroupStationName property.</param>
        /// <param name="ipAddress">Initial value of the IpAddress property.</param>
        /// <param name="workstationUser">Initial value of the WorkstationUser property.</param>
        /// <param name="startedBy">Initial value of the StartedBy property.</param>
        /// <param name="startedByAuthority">Initial value of the StartedByAuthority property.</param>
        /// <param name="startTime">Initial value of the StartTime property.</param>
        /// <param name="recordingFile">Initial value of the RecordingFile property.</param>
        /// <param name="duration">Initial value of the Duration property.</param>
        /// <param name="sizeBytes">Initial value of the SizeBytes property.</param>
        /// <param name="extensionTag">Initial value of the ExtensionTag property.</param>
        /// <param name="fileTypeVersion">Initial value of the FileTypeVersion property.</param>
        /// <param name="machineName">Initial value of the MachineName property.</param>
        /// <param name="maxExtentsHeight">Initial value of the MaxExtentsHeight property.</param>
        /// <param name="maxExtentsWidth">Initial value of the MaxExtentsWidth property.</param>
        /// <param name="displayMode">Initial value of the DisplayMode property.</param>
        /// <param name="sessionMaxAccess">Initial value of the SessionMaxAccess property.</param>
        /// <param name="totalCount">Initial value of the TotalCount property.</param>
        /// <param name="tenant">Initial value of the Tenant property.</param>
        public static UserSessionView CreateUserSessionView(global::System.Guid sessionId, global::System.Guid workstationId, global::System.String hostKey, global::System.String stationName, global::System.String groupStationName, global::System.String ipAddress, global::System.String workstationUser, global::System.String startedBy, global::System.String startedByAuthority, global::System.DateTime startTime, global::System.String recordingFile, global::System.Decimal duration, global::System.Int64 sizeBytes, global::System.String extensionTag, global::System.Int64 fileTypeVersion, global::System.String machineName, global::System.Int32 maxExtentsHeight, global::System.Int32 maxExtentsWidth, global::System.Int32 displayMode, global::System.Int32 sessionMaxAccess, global::System.Int32 totalCount, global::System.String tenant) {
            // Starts from the parameterless constructor, so every field holds its default
            // (Guid.Empty, null or zero) until the assignments below replace it.
            UserSessionView userSessionView = new UserSessionView();
            // Each assignment goes through the property setter rather than the field, so the
            // factory runs the same hooks, change reports and null checks as any later caller, in
            // the order the assignments are written.
            userSessionView.SessionId = sessionId;
            userSessionView.WorkstationId = workstationId;
            // HostKey is the first string set; a null here, or in any later non-nullable string
            // argument, throws from SetValidValue and the half-filled object is never returned.
            userSessionView.HostKey = hostKey;
            userSessionView.StationName = stationName;
            userSessionView.GroupStationName = groupStationName;
            userSessionView.IpAddress = ipAddress;
            userSessionView.WorkstationUser = workstationUser;
            userSessionView.StartedBy = startedBy;
            userSessionView.StartedByAuthority = startedByAuthority;
            // StartTime and the numeric arguments are value types, so no null check applies to
            // them and this factory adds no range check of its own.
            userSessionView.StartTime = startTime;
            userSessionView.RecordingFile = recordingFile;
            // Duration is decimal, and SizeBytes and FileTypeVersion are Int64, so each argument
            // is stored in a field of its own type with no conversion.
            userSessionView.Duration = duration;
            userSessionView.SizeBytes = sizeBytes;
            userSessionView.ExtensionTag = extensionTag;
            userSessionView.FileTypeVersion = fileTypeVersion;
            userSessionView.MachineName = machineName;
            // Height is assigned before width, so during the factory a Changed hook on height
            // cannot rely on width already holding the new argument.
            userSessionView.MaxExtentsHeight = maxExtentsHeight;
            userSessionView.MaxExtentsWidth = maxExtentsWidth;
            userSessionView.DisplayMode = displayMode;
            userSessionView.SessionMaxAccess = sessionMaxAccess;
            userSessionView.TotalCount = totalCount;
            // Tenant is the last assignment; once it returns, all 22 arguments are stored.
            userSessionView.Tenant = tenant;
            // Transience and GatewayId take no parameter, so a freshly created object leaves both
            // at null.
            return userSessionView;
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid SessionId {
            // Getters read the backing field directly and raise no notifications, unlike the
            // setter below.
            get {
                return _SessionId;
            }
            set {
                // The Changing hook runs first and receives the incoming value while _SessionId
                // still holds the old one, so an implementation can compare both.
                this.OnSessionIdChanging(value);
                // The strings passed to the change reports and to SetValidValue must match the
                // property name, so renaming the property means updating these literals too.
                this.ReportPropertyChanging("SessionId");
                // The Guid overload has no null to reject, so Guid.Empty is stored like any other
                // value.
                _SessionId = StructuralObject.SetValidValue(value, "SessionId");
                // The changed report fires only after the field holds the new value, so listeners
                // reading SessionId see the update.
                this.ReportPropertyChanged("SessionId");
                // The Changed hook runs last, after the field and the changed report, so it sees
                // the new value in place.
                this.OnSessionIdChanged();
            }
        }
        /// <summary>
        /// Holds Guid.Empty until the factory or a caller assigns it.
        /// </summary>
        private global::System.Guid _SessionId;
        /// <summary>
        /// Calls to a partial hook with no implementing declaration in another part of the class do
        /// nothing; adding one lets that part react to every set, including those made by the
        /// factory.
        /// </summary>
        partial void OnSessionIdChanging(global::System.Guid value);
        partial void OnSessionIdChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid WorkstationId {
            get {
                return _WorkstationId;
            }
            set {
                // Same order as SessionId: hook, report, validate, store, report, hook.
                this.OnWorkstationIdChanging(value);
                this.ReportPropertyChanging("WorkstationId");
                _WorkstationId = StructuralObject.SetValidValue(value, "WorkstationId");
                this.ReportPropertyChanged("WorkstationId");
                this.OnWorkstationIdChanged();
            }
        }
        /// <summary>
        /// Guid.Empty by default; IsNullable=false on the property means the model expects a value,
        /// but nothing here rejects Guid.Empty.
        /// </summary>
        private global::System.Guid _WorkstationId;
        partial void OnWorkstationIdChanging(global::System.Guid value);
        partial void OnWorkstationIdChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String HostKey {
            get {
                return _HostKey;
            }
            set {
                this.OnHostKeyChanging(value);
                // This report fires before validation, so if the next line throws on null, the
                // Changing report and hook have already run while _HostKey keeps its old value and
                // no Changed report follows.
                this.ReportPropertyChanging("HostKey");
                // The false argument marks the value as non-nullable: null throws a
                // ConstraintException, while an empty string passes and is stored.
                _HostKey = StructuralObject.SetValidValue(value, false, "HostKey");
                this.ReportPropertyChanged("HostKey");
                this.OnHostKeyChanged();
            }
        }
        /// <summary>
        /// Null until set, so an object built with new rather than the factory can hold null here
        /// despite the non-nullable mapping, because the check lives only in the setter.
        /// </summary>
        private global::System.String _HostKey;
        partial void OnHostKeyChanging(global::System.String value);
        partial void OnHostKeyChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String StationName {
            get {
                return _StationName;
            }
            set {
                this.OnStationNameChanging(value);
                this.ReportPropertyChanging("StationName");
                // Same non-null rule as HostKey; only null is rejected, not empty or whitespace
                // text.
                _StationName = StructuralObject.SetValidValue(value, false, "StationName");
                this.ReportPropertyChanged("StationName");
                this.OnStationNameChanged();
            }
        }
        /// <summary>
        /// Null until set; the factory fills it fourth, after the two Guids and HostKey.
        /// </summary>
        private global::System.String _StationName;
        partial void OnStationNameChanging(global::System.String value);
        partial void OnStationNameChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> Transience {
            get {
                // Returns null when no value has been set, since the factory does not touch this
                // property.
                return _Transience;
            }
            set {
                // The hook receives the nullable value itself, so implementations must handle a
                // missing value.
                this.OnTransienceChanging(value);
                this.ReportPropertyChanging("Transience");
                // The nullable-int overload lets null through, matching IsNullable=true on this
                // property.
                _Transience = StructuralObject.SetValidValue(value, "Transience");
                this.ReportPropertyChanged("Transience");
                this.OnTransienceChanged();
            }
        }
        /// <summary>
        /// One of two nullable fields; nothing in this class gives it a value other than a caller's
        /// assignment.
        /// </summary>
        private Nullable<global::System.Int32> _Transience;
        partial void OnTransienceChanging(Nullable<global::System.Int32> value);
        partial void OnTransienceChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String GroupStationName {
            get {
                return _GroupStationName;
            }
            set {
                this.OnGroupStationNameChanging(value);
                this.ReportPropertyChanging("GroupStationName");
                // Null is rejected as for the other non-nullable strings.
                _GroupStationName = StructuralObject.SetValidValue(value, false, "GroupStationName");
                this.ReportPropertyChanged("GroupStationName");
                this.OnGroupStationNameChanged();
            }
        }
        /// <summary>
        /// Default null; CreateUserSessionView sets it right after StationName.
        /// </summary>
        private global::System.String _GroupStationName;
        partial void OnGroupStationNameChanging(global::System.String value);
        partial void OnGroupStationNameChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String IpAddress {
            get {
                return _IpAddress;
            }
            set {
                this.OnIpAddressChanging(value);
                this.ReportPropertyChanging("IpAddress");
                // Only null is checked; any non-null text is stored, with no address format check
                // in this setter.
                _IpAddress = StructuralObject.SetValidValue(value, false, "IpAddress");
                this.ReportPropertyChanged("IpAddress");
                this.OnIpAddressChanged();
            }
        }
        /// <summary>
        /// Null until set; no parsing into an address type happens in this class.
        /// </summary>
        private global::System.String _IpAddress;
        partial void OnIpAddressChanging(global::System.String value);
        partial void OnIpAddressChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String WorkstationUser {
            get {
                return _WorkstationUser;
            }
            set {
                this.OnWorkstationUserChanging(value);
                this.ReportPropertyChanging("WorkstationUser");
                // Null throws before _WorkstationUser changes; empty text is stored as is.
                _WorkstationUser = StructuralObject.SetValidValue(value, false, "WorkstationUser");
                this.ReportPropertyChanged("WorkstationUser");
                this.OnWorkstationUserChanged();
            }
        }
        private global::System.String _WorkstationUser;
        partial void OnWorkstationUserChanging(global::System.String value);
        partial void OnWorkstationUserChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> GatewayId {
            get {
                return _GatewayId;
            }
            set {
                // A null value reaches the Changing hook as a Nullable<Guid> with no value.
                this.OnGatewayIdChanging(value);
                // The changing report fires for null as well, since nothing before it checks the
                // value.
                this.ReportPropertyChanging("GatewayId");
                // Nullable Guid, so null and Guid.Empty are distinct values here, and both pass
                // SetValidValue.
                _GatewayId = StructuralObject.SetValidValue(value, "GatewayId");
                this.ReportPropertyChanged("GatewayId");
                this.OnGatewayIdChanged();
            }
        }
        /// <summary>
        /// Starts null and stays null after CreateUserSessionView.
        /// </summary>
        private Nullable<global::System.Guid> _GatewayId;
        partial void OnGatewayIdChanging(Nullable<global::System.Guid> value);
        partial void OnGatewayIdChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String StartedBy {
            get {
                return _StartedBy;
            }
            set {
                this.OnStartedByChanging(value);
                this.ReportPropertyChanging("StartedBy");
                // StartedBy rejects null like the other non-nullable strings.
                _StartedBy = StructuralObject.SetValidValue(value, false, "StartedBy");
                this.ReportPropertyChanged("StartedBy");
                this.OnStartedByChanged();
            }
        }
        /// <summary>
        /// Null until set; the factory supplies it right after WorkstationUser.
        /// </summary>
        private global::System.String _StartedBy;
        partial void OnStartedByChanging(global::System.String value);
        partial void OnStartedByChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String StartedByAuthority {
            get {
                return _StartedByAuthority;
            }
            set {
                this.OnStartedByAuthorityChanging(value);
                this.ReportPropertyChanging("StartedByAuthority");
                // Null throws ConstraintException; the Changing report above has already been
                // raised by then.
                _StartedByAuthority = StructuralObject.SetValidValue(value, false, "StartedByAuthority");
                this.ReportPropertyChanged("StartedByAuthority");
                this.OnStartedByAuthorityChanged();
            }
        }
        private global::System.String _StartedByAuthority;
        partial void OnStartedByAuthorityChanging(global::System.String value);
        partial void OnStartedByAuthorityChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime StartTime {
            get {
                return _StartTime;
            }
            set {
                this.OnStartTimeChanging(value);
                this.ReportPropertyChanging("StartTime");
                // DateTime is a value type, so this overload has no null to reject.
                _StartTime = StructuralObject.SetValidValue(value, "StartTime");
                this.ReportPropertyChanged("StartTime");
                this.OnStartTimeChanged();
            }
        }
        /// <summary>
        /// Holds DateTime.MinValue, the default, until assigned.
        /// </summary>
        private global::System.DateTime _StartTime;
        partial void OnStartTimeChanging(global::System.DateTime value);
        partial void OnStartTimeChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String RecordingFile {
            get {
                // Returns whatever text was last stored, which is never null once the setter or
                // factory has run.
                return _RecordingFile;
            }
            set {
                this.OnRecordingFileChanging(value);
                this.ReportPropertyChanging("RecordingFile");
                // Any non-null string is accepted; the setter does not check that it names an
                // existing file.
                _RecordingFile = StructuralObject.SetValidValue(value, false, "RecordingFile");
                this.ReportPropertyChanged("RecordingFile");
                this.OnRecordingFileChanged();
            }
        }
        private global::System.String _RecordingFile;
        partial void OnRecordingFileChanging(global::System.String value);
        partial void OnRecordingFileChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Decimal Duration {
            get {
                // Returns the stored decimal as is; neither accessor rounds it.
                return _Duration;
            }
            set {
                this.OnDurationChanging(value);
                this.ReportPropertyChanging("Duration");
                // The decimal overload has no range check, so zero or negative values are stored
                // as given.
                _Duration = StructuralObject.SetValidValue(value, "Duration");
                this.ReportPropertyChanged("Duration");
                this.OnDurationChanged();
            }
        }
        /// <summary>
        /// Default zero until assigned.
        /// </summary>
        private global::System.Decimal _Duration;
        partial void OnDurationChanging(global::System.Decimal value);
        partial void OnDurationChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 SizeBytes {
            get {
                return _SizeBytes;
            }
            set {
                this.OnSizeBytesChanging(value);
                this.ReportPropertyChanging("SizeBytes");
                // Int64 value stored without a range check; zero and negative values pass.
                _SizeBytes = StructuralObject.SetValidValue(value, "SizeBytes");
                this.ReportPropertyChanged("SizeBytes");
                this.OnSizeBytesChanged();
            }
        }
        private global::System.Int64 _SizeBytes;
        partial void OnSizeBytesChanging(global::System.Int64 value);
        partial void OnSizeBytesChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String ExtensionTag {
            get {
                return _ExtensionTag;
            }
            set {
                this.OnExtensionTagChanging(value);
                this.ReportPropertyChanging("ExtensionTag");
                // Only null is rejected before _ExtensionTag is replaced.
                _ExtensionTag = StructuralObject.SetValidValue(value, false, "ExtensionTag");
                this.ReportPropertyChanged("ExtensionTag");
                this.OnExtensionTagChanged();
            }
        }
        /// <summary>
        /// Null until set; after any successful set it holds non-null text.
        /// </summary>
        private global::System.String _ExtensionTag;
        partial void OnExtensionTagChanging(global::System.String value);
        partial void OnExtensionTagChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 FileTypeVersion {
            get {
                return _FileTypeVersion;
            }
            set {
                this.OnFileTypeVersionChanging(value);
                this.ReportPropertyChanging("FileTypeVersion");
                // Same as SizeBytes: any Int64 passes validation.
                _FileTypeVersion = StructuralObject.SetValidValue(value, "FileTypeVersion");
                this.ReportPropertyChanged("FileTypeVersion");
                this.OnFileTypeVersionChanged();
            }
        }
        private global::System.Int64 _FileTypeVersion;
        partial void OnFileTypeVersionChanging(global::System.Int64 value);
        partial void OnFileTypeVersionChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String MachineName {
            get {
                return _MachineName;
            }
            set {
                this.OnMachineNameChanging(value);
                this.ReportPropertyChanging("MachineName");
                // Null throws; any other text, including empty, replaces _MachineName.
                _MachineName = StructuralObject.SetValidValue(value, false, "MachineName");
                this.ReportPropertyChanged("MachineName");
                this.OnMachineNameChanged();
            }
        }
        /// <summary>
        /// Null until set; the factory fills it right after FileTypeVersion.
        /// </summary>
        private global::System.String _MachineName;
        partial void OnMachineNameChanging(global::System.String value);
        partial void OnMachineNameChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 MaxExtentsHeight {
            get {
                return _MaxExtentsHeight;
            }
            set {
                this.OnMaxExtentsHeightChanging(value);
                this.ReportPropertyChanging("MaxExtentsHeight");
                // Any Int32, including zero or negative, is stored; nothing here ties it to
                // MaxExtentsWidth.
                _MaxExtentsHeight = StructuralObject.SetValidValue(value, "MaxExtentsHeight");
                this.ReportPropertyChanged("MaxExtentsHeight");
                this.OnMaxExtentsHeightChanged();
            }
        }
        private global::System.Int32 _MaxExtentsHeight;
        partial void OnMaxExtentsHeightChanging(global::System.Int32 value);
        partial void OnMaxExtentsHeightChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 MaxExtentsWidth {
            get {
                return _MaxExtentsWidth;
            }
            set {
                this.OnMaxExtentsWidthChanging(value);
                this.ReportPropertyChanging("MaxExtentsWidth");
                // Set independently of MaxExtentsHeight; the factory assigns height first, then
                // width.
                _MaxExtentsWidth = StructuralObject.SetValidValue(value, "MaxExtentsWidth");
                this.ReportPropertyChanged("MaxExtentsWidth");
                this.OnMaxExtentsWidthChanged();
            }
        }
        /// <summary>
        /// Zero until assigned; the factory sets it right after MaxExtentsHeight.
        /// </summary>
        private global::System.Int32 _MaxExtentsWidth;
        partial void OnMaxExtentsWidthChanging(global::System.Int32 value);
        partial void OnMaxExtentsWidthChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 DisplayMode {
            get {
                return _DisplayMode;
            }
            set {
                this.OnDisplayModeChanging(value);
                this.ReportPropertyChanging("DisplayMode");
                // Stored as a plain Int32; this class maps it to no named set of values.
                _DisplayMode = StructuralObject.SetValidValue(value, "DisplayMode");
                this.ReportPropertyChanged("DisplayMode");
                this.OnDisplayModeChanged();
            }
        }
        /// <summary>
        /// Zero until assigned; zero is stored like any other value.
        /// </summary>
        private global::System.Int32 _DisplayMode;
        partial void OnDisplayModeChanging(global::System.Int32 value);
        partial void OnDisplayModeChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 SessionMaxAccess {
            get {
                return _SessionMaxAccess;
            }
            set {
                this.OnSessionMaxAccessChanging(value);
                this.ReportPropertyChanging("SessionMaxAccess");
                // Plain Int32 with no range check in this setter.
                _SessionMaxAccess = StructuralObject.SetValidValue(value, "SessionMaxAccess");
                this.ReportPropertyChanged("SessionMaxAccess");
                this.OnSessionMaxAccessChanged();
            }
        }
        private global::System.Int32 _SessionMaxAccess;
        partial void OnSessionMaxAccessChanging(global::System.Int32 value);
        partial void OnSessionMaxAccessChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 TotalCount {
            get {
                return _TotalCount;
            }
            set {
                this.OnTotalCountChanging(value);
                this.ReportPropertyChanging("TotalCount");
                // Any Int32 is stored; this class does not compute TotalCount from other
                // properties.
                _TotalCount = StructuralObject.SetValidValue(value, "TotalCount");
                this.ReportPropertyChanged("TotalCount");
                this.OnTotalCountChanged();
            }
        }
        /// <summary>
        /// Default zero until assigned by the factory or a caller.
        /// </summary>
        private global::System.Int32 _TotalCount;
        partial void OnTotalCountChanging(global::System.Int32 value);
        partial void OnTotalCountChanged();
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Tenant {
            // Returns null only if Tenant has never been assigned, since the setter rejects null.
            get {
                return _Tenant;
            }
            set {
                this.OnTenantChanging(value);
                // Raised before validation, so a rejected null still produces this Changing
                // report.
                this.ReportPropertyChanging("Tenant");
                // The last non-nullable string; null throws ConstraintException before _Tenant
                // changes.
                _Tenant = StructuralObject.SetValidValue(value, false, "Tenant");
                this.ReportPropertyChanged("Tenant");
                this.OnTenantChanged();
            }
        }
        /// <summary>
        /// Null until set, like the other string fields, so the non-null rule holds only for values
        /// that passed through the setter.
        /// </summary>
        private global::System.String _Tenant;
        partial void OnTenantChanging(global::System.String value);
        /// <summary>
        /// The Changed hook, if implemented, runs only after a value passes validation and is
        /// stored.
        /// </summary>
        partial void OnTenantChanged();
    }
}
