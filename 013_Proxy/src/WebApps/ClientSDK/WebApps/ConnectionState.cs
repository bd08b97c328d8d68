namespace Proxy.WebApps.ClientSDK.WebApps
{
    /// <summary>
    /// Explicit values keep each state's number fixed if members are reordered.
    /// </summary>
    public enum ConnectionState
    {
        NotConnected = 0,
        Connecting = 1,
        WaitForPermission = 2,
        Connected = 3,
        ConnectFailed = 4,
        Disconnecting = 5,
        Disconnected = 6,
        // The names the remote control clients use (039): a failed connect, and the state before
        // any connect.
        ConnectError = ConnectFailed,
        Idle = NotConnected,
    }
}
