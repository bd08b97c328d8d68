using System.CodeDom.Compiler;
using System.Diagnostics;
using Google.Protobuf;

namespace Phd;

// Message sent when a client application disconnects.
[DebuggerDisplay("{ToString(),nq}")]
public sealed class ClientApplicationDisconnectedMessage : IMessage<ClientApplicationDisconnectedMessage>, IBufferMessage
{
    private UnknownFieldSet _unknownFields;

    // Field number 1: AppType
    public const int AppTypeFieldNumber = 1;
    private gRPCHostApplicationType appType_;
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public gRPCHostApplicationType AppType
    {
        get => appType_;
        set => appType_ = value;
    }

    // Field number 2: AuthenticatedName
    public const int AuthenticatedNameFieldNumber = 2;
    private string authenticatedName_ = "";
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public string AuthenticatedName
    {
        get => authenticatedName_;
        set => authenticatedName_ =
            ProtoPreconditions.CheckNotNull(value, "value");
    }

    // Field number 3: Address
    public const int AddressFieldNumber = 3;
    private string address_ = "";
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public string Address
    {
        get => address_;
        set => address_ =
            ProtoPreconditions.CheckNotNull(value, "value");
    }

    // Field number 4: ProcessId
    public const int ProcessIdFieldNumber = 4;
    private ByteString processId_ = ByteString.Empty;
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public ByteString ProcessId
    {
        get => processId_;
        set => processId_ =
            ProtoPreconditions.CheckNotNull(value, "value");
    }

    // Field number 5: DisplayName
    public const int DisplayNameFieldNumber = 5;
    private string displayName_ = "";
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public string DisplayName
    {
        get => displayName_;
        set => displayName_ =
            ProtoPreconditions.CheckNotNull(value, "value");
    }

    /// <summary>
    /// Google.Protobuf.MessageParser is used for message parsing.
    /// </summary>
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static MessageParser<ClientApplicationDisconnectedMessage> Parser =>
        _parser;

    /// <summary>Descriptor for Protobuf message ClientApplicationDisconnectedMessage.</summary>
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static Google.Protobuf.Reflection.MessageDescriptor Descriptor =>
        PhdReflection.Descriptor.MessageTypes[22];

    /// <inheritdoc/>
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    Google.Protobuf.Reflection.MessageDescriptor IMessage.Descriptor => Descriptor;

    /// <summary>
    /// Default constructor for Protobuf declarative class instanciation.
    /// </summary>
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public ClientApplicationDisconnectedMessage()
    {
    }

    /// <summary>
    /// Copy constructor for Protobuf declarative class instanciation.
    /// </summary>
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public ClientApplicationDisconnectedMessage(ClientApplicationDisconnectedMessage other) : this()
    {
        appType_ = other.appType_;
        authenticatedName_ = other.authenticatedName_;
        address_ = other.address_;
        processId_ = other.processId_;
        displayName_ = other.displayName_;
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    /// <inheritdoc />
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public ClientApplicationDisconnectedMessage Clone()
    {
        return new ClientApplicationDisconnectedMessage(this);
    }

    /// <inheritdoc />
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override bool Equals(object other)
    {
        return Equals(other as ClientApplicationDisconnectedMessage);
    }

    /// <inheritdoc />
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public bool Equals(ClientApplicationDisconnectedMessage other)
    {
        if (other == null)
        {
            return false;
        }

        if (ReferenceEquals(other, this))
        {
            return true;
        }

        if (AppType != other.AppType)
        {
            return false;
        }

        if (AuthenticatedName != other.AuthenticatedName)
        {
            return false;
        }

        if (Address != other.Address)
        {
            return false;
        }

        if (ProcessId != other.ProcessId)
        {
            return false;
        }

        if (DisplayName != other.DisplayName)
        {
            return false;
        }

        return Equals(_unknownFields, other._unknownFields);
    }

    /// <inheritdoc />
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        int hash = 1;
        if (AppType != 0)
        {
            hash ^= AppType.GetHashCode();
        }

        if (AuthenticatedName.Length != 0)
        {
            hash ^= AuthenticatedName.GetHashCode();
        }

        if (Address.Length != 0)
        {
            hash ^= Address.GetHashCode();
        }

        if (ProcessId.Length != 0)
        {
            hash ^= ProcessId.GetHashCode();
        }

        if (DisplayName.Length != 0)
        {
            hash ^= DisplayName.GetHashCode();
        }

        if (_unknownFields != null)
        {
            hash ^= _unknownFields.GetHashCode();
        }

        return hash;
    }

    /// <inheritdoc />
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override string ToString()
    {
        return JsonFormatter.ToDiagnosticString(this);
    }

