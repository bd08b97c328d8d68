/*
 * Receives the PhaService gRPC calls and hands each one to PhaHostedService. Every override reads
 * the fields it needs from the request and turns wire integers into host enums by casting, or into
 * event arguments through Converter. It then returns the hosted service's task unchanged, so
 * timing and errors are decided there. ClientApplicationDisconnected alone does its own
 * conversion, rebuilding the process Guid from raw bytes.
 */
using Phd;
using System.Runtime.InteropServices;
using System.Timers;
using Com = Proxy.Mono.Utility.PrxCom;
using CapturingProfile = Proxy.Mono.Common.Host.CapturingProfile;

namespace Phs
{
  public class PhaServiceImpl : Phd.PhaService.PhaServiceBase
  {
    private PhaHostedService _service;

    public PhaServiceImpl (PhaHostedService service)
    {
      _service = service;
    }

    /// <summary>
    /// Plain casts from wire integers to host enums; C# does not check the values, so a number with
    /// no named member passes through as is.
    /// </summary>
    public override Task<Google.Protobuf.WellKnownTypes.Empty> StatusUpdate (StatusUpdateMessage request, Grpc.Core.ServerCallContext context)
    {
      return _service.StatusUpdate (
        (HostState)request.State,
        (HostSharingState)request.Sharing,
        request.Waiting,
        (Proxy.Mono.Common.Host.StatusReportingModuleState)request.Reporting);
    }

    public override Task<Google.Protobuf.WellKnownTypes.Empty> RequestPermissionToConnect (PermissionToConnectMessage request, Grpc.Core.ServerCallContext context)
    {
      return _service.RequestPermissionToConnect (
        request.Application,
        request.Permission,
        request.Timeoutsecs,
        request.Gateway);
    }

    public override Task<Google.Protobuf.WellKnownTypes.Empty> UserNotification (UserNotificationMessage request, Grpc.Core.ServerCallContext context)
    {
      return _service.UserNotification (
        request.Title,
        request.Text);
    }

    public override Task<Google.Protobuf.WellKnownTypes.BoolValue> IsScreenAsleep (Google.Protobuf.WellKnownTypes.Empty request, Grpc.Core.ServerCallContext context)
    {
      return _service.IsScreenAsleep ();
    }

    public override Task<Google.Protobuf.WellKnownTypes.Empty> ViewerEnteredJoint (ViewerJointMessage request, Grpc.Core.ServerCallContext context)
    {
      return _service.ViewerEnteredJoint (
        Converter.WireProtocolViewerEnteredJointArgs (request),
        request.Gateway,
        request.AppType);
    }

    /// <summary>
    /// Uses the same converter as ViewerEnteredJoint because both calls carry a ViewerJointMessage;
    /// only the hosted method differs.
    /// </summary>
    public override Task<Google.Protobuf.WellKnownTypes.Empty> ViewerLeftJoint (ViewerJointMessage request, Grpc.Core.ServerCallContext context)
    {
      return _service.ViewerLeftJoint (
        Converter.WireProtocolViewerEnteredJointArgs (request),
        request.Gateway,
        request.AppType);
    }

    public override Task<Google.Protobuf.WellKnownTypes.Empty> FyiMedControlId (FyiMedControlIdMessage request, Grpc.Core.ServerCallContext context)
    {
      return _service.FyiMedControlId (
        Converter.WireProtocolFyiControlIdEventArgs (request));
    }

    public override Task<Google.Protobuf.WellKnownTypes.Empty> SettingsChanged (SettingsChangedMessage request, Grpc.Core.ServerCallContext context)
    {
      return _service.SettingsChanged (request.DispID);
    }

    /// <summary>
    /// TestGatewayResult and StatusReportingProgress below pass the whole message on without
    /// converting it.
    /// </summary>
    public override Task<Google.Protobuf.WellKnownTypes.Empty> TestGatewayResult (TestGatewayMessage request, Grpc.Core.ServerCallContext context)
    {
      return _service.TestGatewayResult (request);
    }

    public override Task<Google.Protobuf.WellKnownTypes.Empty> StatusReportingProgress (StatusReportingMessage request, Grpc.Core.ServerCallContext context)
    {
      return _service.StatusReportingProgress (request);
    }

    public override Task<Google.Protobuf.WellKnownTypes.Empty> ClientApplicationDisconnected (ClientApplicationDisconnectedMessage request, Grpc.Core.ServerCallContext context)
    {
      // The Guid byte-array constructor throws unless given exactly 16 bytes, so a missing field
      // or any other length becomes Guid.Empty instead. A 16-byte value is read with its first
      // three fields little-endian, as that constructor does.
      Guid procId = ((request.ProcessId != null) && (request.ProcessId.Length == 16)) ? new Guid (request.ProcessId.ToByteArray ()) : Guid.Empty;
      return _service.ClientApplicationDisconnected (
        request.AppType,
        request.AuthenticatedName,
        request.Address,
        procId,
        request.DisplayName);
    }

    public override Task<PlatformInfoMessage> PlatformInfo (Google.Protobuf.WellKnownTypes.Empty request, Grpc.Core.ServerCallContext context)
    {
      return _service.PlatformInfo ();
    }

    public override Task<Google.Protobuf.WellKnownTypes.Empty> SettingsContextAdded (SettingsContextServerMessage request, Grpc.Core.ServerCallContext context)
    {
      return _service.SettingsContextAdded (
        request.Context,
        request.WorkstationID,
        request.HostPIN);
    }

    /// <summary>
    /// Adding and deleting a context share one message type; deletion uses only the Context field.
    /// </summary>
    public override Task<Google.Protobuf.WellKnownTypes.Empty> SettingsContextDeleted (SettingsContextServerMessage request, Grpc.Core.ServerCallContext context)
    {
      return _service.SettingsContextDeleted (
        request.Context);
    }

  }
}
