using System;
using System.Collections.Generic;
using Proxy.Mono.Transport.PrxNetClient;

namespace Proxy.Mono.Common.Host
{
    public class AppIdEventArgs : EventArgs
    {
        public AppIdEventArgs(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; private set; }
    }

    /// <summary>
    /// A host application serving one viewer connection (screen sharing, clipboard, terminal). The
    /// host program registers a factory for each application name with the server.
    /// </summary>
    public interface IHostApplication
    {
        Guid Id { get; }
        string Application { get; }
        ClientApplication ClientApplicationInstance { get; }
        List<WireProtocolViewerEnteredJointArgs> JoinedViewers { get; }
        event EventHandler<AppIdEventArgs> ApplicationDisconnected;
        void SendError(int hr);
        void Start();
        void Stop();
    }

    /// <summary>
    /// A screen-control application, whose capture can be paused with a message and resumed.
    /// </summary>
    public interface IHostRCApplication : IHostApplication
    {
        void RequestPauseTime(int flags, byte textAttributes, byte whitespaceAttributes, long pauseID, string message);
        void RequestResumeTime(long pauseID);
    }

    public class PermissionGrantedEventArgs : EventArgs
    {
        public PermissionGrantedEventArgs(bool permissionGranted)
        {
            PermissionGranted = permissionGranted;
        }

        public bool PermissionGranted { get; private set; }
    }

    /// <summary>
    /// The host's user interface: asks the local user for permission and shows notices.
    /// </summary>
    public interface IHostUI
    {
        event EventHandler<PermissionGrantedEventArgs> PermissionGrantedEvent;
        void RequestPermissionToConnect(string Application, IHostApplication AppInstance, string Gateway);
        bool RequestPermissionToConnectEx(string Application, int Permission, int Timeoutsecs, IHostApplication AppInstance, string Gateway);
        void UserNotification(string Title, string Text);
        bool ScreenIsAsleep { get; set; }
    }

    /// <summary>
    /// What the host's user interface is told about viewers and settings contexts.
    /// </summary>
    public interface IHostUIEx
    {
        void ViewerEnteredJoint(WireProtocolViewerEnteredJointArgs Viewer, string Gateway, HostApplicationType ApplicationType);
        void ViewerLeftJoint(WireProtocolViewerEnteredJointArgs Viewer, string Gateway, HostApplicationType ApplicationType);
        void FyiMedControlId(WireProtocolFyiControlIdEventArgs ev);
        void ClientApplicationDisconnected(HostApplicationType ApplicationType, string AuthenticatedName, string Address, Guid ProcessId, string DisplayName);
        void SettingsContextAdded(string Context, string WorkstationID, string HostPIN);
        void SettingsContextDeleted(string Context);
        void SettingsContextChanged(string Context, int ID);
    }
}

namespace Proxy.Mono.Host.Proper
{
    /// <summary>
    /// The host's settings as a whole: its identity and station name.
    /// </summary>
    public interface IHostSettings
    {
        string WorkstationID { get; set; }
        string HostPIN { get; set; }
        string StationName { get; set; }
        string StationNameEvaluated { get; }
    }

    /// <summary>
    /// An object that is saved and loaded as JSON text.
    /// </summary>
    public interface IPersistJson
    {
        string Serialize();
        void Deserialize(string json);
    }
}
