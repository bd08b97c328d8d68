/*
 * Defines three protocol buffer message types for the Phd interface: a user-mode profile of string
 * and int32 settings, a capturing profile that nests one such profile with a key, an image type
 * enum and a compression value, and a result message carrying one error enum. Each type serializes
 * by writing tag/value pairs for its non-default fields in field-number order. Each parses by
 * reading tags until input ends or an end-group tag appears, routing unrecognised tags into an
 * unknown-field set so they survive a read-then-write round trip. Cloning, equality, hashing and
 * merging all follow the proto3 rule that zero and empty values count as unset. The capturing
 * profile owns its nested profile and deep-copies, compares and merges it through that type's own
 * methods.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Reflection;

namespace Phd
{
    /// <summary>
    /// The debugger shows each instance through ToString, which renders the message as diagnostic
    /// JSON.
    /// </summary>
    [DebuggerDisplay("{ToString(),nq}")]
    public sealed class gRPCUserModeProfile : IMessage<gRPCUserModeProfile>, IMessage, IEquatable<gRPCUserModeProfile>, IDeepCloneable<gRPCUserModeProfile>, IBufferMessage
    {
        /// <summary>
        /// Shared parser whose factory makes a fresh empty instance for each parse, which
        /// InternalMergeFrom then fills; it is static so every caller reuses one parser.
        /// </summary>
        private static readonly MessageParser<gRPCUserModeProfile> _parser = new MessageParser<gRPCUserModeProfile>(() => new gRPCUserModeProfile());
        /// <summary>
        /// Holds fields read from the wire whose tags this type does not recognise; it stays null
        /// until the first such field arrives, and every serializing, comparing and merging method
        /// checks for that null.
        /// </summary>
        private UnknownFieldSet _unknownFields;

        /// <summary>
        /// Field numbers of the schema; each wire tag used below is the field number shifted left
        /// three bits plus the wire type, e.g. Description is (2 &lt;&lt; 3) | 2 = 18 and ImageType
        /// is (3 &lt;&lt; 3) | 0 = 24.
        /// </summary>
        public const int KeyFieldNumber = 1;
        public const int DescriptionFieldNumber = 2;
        public const int ImageTypeFieldNumber = 3;
        public const int ImageQualityFieldNumber = 4;
        public const int ForegroundPollingFrequencyFieldNumber = 5;
        public const int BackgroundPollingFrequencyFieldNumber = 6;
        public const int CaptureFrequencyFieldNumber = 7;
        public const int BandwidthLimitFieldNumber = 8;

        /// <summary>
        /// Strings start empty rather than null because the setters reject null and every method
        /// reads .Length without a null check.
        /// </summary>
        string _key = "", _description = "";
        private int imageType_;
        private int imageQuality_;
        private int foregroundPollingFrequency_;
        private int backgroundPollingFrequency_;
        private int captureFrequency_;
        private int bandwidthLimit_;

        /// <summary>
        /// Entry point for parsing, e.g. Parser.ParseFrom(bytes) returns a new instance populated
        /// from those bytes.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public static MessageParser<gRPCUserModeProfile> Parser
        {
            get { return _parser; }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public static MessageDescriptor Descriptor
        {
            // Looks up the schema description as the entry at index 9 of the message types in
            // PhdReflection's file descriptor, so this index must match the order of messages in
            // that descriptor.
            get { return PhdReflection.Descriptor.MessageTypes[9]; }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        MessageDescriptor IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public gRPCUserModeProfile()
        {
        }

        /// <summary>
        /// Copy constructor behind Clone: value fields and immutable strings are copied directly,
        /// while the unknown-field set is cloned so later merges into the copy do not alter the
        /// source.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public gRPCUserModeProfile(gRPCUserModeProfile other) : this()
        {
            _key = other._key;
            _description = other._description;
            imageType_ = other.imageType_;
            imageQuality_ = other.imageQuality_;
            foregroundPollingFrequency_ = other.foregroundPollingFrequency_;
            backgroundPollingFrequency_ = other.backgroundPollingFrequency_;
            captureFrequency_ = other.captureFrequency_;
            bandwidthLimit_ = other.bandwidthLimit_;
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public gRPCUserModeProfile Clone()
        {
            return new gRPCUserModeProfile(this);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public string Key
        {
            get { return _key; }
            // Rejects null with an ArgumentNullException; clear the field by assigning an empty
            // string instead, which is also how an absent field reads back.
            set { _key = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public string Description
        {
            get { return _description; }
            set { _description = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public int ImageType
        {
            get { return imageType_; }
            // Plain int with no range check; any value, including negatives, is accepted and
            // serialized.
            set { imageType_ = value; }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public int ImageQuality
        {
            get { return imageQuality_; }
            set { imageQuality_ = value; }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public int ForegroundPollingFrequency
        {
            get { return foregroundPollingFrequency_; }
            set { foregroundPollingFrequency_ = value; }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public int BackgroundPollingFrequency
        {
            get { return backgroundPollingFrequency_; }
            set { backgroundPollingFrequency_ = value; }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public int CaptureFrequency
        {
            get { return captureFrequency_; }
            set { captureFrequency_ = value; }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public int BandwidthLimit
        {
            get { return bandwidthLimit_; }
            set { bandwidthLimit_ = value; }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public override bool Equals(object other)
        {
            // Any object that is not a gRPCUserModeProfile becomes null through the as cast and so
            // compares unequal.
            return Equals(other as gRPCUserModeProfile);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public bool Equals(gRPCUserModeProfile other)
        {
            // Compares every declared field and then the unknown fields, so two messages that
            // differ only in fields this type does not know still compare unequal.
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(other, this)) return true;
            if (Key != other.Key) return false;
            if (Description != other.Description) return false;
            if (ImageType != other.ImageType) return false;
            if (ImageQuality != other.ImageQuality) return false;
            if (ForegroundPollingFrequency != other.ForegroundPollingFrequency) return false;
            if (BackgroundPollingFrequency != other.BackgroundPollingFrequency) return false;
            if (CaptureFrequency != other.CaptureFrequency) return false;
            if (BandwidthLimit != other.BandwidthLimit) return false;
            return Equals(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public override int GetHashCode()
        {
            // XORs the hash of each non-default field into a seed of 1; skipping zero and empty
            // values keeps the hash consistent with Equals, since a default field and an absent
            // one are the same state.
            int hash = 1;
            if (Key.Length != 0) hash ^= Key.GetHashCode();
            if (Description.Length != 0) hash ^= Description.GetHashCode();
            if (ImageType != 0) hash ^= ImageType.GetHashCode();
            if (ImageQuality != 0) hash ^= ImageQuality.GetHashCode();
            if (ForegroundPollingFrequency != 0) hash ^= ForegroundPollingFrequency.GetHashCode();
            if (BackgroundPollingFrequency != 0) hash ^= BackgroundPollingFrequency.GetHashCode();
            if (CaptureFrequency != 0) hash ^= CaptureFrequency.GetHashCode();
            if (BandwidthLimit != 0) hash ^= BandwidthLimit.GetHashCode();
            if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
            return hash;
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public override string ToString()
        {
            // The text is meant for diagnostics and the debugger display, not as an exchange
            // format.
            return JsonFormatter.ToDiagnosticString(this);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public void WriteTo(CodedOutputStream output)
        {
            // Hands the message to the buffer-based writer, which calls InternalWriteTo below;
            // callers needing the exact byte count beforehand use CalculateSize.
            output.WriteRawMessage(this);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        void IBufferMessage.InternalWriteTo(ref WriteContext output)
        {
            // Proto3 omits default values: an empty string or zero integer writes no bytes at all,
            // so a reader sees the field as unset and keeps its own default.
            if (Key.Length != 0)
            {
                // Tag byte 10 is field 1 with wire type 2 (length-delimited); WriteString then
                // writes the UTF-8 length prefix followed by the bytes.
                output.WriteRawTag(10);
                output.WriteString(Key);
            }
            if (Description.Length != 0)
            {
                output.WriteRawTag(18);
                output.WriteString(Description);
            }
            // Integer fields use wire type 0 (varint), giving tags 24, 32, 40, 48, 56 and 64 for
            // fields 3 to 8; these tag bytes must match the case labels in InternalMergeFrom.
            if (ImageType != 0)
            {
                output.WriteRawTag(24);
                output.WriteInt32(ImageType);
            }
            if (ImageQuality != 0)
            {
                output.WriteRawTag(32);
                output.WriteInt32(ImageQuality);
            }
            if (ForegroundPollingFrequency != 0)
            {
                output.WriteRawTag(40);
                output.WriteInt32(ForegroundPollingFrequency);
            }
            if (BackgroundPollingFrequency != 0)
            {
                output.WriteRawTag(48);
                output.WriteInt32(BackgroundPollingFrequency);
            }
            if (CaptureFrequency != 0)
            {
                output.WriteRawTag(56);
                output.WriteInt32(CaptureFrequency);
            }
            if (BandwidthLimit != 0)
            {
                output.WriteRawTag(64);
                output.WriteInt32(BandwidthLimit);
            }
            // Unknown fields are written last, after all known fields, so data this type cannot
            // interpret passes through unchanged.
            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(ref output);
            }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public int CalculateSize()
        {
            int size = 0;
            // Each known field costs one tag byte, since all field numbers here are at most 15,
            // plus its encoded value; e.g. a Key of "abc" adds 1 + (1 length byte + 3 bytes) = 5.
            if (Key.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Key);
            if (Description.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Description);
            // ComputeInt32Size gives the varint length: an ImageType of 300 needs 2 bytes so this
            // adds 3, while any negative value is sign-extended to 10 bytes and adds 11.
            if (ImageType != 0) size += 1 + CodedOutputStream.ComputeInt32Size(ImageType);
            if (ImageQuality != 0) size += 1 + CodedOutputStream.ComputeInt32Size(ImageQuality);
            if (ForegroundPollingFrequency != 0) size += 1 + CodedOutputStream.ComputeInt32Size(ForegroundPollingFrequency);
            if (BackgroundPollingFrequency != 0) size += 1 + CodedOutputStream.ComputeInt32Size(BackgroundPollingFrequency);
            if (CaptureFrequency != 0) size += 1 + CodedOutputStream.ComputeInt32Size(CaptureFrequency);
            if (BandwidthLimit != 0) size += 1 + CodedOutputStream.ComputeInt32Size(BandwidthLimit);
            // The sum must match exactly what InternalWriteTo emits, using the same
            // default-skipping conditions, since the result is used to size buffers and length
            // prefixes.
            if (_unknownFields != null) size += _unknownFields.CalculateSize();
            return size;
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public void MergeFrom(gRPCUserModeProfile other)
        {
            // Merging from null is a no-op rather than an error.
            if (other == null) return;
            // Only non-default values from the other message overwrite this one, so a merge can
            // never reset a field to empty or zero; e.g. merging {ImageType=0, ImageQuality=5}
            // into {ImageType=2} yields ImageType 2 and ImageQuality 5.
            if (other.Key.Length != 0) Key = other.Key;
            if (other.Description.Length != 0) Description = other.Description;
            if (other.ImageType != 0) ImageType = other.ImageType;
            if (other.ImageQuality != 0) ImageQuality = other.ImageQuality;
            if (other.ForegroundPollingFrequency != 0) ForegroundPollingFrequency = other.ForegroundPollingFrequency;
            if (other.BackgroundPollingFrequency != 0) BackgroundPollingFrequency = other.BackgroundPollingFrequency;
            if (other.CaptureFrequency != 0) CaptureFrequency = other.CaptureFrequency;
            if (other.BandwidthLimit != 0) BandwidthLimit = other.BandwidthLimit;
            // Unknown fields from both messages are combined rather than replaced.
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public void MergeFrom(CodedInputStream input)
        {
            // Reads through the buffer-based path, which calls InternalMergeFrom; fields already
            // set on this instance are overwritten or kept according to what the input contains.
            input.ReadRawMessage(this);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        void IBufferMessage.InternalMergeFrom(ref ParseContext input)
        {
            uint tag;
            // ReadTag returns 0 at end of input, which ends the loop; a repeated field tag simply
            // overwrites the earlier value, so the last occurrence wins.
            while ((tag = input.ReadTag()) != 0)
            {
                // Wire type 4 marks the end of a group; stopping here lets this message be parsed
                // when it is embedded as a group in an enclosing message.
                if ((tag & 7) == 4) return;
                switch (tag)
                {
                    // Case labels are full tag values, field number and wire type combined, so a
                    // known field number arriving with an unexpected wire type falls to default
                    // and is kept as an unknown field.
                    case 10:
                        Key = input.ReadString();
                        break;
                    case 18:
                        Description = input.ReadString();
                        break;
                    case 24:
                        ImageType = input.ReadInt32();
                        break;
                    case 32:
                        ImageQuality = input.ReadInt32();
                        break;
                    case 40:
                        ForegroundPollingFrequency = input.ReadInt32();
                        break;
                    case 48:
                        BackgroundPollingFrequency = input.ReadInt32();
                        break;
                    case 56:
                        CaptureFrequency = input.ReadInt32();
                        break;
                    case 64:
                        BandwidthLimit = input.ReadInt32();
                        break;
                    default:
                        // Unrecognised tags are consumed and stored rather than skipped, which is
                        // what lets InternalWriteTo re-emit them.
                        _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Follows the same serialization pattern as gRPCUserModeProfile, but one field is a nested
    /// message and one an enum, which changes how copying, merging, hashing and parsing treat them.
    /// </summary>
    [DebuggerDisplay("{ToString(),nq}")]
    public sealed class gRPCCapturingProfile : IMessage<gRPCCapturingProfile>, IMessage, IEquatable<gRPCCapturingProfile>, IDeepCloneable<gRPCCapturingProfile>, IBufferMessage
    {
        private static readonly MessageParser<gRPCCapturingProfile> _parser = new MessageParser<gRPCCapturingProfile>(() => new gRPCCapturingProfile());
        private UnknownFieldSet _unknownFields;

        public const int KeyFieldNumber = 1;
        public const int ProfileFieldNumber = 2;
        public const int ImageTypeFieldNumber = 3;
        public const int CompressionFieldNumber = 4;

        string _key = "";
        /// <summary>
        /// Nested profile; null means the field is absent, and unlike the string Key it has no
        /// non-null rule, so every method checks for null before use.
        /// </summary>
        private gRPCUserModeProfile profile_;
        /// <summary>
        /// Enum field stored directly; a numeric value of 0 counts as unset and is never written.
        /// </summary>
        private gRPCUserModeImageType imageType_;
        private int compression_;

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public static MessageParser<gRPCCapturingProfile> Parser
        {
            get { return _parser; }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public static MessageDescriptor Descriptor
        {
            // Index 10 in PhdReflection's message list, the entry after gRPCUserModeProfile.
            get { return PhdReflection.Descriptor.MessageTypes[10]; }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        MessageDescriptor IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public gRPCCapturingProfile()
        {
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public gRPCCapturingProfile(gRPCCapturingProfile other) : this()
        {
            _key = other._key;
            // Deep copy: the nested profile is cloned so the copy and the source never share a
            // mutable profile instance.
            profile_ = other.profile_ != null ? other.profile_.Clone() : null;
            imageType_ = other.imageType_;
            compression_ = other.compression_;
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public gRPCCapturingProfile Clone()
        {
            return new gRPCCapturingProfile(this);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public string Key
        {
            get { return _key; }
            set { _key = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public gRPCUserModeProfile Profile
        {
            get { return profile_; }
            // Accepts null, which clears the nested field; a non-null value is stored by
            // reference, so later changes to that object show through this message.
            set { profile_ = value; }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public gRPCUserModeImageType ImageType
        {
            get { return imageType_; }
            set { imageType_ = value; }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public int Compression
        {
            get { return compression_; }
            set { compression_ = value; }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public override bool Equals(object other)
        {
            return Equals(other as gRPCCapturingProfile);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public bool Equals(gRPCCapturingProfile other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(other, this)) return true;
            if (Key != other.Key) return false;
            // Static object.Equals handles null on either side and otherwise calls
            // gRPCUserModeProfile.Equals, so nested profiles compare by value.
            if (!Equals(Profile, other.Profile)) return false;
            if (ImageType != other.ImageType) return false;
            if (Compression != other.Compression) return false;
            return Equals(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public override int GetHashCode()
        {
            int hash = 1;
            if (Key.Length != 0) hash ^= Key.GetHashCode();
            // Presence, not content, decides whether the nested hash is included; an empty but
            // non-null profile still contributes, matching Equals, which treats it as different
            // from null.
            if (profile_ != null) hash ^= Profile.GetHashCode();
            if (ImageType != 0) hash ^= ImageType.GetHashCode();
            if (Compression != 0) hash ^= Compression.GetHashCode();
            if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
            return hash;
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public override string ToString()
        {
            return JsonFormatter.ToDiagnosticString(this);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public void WriteTo(CodedOutputStream output)
        {
            output.WriteRawMessage(this);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        void IBufferMessage.InternalWriteTo(ref WriteContext output)
        {
            if (Key.Length != 0)
            {
                output.WriteRawTag(10);
                output.WriteString(Key);
            }
            if (profile_ != null)
            {
                output.WriteRawTag(18);
                // Tag 18 is field 2, length-delimited; WriteMessage prefixes the nested profile's
                // bytes with their size, and an empty non-null profile is still written as a zero
                // length.
                output.WriteMessage(Profile);
            }
            if (ImageType != 0)
            {
                output.WriteRawTag(24);
                // Enums travel as int32 varints under tag 24 (field 3, wire type 0).
                output.WriteEnum((int)ImageType);
            }
            if (Compression != 0)
            {
                output.WriteRawTag(32);
                output.WriteInt32(Compression);
            }
            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(ref output);
            }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public int CalculateSize()
        {
            int size = 0;
            if (Key.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Key);
            // ComputeMessageSize counts the nested profile's length prefix as well as its own
            // CalculateSize result.
            if (profile_ != null) size += 1 + CodedOutputStream.ComputeMessageSize(Profile);
            // The cast to int mirrors the WriteEnum call, so computed sizes and written bytes
            // agree.
            if (ImageType != 0) size += 1 + CodedOutputStream.ComputeEnumSize((int)ImageType);
            if (Compression != 0) size += 1 + CodedOutputStream.ComputeInt32Size(Compression);
            if (_unknownFields != null) size += _unknownFields.CalculateSize();
            return size;
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public void MergeFrom(gRPCCapturingProfile other)
        {
            if (other == null) return;
            if (other.Key.Length != 0) Key = other.Key;
            if (other.profile_ != null)
            {
                // Creates an empty target only when needed, so an existing profile here is merged
                // into field by field rather than replaced.
                if (profile_ == null) Profile = new gRPCUserModeProfile();
                // The nested merge follows gRPCUserModeProfile's own rule that only non-default
                // values overwrite.
                Profile.MergeFrom(other.Profile);
            }
            if (other.ImageType != 0) ImageType = other.ImageType;
            if (other.Compression != 0) Compression = other.Compression;
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public void MergeFrom(CodedInputStream input)
        {
            input.ReadRawMessage(this);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        void IBufferMessage.InternalMergeFrom(ref ParseContext input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                if ((tag & 7) == 4) return;
                switch (tag)
                {
                    case 10:
                        Key = input.ReadString();
                        break;
                    case 18:
                        // Reuses any existing profile, so a second occurrence of field 2 in the
                        // input merges into the first instead of replacing it.
                        if (profile_ == null) Profile = new gRPCUserModeProfile();
                        input.ReadMessage(Profile);
                        break;
                    case 24:
                        // Values outside the declared enum members are still stored as the cast
                        // number, since the cast performs no check.
                        ImageType = (gRPCUserModeImageType)input.ReadEnum();
                        break;
                    case 32:
                        Compression = input.ReadInt32();
                        break;
                    default:
                        _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Single-field reply message; the service's ProcessMessage returns it carrying one error code.
    /// </summary>
    [DebuggerDisplay("{ToString(),nq}")]
    public sealed class gRPCProcessMessageResult : IMessage<gRPCProcessMessageResult>, IMessage, IEquatable<gRPCProcessMessageResult>, IDeepCloneable<gRPCProcessMessageResult>, IBufferMessage
    {
        private static readonly MessageParser<gRPCProcessMessageResult> _parser = new MessageParser<gRPCProcessMessageResult>(() => new gRPCProcessMessageResult());
        private UnknownFieldSet _unknownFields;

        public const int ResultFieldNumber = 1;
        /// <summary>
        /// Enum result; whichever member has numeric value 0 cannot be told apart on the wire from
        /// an absent field.
        /// </summary>
        private gRPCprxcap_errors result_;

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public static MessageParser<gRPCProcessMessageResult> Parser
        {
            get { return _parser; }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public static MessageDescriptor Descriptor
        {
            // Index 11 in PhdReflection's message list.
            get { return PhdReflection.Descriptor.MessageTypes[11]; }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        MessageDescriptor IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public gRPCProcessMessageResult()
        {
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public gRPCProcessMessageResult(gRPCProcessMessageResult other) : this()
        {
            // Only a value-type enum and the unknown-field set exist, so copying these two makes
            // the clone complete.
            result_ = other.result_;
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public gRPCProcessMessageResult Clone()
        {
            return new gRPCProcessMessageResult(this);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public gRPCprxcap_errors Result
        {
            get { return result_; }
            set { result_ = value; }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public override bool Equals(object other)
        {
            return Equals(other as gRPCProcessMessageResult);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public bool Equals(gRPCProcessMessageResult other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(other, this)) return true;
            if (Result != other.Result) return false;
            return Equals(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public override int GetHashCode()
        {
            int hash = 1;
            // Comparing an enum with the literal 0 tests its numeric value, the same default check
            // used when writing and sizing.
            if (Result != 0) hash ^= Result.GetHashCode();
            if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
            return hash;
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public override string ToString()
        {
            return JsonFormatter.ToDiagnosticString(this);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public void WriteTo(CodedOutputStream output)
        {
            output.WriteRawMessage(this);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        void IBufferMessage.InternalWriteTo(ref WriteContext output)
        {
            if (Result != 0)
            {
                // Tag 8 is field 1 with wire type 0 (varint).
                output.WriteRawTag(8);
                output.WriteEnum((int)Result);
            }
            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(ref output);
            }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public int CalculateSize()
        {
            int size = 0;
            // E.g. a Result with numeric value 3 adds 1 tag byte plus 1 varint byte, 2 in total.
            if (Result != 0) size += 1 + CodedOutputStream.ComputeEnumSize((int)Result);
            if (_unknownFields != null) size += _unknownFields.CalculateSize();
            return size;
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public void MergeFrom(gRPCProcessMessageResult other)
        {
            if (other == null) return;
            // A zero-valued result in the other message leaves this one's result untouched.
            if (other.Result != 0) Result = other.Result;
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public void MergeFrom(CodedInputStream input)
        {
            input.ReadRawMessage(this);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        void IBufferMessage.InternalMergeFrom(ref ParseContext input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                if ((tag & 7) == 4) return;
                switch (tag)
                {
                    case 8:
                        // Numeric values that match no declared member are kept as the cast number
                        // rather than rejected.
                        Result = (gRPCprxcap_errors)input.ReadEnum();
                        break;
                    default:
                        _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                }
            }
        }
    }
}