    /// <inheritdoc />
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void WriteTo(CodedOutputStream output)
    {
        output.WriteRawMessage(this);
    }

    /// <inheritdoc />
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        if (AppType != 0)
        {
            output.WriteRawTag(8);
            output.WriteEnum((int)AppType);
        }

        if (AuthenticatedName.Length != 0)
        {
            output.WriteRawTag(18);
            output.WriteString(AuthenticatedName);
        }

        if (Address.Length != 0)
        {
            output.WriteRawTag(26);
            output.WriteString(Address);
        }

        if (ProcessId.Length != 0)
        {
            output.WriteRawTag(34);
            output.WriteBytes(ProcessId);
        }

        if (DisplayName.Length != 0)
        {
            output.WriteRawTag(42);
            output.WriteString(DisplayName);
        }

        if (_unknownFields != null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    /// <inheritdoc />
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        int size = 0;
        if (AppType != 0)
        {
            size += 1 + CodedOutputStream.ComputeEnumSize((int)AppType);
        }

        if (AuthenticatedName.Length != 0)
        {
            size += 1 + CodedOutputStream.ComputeStringSize(AuthenticatedName);
        }

        if (Address.Length != 0)
        {
            size += 1 + CodedOutputStream.ComputeStringSize(Address);
        }

        if (ProcessId.Length != 0)
        {
            size += 1 + CodedOutputStream.ComputeBytesSize(ProcessId);
        }

        if (DisplayName.Length != 0)
        {
            size += 1 + CodedOutputStream.ComputeStringSize(DisplayName);
        }

        if (_unknownFields != null)
        {
            size += _unknownFields.CalculateSize();
        }

        return size;
    }

    /// <inheritdoc />
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void MergeFrom(ClientApplicationDisconnectedMessage other)
    {
        if (other == null)
        {
            return;
        }

        if (other.AppType != 0)
        {
            AppType = other.AppType;
        }

        if (other.AuthenticatedName.Length != 0)
        {
            AuthenticatedName = other.AuthenticatedName;
        }

        if (other.Address.Length != 0)
        {
            Address = other.Address;
        }

        if (other.ProcessId.Length != 0)
        {
            ProcessId = other.ProcessId;
        }

        if (other.DisplayName.Length != 0)
        {
            DisplayName = other.DisplayName;
        }

        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    /// <inheritdoc />
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void MergeFrom(CodedInputStream input)
    {
        input.ReadRawMessage(this);
    }

    /// <inheritdoc />
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0)
        {
            if ((tag & 7) == 4)
            {
                // Abort on any end group tag.
                return;
            }

            switch (tag)
            {
                case 8:
                    AppType = (gRPCHostApplicationType)input.ReadEnum();
                    break;
                case 18:
                    AuthenticatedName = input.ReadString();
                    break;
                case 26:
                    Address = input.ReadString();
                    break;
                case 34:
                    ProcessId = input.ReadBytes();
                    break;
                case 42:
                    DisplayName = input.ReadString();
                    break;
                default:
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
            }
        }
    }

    /// <summary>Backing field for Parser</summary>
    private static readonly MessageParser<ClientApplicationDisconnectedMessage> _parser =
        new MessageParser<ClientApplicationDisconnectedMessage>(() => new ClientApplicationDisconnectedMessage());
}

// Message sent when settings change.
[DebuggerDisplay("{ToString(),nq}")]
public sealed class SettingsChangedMessage : IMessage<SettingsChangedMessage>, IBufferMessage
{
    private UnknownFieldSet _unknownFields;

    // Field number 1: DispID
    public const int DispIDFieldNumber = 1;
    private int dispID_;
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public int DispID
    {
        get => dispID_;
        set => dispID_ = value;
    }

    /// <summary>
    /// Google.Protobuf.MessageParser is used for message parsing.
    /// </summary>
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static MessageParser<SettingsChangedMessage> Parser =>
        _parser;

    /// <summary>Descriptor for Protobuf message SettingsChangedMessage.</summary>
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static Google.Protobuf.Reflection.MessageDescriptor Descriptor =>
        PhdReflection.Descriptor.MessageTypes[23];

    /// <inheritdoc/>
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    Google.Protobuf.Reflection.MessageDescriptor IMessage.Descriptor => Descriptor;

    /// <summary>
    /// Default constructor for Protobuf declarative class instanciation.
    /// </summary>
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public SettingsChangedMessage()
    {
    }

