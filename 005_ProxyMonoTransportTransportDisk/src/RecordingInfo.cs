using System;

namespace Proxy.Mono.Transport.TransportDisk;

/// <summary>
/// recSlot_t
/// </summary>
internal class RecSlot
{
    /// <summary>
    /// Serialized size: two 4-byte fields, Pos and Time.
    /// </summary>
    public const int SizeOf = 8;

    public uint Pos;
    public uint Time;
}

/// <summary>
/// recNode_t
/// </summary>
internal class RecNode
{
    /// <summary>
    /// Serialized size of the node header only, one byte each for Level and NumberOfSlots; the
    /// slots are not included.
    /// </summary>
    public const int SizeOf = 2;

    /// <summary>
    /// Every slot is created up front, so Slots never holds null entries.
    /// </summary>
    public RecNode(uint slotsPerNode)
    {
        Slots = new RecSlot[slotsPerNode];
        for (int i = 0; i < slotsPerNode; i++)
        {
            Slots[i] = new RecSlot();
        }
    }

    public byte Level;
    public byte NumberOfSlots;
    public RecSlot[] Slots;
}

/// <summary>
/// recordingInfo_t
/// </summary>
internal class RecordingInfo
{
    /// <summary>
    /// Example: with 4 slots of 8 bytes, a node holds 2 + 4 × 8 = 34 bytes.
    /// </summary>
    public const int GATEWAYREC_SLOTSPERNODE = 4;
    public const int GATEWAYREC_MAX_LEVELS = 32;

    public ushort FileType;      // Header type
    public uint Version;         // Version of this file
    public uint MinVersion;      // Minimum version needed to READ this file

    public uint RootNodePos;     // File pos in bytes of root node
    public uint SlotsPerNode;    // Configurable slots per node (each has 4 bytes pos + 4 bytes time)
    public uint NodeSize;        // Node size in Bytes to read
    public uint ElapsedTime;     // Duration
    public uint Levels;          // Number of levels
    public ushort ActualProtocol;   // Actual gateway protocol
    public RecNode[] Nodes;
    public uint[] NodePos;       // Node pointer

    public RecordingInfo()
    {
        FileType = 0;
        Version = 0;
        MinVersion = 0;
        RootNodePos = 0;
        SlotsPerNode = 0;
        NodeSize = 0;
        ElapsedTime = 0;
        Levels = 0;
        ActualProtocol = 162;
        // One node and one file position per level, indexed by level, up to GATEWAYREC_MAX_LEVELS.
        Nodes = new RecNode[GATEWAYREC_MAX_LEVELS];
        NodePos = new uint[GATEWAYREC_MAX_LEVELS];
    }
}
