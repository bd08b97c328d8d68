namespace Phs
{
    /// <summary>
    /// The agent's state as its status icon and control panel show it; the daemon's status
    /// updates carry it as gRPCHostState (same values).
    /// </summary>
    public enum HostState
    {
        Error = 0,
        Loading,
        Idle,
        Connected,
        Inactive,
        Initializing,
        Waiting,
        Failed,
        Running
    }

    /// <summary>
    /// Whether the screen is shared; carried as gRPCSharingState (same values).
    /// </summary>
    public enum HostSharingState
    {
        NotSharing = 0,
        Sharing,
        Active
    }
}

namespace Phd
{
    /// <summary>
    /// Whether the daemon's status reporting to the gateways runs; carried as
    /// gRPCStatusReportingState (same values).
    /// </summary>
    public enum SystemStatusReporting
    {
        NotRunning = 0,
        Starting,
        Running
    }
}