    /// <summary>
    /// Copy constructor for Protobuf declarative class instanciation.
    /// </summary>
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public SettingsChangedMessage(SettingsChangedMessage other) : this()
    {
        dispID_ = other.dispID_;
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    /// <inheritdoc />
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public SettingsChangedMessage Clone()
    {
        return new SettingsChangedMessage(this);
    }

    /// <inheritdoc />
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override bool Equals(object other)
    {
        return Equals(other as SettingsChangedMessage);
    }

    /// <inheritdoc />
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public bool Equals(SettingsChangedMessage other)
    {
        if (other == null)
        {
            return false;
        }

        if (ReferenceEquals(other, this))
        {
            return true;
        }

        if (DispID != other.DispID)
        {
            return false;
        }

        return Equals(_unknownFields, other._unknownFields);
    }

    /// <inheritdoc />
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        int hash = 1;
        if (DispID != 0)
        {
            hash ^= DispID.GetHashCode();
        }

        if (_unknownFields != null)
        {
            hash ^= _unknownFields.GetHashCode();
        }

        return hash;
    }

    /// <inheritdoc />
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override string ToString()
    {
        return JsonFormatter.ToDiagnosticString(this);
    }

    /// <inheritdoc />
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void WriteTo(CodedOutputStream output)
    {
        output.WriteRawMessage(this);
    }

    /// <inheritdoc />
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        if (DispID != 0)
        {
            output.WriteRawTag(8);
            output.WriteInt32(DispID);
        }

        if (_unknownFields != null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    /// <inheritdoc />
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        int size = 0;
        if (DispID != 0)
        {
            size += 1 + CodedOutputStream.ComputeInt32Size(DispID);
        }

        if (_unknownFields != null)
        {
            size += _unknownFields.CalculateSize();
        }

        return size;
    }

    /// <inheritdoc />
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void MergeFrom(SettingsChangedMessage other)
    {
        if (other == null)
        {
            return;
        }

        if (other.DispID != 0)
        {
            DispID = other.DispID;
        }

        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    /// <inheritdoc />
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void MergeFrom(CodedInputStream input)
    {
        input.ReadRawMessage(this);
    }

    /// <inheritdoc />
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0)
        {
            if ((tag & 7) == 4)
            {
                // Abort on any end group tag.
                return;
            }

            switch (tag)
            {
                case 8:
                    DispID = input.ReadInt32();
                    break;
                default:
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
            }
        }
    }

    /// <summary>Backing field for Parser</summary>
    private static readonly MessageParser<SettingsChangedMessage> _parser =
        new MessageParser<SettingsChangedMessage>(() => new SettingsChangedMessage());
}

// Message sent to provide host platform information.
[DebuggerDisplay("{ToString(),nq}")]
public sealed class PlatformInfoMessage : IMessage<PlatformInfoMessage>, IBufferMessage
{
    private UnknownFieldSet _unknownFields;

    // Field number 1: OSVersion
    public const int OSVersionFieldNumber = 1;
    private string oSVersion_ = "";
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public string OSVersion
    {
        get => oSVersion_;
        set => oSVersion_ =
            ProtoPreconditions.CheckNotNull(value, "value");
    }

    // Field number 2: HostVerMajor
    public const int HostVerMajorFieldNumber = 2;
    private int hostVerMajor_;
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public int HostVerMajor
    {
        get => hostVerMajor_;
        set => hostVerMajor_ = value;
    }

    // Field number 3: HostVerMinor
    public const int HostVerMinorFieldNumber = 3;
    private int hostVerMinor_;
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public int HostVerMinor
    {
        get => hostVerMinor_;
        set => hostVerMinor_ = value;
    }

    // Field number 4: HostVerBuild
    public const int HostVerBuildFieldNumber = 4;
    private int hostVerBuild_;
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public int HostVerBuild
    {
        get => hostVerBuild_;
        set => hostVerBuild_ = value;
    }

    /// <summary>
    /// Google.Protobuf.MessageParser is used for message parsing.
    /// </summary>
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static MessageParser<PlatformInfoMessage> Parser =>
        _parser;

    /// <summary>Descriptor for Protobuf message PlatformInfoMessage.</summary>
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static Google.Protobuf.Reflection.MessageDescriptor Descriptor =>
        PhdReflection.Descriptor.MessageTypes[24];

    /// <inheritdoc/>
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    Google.Protobuf.Reflection.MessageDescriptor IMessage.Descriptor => Descriptor;

    /// <summary>
    /// Default constructor for Protobuf declarative class instanciation.
    /// </summary>
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public PlatformInfoMessage()
    {
    }

