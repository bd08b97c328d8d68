/*
 * Protobuf enum of host application kinds, with proto names kept via OriginalName.
 */
using Google.Protobuf.Reflection;

namespace Phd;

public enum gRPCHostApplicationType
{
    /// <summary>
    /// Zero is protobuf's default for unset fields.
    /// </summary>
    [OriginalName("None")]
    None = 0,
    [OriginalName("RemoteControl")]
    RemoteControl = 1,
    [OriginalName("Clipboard")]
    Clipboard = 2,
    [OriginalName("Terminal")]
    Terminal = 3
}
