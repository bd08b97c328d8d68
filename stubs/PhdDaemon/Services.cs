// Part of the host daemon stand-in (see Daemon.cs): its PhdService and PhClsService.
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Phd;
using Proxy.Mono.Utility.PrxCom;

namespace PhdDaemon
{
    class PhdServiceImpl : PhdService.PhdServiceBase
    {
        private readonly Daemon d_;

        public PhdServiceImpl(Daemon daemon)
        {
            d_ = daemon;
        }

        public override Task<HResult> SetActiveAgent(AgentRegistration request, ServerCallContext context)
        {
            return Task.FromResult(d_.Register(request));
        }

        public override Task<SessionParameters> GetSessionParameters(SettingsContextClientMessage request, ServerCallContext context)
        {
            var s = d_.Context(request.Context);
            var g = s.GatewayConfigs.Count > 0 ? s.GatewayConfigs[0] : null;
            return Task.FromResult(new SessionParameters
            {
                Protocol = g == null ? "" : new ProtocolAndPort(g.Protocol, g.Port).ToString(),
                Station = s.StationNameEvaluated,
                Gateway = g == null ? "" : g.Address,
                WorkstationID = s.WorkstationID,
                HostPIN = s.HostPIN ?? ""
            });
        }

        public override Task<SettingsJson> GetSettingsJson(SettingsContextClientMessage request, ServerCallContext context)
        {
            return Task.FromResult(new SettingsJson { Settings = d_.Context(request.Context).SaveSettingsInternal(request.Context, true) });
        }

        public override Task<Empty> PutSettingsJson(SettingsContextClientMessage request, ServerCallContext context)
        {
            d_.Context(request.Context).LoadSettingsInternal(request.Context, request.Settings, true);
            return Task.FromResult(new Empty());
        }

        public override async Task<BoolValue> LoadSettingsContext(SettingsContextClientMessage request, ServerCallContext context)
        {
            try
            {
                var s = d_.Context(request.Context, request.RemoveOldGatewayConfigs);
                if (!string.IsNullOrEmpty(request.Settings))
                    s.LoadSettings(request.Settings);
                await d_.Pha.SettingsContextAddedAsync(new SettingsContextServerMessage { Context = request.Context, WorkstationID = s.WorkstationID, HostPIN = s.HostPIN ?? "" });
                return new BoolValue { Value = true };
            }
            catch (Exception)
            {
                return new BoolValue { Value = false };
            }
        }

        public override async Task<Empty> UnloadSettingsContext(SettingsContextClientMessage request, ServerCallContext context)
        {
            if (d_.Unload(request.Context))
                await d_.Pha.SettingsContextDeletedAsync(new SettingsContextServerMessage { Context = request.Context });
            return new Empty();
        }

        public override Task<StringValue> GetStationNameEvaluated(StringValue request, ServerCallContext context)
        {
            return Task.FromResult(new StringValue { Value = d_.Context(request.Value).StationNameEvaluated });
        }

        public override Task<Empty> ResendHostStatusToGateways(Empty request, ServerCallContext context)
        {
            Interlocked.Increment(ref d_.StatusResends);
            return Task.FromResult(new Empty());
        }

        public override Task<Empty> SystemSuspend(Empty request, ServerCallContext context)
        {
            d_.Suspended = true;
            return Task.FromResult(new Empty());
        }

        public override Task<Empty> SystemResume(Empty request, ServerCallContext context)
        {
            d_.Suspended = false;
            return Task.FromResult(new Empty());
        }

        public override Task<Empty> TestGateway(TestGatewayMessage request, ServerCallContext context)
        {
            d_.TestGateway(request);
            return Task.FromResult(new Empty());
        }

        public override Task<Empty> CancelTestGateway(Empty request, ServerCallContext context)
        {
            d_.CancelTestGateway();
            return Task.FromResult(new Empty());
        }

        public override Task<StatusReportingMessage> LastStatusReportingProgress(SettingsContextClientMessage request, ServerCallContext context)
        {
            return Task.FromResult(d_.LastProgress(request.Context));
        }

        public override Task<Empty> ExitHost(Empty request, ServerCallContext context)
        {
            d_.ExitRequested = true;
            return Task.FromResult(new Empty());
        }

        public override Task<Empty> PermissionToConnectGranted(PermissionToConnectMessage request, ServerCallContext context)
        {
            d_.PermissionAnswers.Enqueue(request);
            return Task.FromResult(new Empty());
        }

        public override Task<HResult> TerminateConnection(HResult request, ServerCallContext context)
        {
            d_.TerminatedConnections.Enqueue(request.Scode);
            return Task.FromResult(new HResult { Scode = HRESULT.S_OK });
        }
    }

    class PhClsServiceImpl : PhClsService.PhClsServiceBase
    {
        private readonly Daemon d_;

        public PhClsServiceImpl(Daemon daemon)
        {
            d_ = daemon;
        }

        public override Task<Empty> ClipboardContentsChanged(Empty request, ServerCallContext context)
        {
            Interlocked.Increment(ref d_.ClipboardChanges);
            return Task.FromResult(new Empty());
        }

        /// <summary>
        /// The format with its data from the viewer's clipboard, empty when the viewer has none.
        /// </summary>
        public override Task<gRPCFormatEtc> RenderData(gRPCFormatEtc request, ServerCallContext context)
        {
            var fmt = request.Clone();
            byte[] data = d_.RemoteClipboard.TryGetValue(request.Name, out var d) ? d : new byte[0];
            fmt.Data = ByteString.CopyFrom(data);
            fmt.Size = data.Length;
            return Task.FromResult(fmt);
        }
    }
}