    /// <summary>
    /// Copy constructor for Protobuf declarative class instanciation.
    /// </summary>
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public PlatformInfoMessage(PlatformInfoMessage other) : this()
    {
        oSVersion_ = other.oSVersion_;
        hostVerMajor_ = other.hostVerMajor_;
        hostVerMinor_ = other.hostVerMinor_;
        hostVerBuild_ = other.hostVerBuild_;
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    /// <inheritdoc />
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public PlatformInfoMessage Clone()
    {
        return new PlatformInfoMessage(this);
    }

    /// <inheritdoc />
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override bool Equals(object other)
    {
        return Equals(other as PlatformInfoMessage);
    }

    /// <inheritdoc />
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public bool Equals(PlatformInfoMessage other)
    {
        if (other == null)
        {
            return false;
        }

        if (ReferenceEquals(other, this))
        {
            return true;
        }

        if (OSVersion != other.OSVersion)
        {
            return false;
        }

        if (HostVerMajor != other.HostVerMajor)
        {
            return false;
        }

        if (HostVerMinor != other.HostVerMinor)
        {
            return false;
        }

        if (HostVerBuild != other.HostVerBuild)
        {
            return false;
        }

        return Equals(_unknownFields, other._unknownFields);
    }

    /// <inheritdoc />
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        int hash = 1;
        if (OSVersion.Length != 0)
        {
            hash ^= OSVersion.GetHashCode();
        }

        if (HostVerMajor != 0)
        {
            hash ^= HostVerMajor.GetHashCode();
        }

        if (HostVerMinor != 0)
        {
            hash ^= HostVerMinor.GetHashCode();
        }

        if (HostVerBuild != 0)
        {
            hash ^= HostVerBuild.GetHashCode();
        }

        if (_unknownFields != null)
        {
            hash ^= _unknownFields.GetHashCode();
        }

        return hash;
    }

    /// <inheritdoc />
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override string ToString()
    {
        return JsonFormatter.ToDiagnosticString(this);
    }

    /// <inheritdoc />
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void WriteTo(CodedOutputStream output)
    {
        output.WriteRawMessage(this);
    }

    /// <inheritdoc />
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        if (OSVersion.Length != 0)
        {
            output.WriteRawTag(10);
            output.WriteString(OSVersion);
        }

        if (HostVerMajor != 0)
        {
            output.WriteRawTag(16);
            output.WriteInt32(HostVerMajor);
        }

        if (HostVerMinor != 0)
        {
            output.WriteRawTag(24);
            output.WriteInt32(HostVerMinor);
        }

        if (HostVerBuild != 0)
        {
            output.WriteRawTag(32);
            output.WriteInt32(HostVerBuild);
        }

        if (_unknownFields != null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    /// <inheritdoc />
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        int size = 0;
        if (OSVersion.Length != 0)
        {
            size += 1 + CodedOutputStream.ComputeStringSize(OSVersion);
        }

        if (HostVerMajor != 0)
        {
            size += 1 + CodedOutputStream.ComputeInt32Size(HostVerMajor);
        }

        if (HostVerMinor != 0)
        {
            size += 1 + CodedOutputStream.ComputeInt32Size(HostVerMinor);
        }

        if (HostVerBuild != 0)
        {
            size += 1 + CodedOutputStream.ComputeInt32Size(HostVerBuild);
        }

        if (_unknownFields != null)
        {
            size += _unknownFields.CalculateSize();
        }

        return size;
    }

    /// <inheritdoc />
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void MergeFrom(PlatformInfoMessage other)
    {
        if (other == null)
        {
            return;
        }

        if (other.OSVersion.Length != 0)
        {
            OSVersion = other.OSVersion;
        }

        if (other.HostVerMajor != 0)
        {
            HostVerMajor = other.HostVerMajor;
        }

        if (other.HostVerMinor != 0)
        {
            HostVerMinor = other.HostVerMinor;
        }

        if (other.HostVerBuild != 0)
        {
            HostVerBuild = other.HostVerBuild;
        }

        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    /// <inheritdoc />
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void MergeFrom(CodedInputStream input)
    {
        input.ReadRawMessage(this);
    }

    /// <inheritdoc />
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0)
        {
            if ((tag & 7) == 4)
            {
                // Abort on any end group tag.
                return;
            }

            switch (tag)
            {
                case 10:
                    OSVersion = input.ReadString();
                    break;
                case 16:
                    HostVerMajor = input.ReadInt32();
                    break;
                case 24:
                    HostVerMinor = input.ReadInt32();
                    break;
                case 32:
                    HostVerBuild = input.ReadInt32();
                    break;
                default:
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
            }
        }
    }

    /// <summary>Backing field for Parser</summary>
    private static readonly MessageParser<PlatformInfoMessage> _parser =
        new MessageParser<PlatformInfoMessage>(() => new PlatformInfoMessage());
}
