/*
 * Links a host-side process to a companion service over the gRPC channel owned by a ServiceHost,
 * and works in both directions. Outgoing methods build a fresh PhdService client per call and send
 * one request with a deadline of 5, 10 or 30 seconds. They log and swallow any exception and
 * return a default or failure value instead. Incoming methods return already-completed tasks and
 * pass notifications on to host_.HostUI, to host_ notifications or to this class's two events.
 * StatusUpdate writes the public status fields, and a permission request stores the application
 * and gateway that its one-shot grant handler later sends back.
 */
using Grpc.Core;
using Phd;
using static Proxy.Debug;
using Proxy.Mono.Common.Host;
using Proxy.Mono.Host;
using Proxy.Mono.Host.PhServer;
using Proxy.Mono.Transport.PrxNetClient;
using Proxy.Mono.Utility;
using Proxy.Mono.Utility.PrxCom;
using Proxy.Mono.Utility.PrxConfig;
using Proxy.Mono.Utility.PrxPlatformInfo;
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Phs
{
    /// <summary>
    /// Holds no channel of its own: every call reads host_.Channel, host_.Socket and host_.Id when
    /// it runs, so outgoing methods use whichever channel the host holds at that moment.
    /// </summary>
    public class PhaHostedService
    {
        /// <summary>
        /// Signature of TestGatewayConnectionReport. Protocol and Port are split back out of the
        /// combined protocol string in the reply, and CertError is null when the reply carries no
        /// certificate-error JSON.
        /// </summary>
        public delegate void OnTestGatewayConnectionReport(string Protocol, int Port, string Station, int hResult, string Message, ProxyCertError CertError);
        /// <summary>
        /// Signature of StatusReportingProgressEvent. eventCode is the reply's integer EventCode
        /// cast to ReportingModuleEventCode, with no range check on the way.
        /// </summary>
        public delegate void OnStatusReportingProgress(ReportingModuleEventCode eventCode, string wszInfo);

        /// <summary>
        /// Application and gateway of the latest permission request, echoed back by
        /// PermissionGrantedEventHandler. A second request made before the first grant arrives
        /// overwrites what that grant reports.
        /// </summary>
        private string application_;
        private string gateway_;
        /// <summary>
        /// Last status pushed in through StatusUpdate. It is public so that listeners woken by
        /// host_.NotifyStatusUpdate can read it, and it starts as Running, NotSharing, not waiting
        /// and Idle.
        /// </summary>
        public HostState state_;
        public HostSharingState sharing_;
        /// <summary>
        /// RequestPermissionToConnect also sets this to true, ahead of any StatusUpdate.
        /// </summary>
        public bool waiting_;
        public StatusReportingModuleState reporting_;

        /// <summary>
        /// Supplies the channel, socket, id and HostUI used by every method; it is assigned only in
        /// the constructor.
        /// </summary>
        private ServiceHost host_;

        /// <summary>
        /// Static forward to the native capture call. Permission handling turns the screen saver
        /// off while a request is pending and back on once it is answered.
        /// </summary>
        public static void prxcap_setscreensaveractive(bool active, bool ispreloginsession) => RCMacNativeCapturing.prxcap_setscreensaveractive(active, ispreloginsession);

        public PhaHostedService(ServiceHost Host)
        {
            host_ = Host;
            state_ = HostState.Running;
            sharing_ = HostSharingState.NotSharing;
            waiting_ = false;
            reporting_ = StatusReportingModuleState.Idle;
        }

        /// <summary>
        /// Registers this process as the active agent, sending the socket, process id and current
        /// user name with Isactive set to true. Failures only reach the log, so callers cannot tell
        /// whether the registration took effect.
        /// </summary>
        public async Task SetActiveAgent()
        {
            try
            {
                int processid = System.Diagnostics.Process.GetCurrentProcess().Id;
                string user = System.Environment.UserName;

                var client = new PhdService.PhdServiceClient(host_.Channel);
                // The deadline is an absolute UTC time five seconds ahead; null means no extra
                // call headers are sent.
                await client.SetActiveAgentAsync(new AgentRegistration {
                    Socket = host_.Socket,
                    Pid = processid,
                    User = user,
                    Isactive = true
                }, null, DateTime.UtcNow.AddSeconds(5));
                Log.WriteInfo("PhaHostedService[{0}] SetActiveAgent() Socket:{1}, User:{2}", host_.Id, host_.Socket, user);
            }
            catch (System.Exception exc)
            {
                string errstr = string.Format("PhaHostedService[{0}] SetActiveAgent(): caught exception", host_.Id);
                Log.WriteInfo("{0}", errstr);
                Log.WriteException(exc);
            }
        }

        /// <summary>
        /// Fetches session parameters for a settings context. It returns null if the call fails or
        /// times out, so callers must check the result before using it.
        /// </summary>
        public async Task<SessionParameters> GetSessionParameters(string Context)
        {
            SessionParameters parms = null;

            SettingsContextClientMessage msg = new SettingsContextClientMessage
            {
                Context = Context,
                Settings = "",
                Socket = host_.Socket
            };

            try
            {
                var client = new PhdService.PhdServiceClient(host_.Channel);
                parms = await client.GetSessionParametersAsync(msg, null, DateTime.UtcNow.AddSeconds(5));
                // HostPIN is logged as a fixed mask rather than its value. Context is filled from
                // argument {6}, placed after the parameter fields.
                Log.WriteInfo("PhaHostedService[{0}] GetSessionParameters({6}) Protocol:{1}, Station:{2}, Gateway:{3}, HostPIN:{4}, WksID:{5}",
                    host_.Id, parms.Protocol, parms.Station, parms.Gateway, "****", parms.WorkstationID, Context);
            }
            catch (System.Exception exc)
            {
                string errstr = string.Format("PhaHostedService[{0}] GetSessionParameters({1}): caught exception", host_.Id, Context);
                Log.WriteInfo("{0}", errstr);
                Log.WriteException(exc);
            }
            return parms;
        }

        /// <summary>
        /// Same request shape as GetSessionParameters, but with a ten-second deadline; the result
        /// is null on any failure.
        /// </summary>
        public async Task<SettingsJson> GetSettingsJson(string Context)
        {
            SettingsJson json = null;

            SettingsContextClientMessage msg = new SettingsContextClientMessage {
                Context = Context,
                Settings = "",
                Socket = host_.Socket
            };

            try
            {
                var client = new PhdService.PhdServiceClient(host_.Channel);
                json = await client.GetSettingsJsonAsync(msg, null, DateTime.UtcNow.AddSeconds(10));
                Log.WriteInfo(string.Format("PhaHostedService[{0}] GetSettingsJson({1}, {2})", host_.Id, host_.Socket, Context));
            }
            catch (System.Exception exc)
            {
                string errstr = string.Format("PhaHostedService[{0}] GetSettingsJson(): caught exception", host_.Id);
                Log.WriteInfo("{0}", errstr);
                Log.WriteException(exc);
            }
            return json;
        }

        /// <summary>
        /// Sends settings text for a context. The outcome is neither returned nor thrown, only
        /// logged.
        /// </summary>
        public async Task PutSettingsJson(string context, string settings)
        {
            SettingsContextClientMessage msg = new SettingsContextClientMessage {
                Context = context,
                Settings = settings,
                Socket = host_.Socket
            };

            try
            {
                var client = new PhdService.PhdServiceClient(host_.Channel);
                await client.PutSettingsJsonAsync(msg, null, DateTime.UtcNow.AddSeconds(10));
                Log.WriteInfo(string.Format("PhaHostedService[{0}] PutSettingsJson()", host_.Id));
            }
            catch (System.Exception exc)
            {
                string errstr = string.Format("PhaHostedService[{0}] PutSettingsJson(): caught exception", host_.Id);
                Log.WriteInfo("{0}", errstr);
                Log.WriteException(exc);
            }
        }

        /// <summary>
        /// Returns the service's own BoolValue answer, so the result is true only if the call
        /// completes and the service says true. Any exception, including a deadline overrun, yields
        /// false, and removeOldGatewayConfigs is passed through unchanged.
        /// </summary>
        public async Task<bool> LoadSettingsContext(string context, string settings, bool removeOldGatewayConfigs = false)
        {
            bool ret = true;

            SettingsContextClientMessage msg = new SettingsContextClientMessage {
                Context = context,
                Settings = settings,
                Socket = host_.Socket,
                RemoveOldGatewayConfigs = removeOldGatewayConfigs
            };

            try
            {
                var client = new PhdService.PhdServiceClient(host_.Channel);
                var bv = await client.LoadSettingsContextAsync(msg, null, DateTime.UtcNow.AddSeconds(10));
                ret = bv.Value;
                Log.WriteInfo(string.Format("PhaHostedService[{0}] LoadSettingsContext({1})", host_.Id, context));
            }
            catch (System.Exception exc)
            {
                string errstr = string.Format("PhaHostedService[{0}] LoadSettingsContext({1}): caught exception", host_.Id, context);
                Log.WriteInfo("{0}", errstr);
                Log.WriteException(exc);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Returns true whenever the call completes, ignoring the reply's content, and false on any
        /// exception. The message sets only Context and an empty Settings.
        /// </summary>
        public async Task<bool> UnloadSettingsContext(string context)
        {
            bool ret = true;

            SettingsContextClientMessage msg = new SettingsContextClientMessage {
                Context = context,
                Settings = "",
            };

            try
            {
                var client = new PhdService.PhdServiceClient(host_.Channel);
                await client.UnloadSettingsContextAsync(msg, null, DateTime.UtcNow.AddSeconds(10));
                Log.WriteInfo(string.Format("PhaHostedService[{0}] UnloadSettingsContext({1})", host_.Id, context));
            }
            catch (System.Exception exc)
            {
                string errstr = string.Format("PhaHostedService[{0}] LoadSettingsContext({1}): caught exception", host_.Id, context);
                Log.WriteInfo("{0}", errstr);
                Log.WriteException(exc);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Asks the service to evaluate the station name for a context. Because sv starts as an
        /// empty StringValue, a failure returns an empty string rather than null.
        /// </summary>
        public async Task<string> GetStationNameEvaluated(string Context)
        {
            var sv = new Google.Protobuf.WellKnownTypes.StringValue();
            sv.Value = "";

            try
            {
                var client = new PhdService.PhdServiceClient(host_.Channel);
                sv = await client.GetStationNameEvaluatedAsync(
                    new Google.Protobuf.WellKnownTypes.StringValue { Value = Context }, null, DateTime.UtcNow.AddSeconds(5));
                Log.WriteInfo(string.Format("PhaHostedService[{0}] GetStationNameEvaluated({1}) : {2}", host_.Id, Context, sv.Value));
            }
            catch (System.Exception exc)
            {
                string errstr = string.Format("PhaHostedService[{0}] GetStationNameEvaluated(): caught exception", host_.Id);
                Log.WriteInfo("{0}", errstr);
                Log.WriteException(exc);
            }
            return sv.Value;
        }

        /// <summary>
        /// Asks the service to send the host status to its gateways again; no reply value is used.
        /// </summary>
        public async Task ResendHostStatusToGateways()
        {
            try
            {
                var client = new PhdService.PhdServiceClient(host_.Channel);
                await client.ResendHostStatusToGatewaysAsync(new Google.Protobuf.WellKnownTypes.Empty(), null, DateTime.UtcNow.AddSeconds(5));
                Log.WriteInfo(string.Format("PhaHostedService[{0}] ResendHostStatusToGateways()", host_.Id));
            }
            catch (System.Exception exc)
            {
                string errstr = string.Format("PhaHostedService[{0}] ResendHostStatusToGateways(): caught exception", host_.Id);
                Log.WriteInfo("{0}", errstr);
                Log.WriteException(exc);
            }
        }

        /// <summary>
        /// Tells the service the system is suspending. Errors are logged and swallowed, so a notice
        /// lost to the five-second deadline goes unreported to the caller.
        /// </summary>
        public async Task SystemSuspend()
        {
            try
            {
                var client = new PhdService.PhdServiceClient(host_.Channel);
                await client.SystemSuspendAsync(new Google.Protobuf.WellKnownTypes.Empty(), null, DateTime.UtcNow.AddSeconds(5));
                Log.WriteInfo(string.Format("PhaHostedService[{0}] SystemSuspend()", host_.Id));
            }
            catch (System.Exception exc)
            {
                string errstr = string.Format("PhaHostedService[{0}] SystemSuspend(): caught exception", host_.Id);
                Log.WriteInfo("{0}", errstr);
                Log.WriteException(exc);
            }
        }

        /// <summary>
        /// Counterpart of SystemSuspend, with the same deadline and error handling.
        /// </summary>
        public async Task SystemResume()
        {
            try
            {
                var client = new PhdService.PhdServiceClient(host_.Channel);
                await client.SystemResumeAsync(new Google.Protobuf.WellKnownTypes.Empty(), null, DateTime.UtcNow.AddSeconds(5));
                Log.WriteInfo(string.Format("PhaHostedService[{0}] SystemResume()", host_.Id));
            }
            catch (System.Exception exc)
            {
                string errstr = string.Format("PhaHostedService[{0}] SystemResume(): caught exception", host_.Id);
                Log.WriteInfo("{0}", errstr);
                Log.WriteException(exc);
            }
        }

        /// <summary>
        /// Starts a gateway test. The result does not come back from this call but later through
        /// TestGatewayResult, which raises TestGatewayConnectionReport.
        /// </summary>
        public async Task TestGateway(string Protocol, int Port, string StationSpecifier)
        {
            try
            {
                var client = new PhdService.PhdServiceClient(host_.Channel);

                // ProtocolAndPort.ToString packs Protocol and Port into the single Protocol string
                // field. NotifyTestGatewayConnectionReport unpacks it again, so both sides must
                // agree on that format.
                var protoport = new ProtocolAndPort(Protocol, Port);

                var msg = new Phd.TestGatewayMessage
                {
                    Protocol = protoport.ToString(),
                    Gateway = StationSpecifier,
                    HResult = 0,
                    Message = "",
                    CertErrorJson = "",
                    Socket = host_.Socket
                };

                // Thirty seconds here, longer than the deadlines on the settings calls.
                await client.TestGatewayAsync(msg, null, DateTime.UtcNow.AddSeconds(30));
                Log.WriteInfo(string.Format("PhaHostedService[{0}] TestGateway({1})", host_.Id, StationSpecifier));
            }
            catch (System.Exception exc)
            {
                string errstr = string.Format("PhaHostedService[{0}] TestGateway(): caught exception", host_.Id);
                Log.WriteInfo("{0}", errstr);
                Log.WriteException(exc);
            }
        }

        /// <summary>
        /// Cancels a pending gateway test, using the same thirty-second deadline as TestGateway.
        /// </summary>
        public async Task CancelTestGateway()
        {
            try
            {
                var client = new PhdService.PhdServiceClient(host_.Channel);
                await client.CancelTestGatewayAsync(new Google.Protobuf.WellKnownTypes.Empty(), null, DateTime.UtcNow.AddSeconds(30));
                Log.WriteInfo(string.Format("PhaHostedService[{0}] CancelTestGateway()", host_.Id));
            }
            catch (System.Exception exc)
            {
                string errstr = string.Format("PhaHostedService[{0}] CancelTestGateway(): caught exception", host_.Id);
                Log.WriteInfo("{0}", errstr);
                Log.WriteException(exc);
            }
        }

        /// <summary>
        /// Raised from NotifyStatusReportingProgress when progress is pushed in through
        /// StatusReportingProgress.
        /// </summary>
        public event OnStatusReportingProgress StatusReportingProgressEvent;
        /// <summary>
        /// A subscriber exception is caught and logged here, so it never reaches the caller. On a
        /// multicast invocation it does stop any later subscribers from running.
        /// </summary>
        private void NotifyStatusReportingProgress(StatusReportingMessage Msg)
        {
            try
            {
                if (StatusReportingProgressEvent != null)
                {
                    StatusReportingProgressEvent(((ReportingModuleEventCode)Msg.EventCode), Msg.Info);
                }
            }
            catch (System.Exception exc)
            {
                string errstr = string.Format("PhaHostedService[{0}] NotifyStatusReportingProgress(): caught exception", host_.Id);
                Log.WriteInfo("{0}", errstr);
                Log.WriteException(exc);
            }
        }

        /// <summary>
        /// Polls the latest progress once. On failure EventCode becomes -1 and Info carries a fixed
        /// text. Because the failed await never assigned msg, those fields land on the initial
        /// message with code 0 and empty Info.
        /// </summary>
        public async Task<StatusReportingMessage> LastStatusReportingProgress(string Context)
        {
            var ctxmsg = new SettingsContextClientMessage
            {
                Context = Context,
                Settings = "",
                Socket = host_.Socket
            };
            var msg = new StatusReportingMessage
            {
                EventCode = 0,
                Info = ""
            };
            try
            {
                var client = new PhdService.PhdServiceClient(host_.Channel);
                // Ten-second deadline, twice that of the query in CheckStatusReportingProgress.
                msg = await client.LastStatusReportingProgressAsync(ctxmsg, null, DateTime.UtcNow.AddSeconds(10));
            }
            catch (System.Exception exc)
            {
                string errstr = string.Format("PhaHostedService[{0}] LastStatusReportingProgress(): caught exception", host_.Id);
                Log.WriteInfo("{0}", errstr);
                Log.WriteException(exc);
                msg.EventCode = -1;
                msg.Info = "Could not communicate with Host service.";
            }
            return msg;
        }

        /// <summary>
        /// Works like LastStatusReportingProgress, but first waits for the channel to leave the
        /// state read at entry. WaitForStateChangedAsync gets no deadline here, so on a stable
        /// channel this method does not return until the state changes, for example from Ready to
        /// Idle. Only then is the five-second query sent.
        /// </summary>
        public async Task<StatusReportingMessage> CheckStatusReportingProgress(string Context)
        {
            var ctxmsg = new SettingsContextClientMessage
            {
                Context = Context,
                Settings = "",
                Socket = host_.Socket
            };
            var msg = new StatusReportingMessage
            {
                EventCode = 0,
                Info = ""
            };
            try
            {
                var state = host_.Channel.State;
                await host_.Channel.WaitForStateChangedAsync(state);
                var laststate = host_.Channel.State;
                Proxy.Debug.Log.WriteDebug(
                    string.Format("CheckStatusReportingProgress before:{0} after:{1}", state, laststate)
                );
                var client = new PhdService.PhdServiceClient(host_.Channel);
                msg = await client.LastStatusReportingProgressAsync(ctxmsg, null, DateTime.UtcNow.AddSeconds(5));
            }
            catch (System.Exception exc)
            {
                string errstr = string.Format("PhaHostedService[{0}] CheckStatusReportingProgress(): caught exception", host_.Id);
                Log.WriteInfo("{0}", errstr);
                Log.WriteException(exc);
                msg.EventCode = -1;
                msg.Info = "Could not communicate with Host service.";
            }
            return msg;
        }

        /// <summary>
        /// Builds the reply locally without contacting the service: the OS version text from the
        /// platform handler, plus the major, minor and build numbers of the configured version. If
        /// either global throws, the exception is logged and OSVersion stays empty.
        /// </summary>
        public async Task<PlatformInfoMessage> PlatformInfo()
        {
            Log.WriteInfo("PhaHostedService.PlatformInfo()");
            PlatformInfoMessage msg = new PlatformInfoMessage { OSVersion = "" };

            try
            {
                IPrxPlatformInfoHandler handler = PrxPlatformInfo.Global.Handler;
                Version ver = PrxConfig.Global.Version;
                msg.OSVersion = handler.PlatformVersionAsString;
                msg.HostVerMajor = ver.Major;
                msg.HostVerMinor = ver.Minor;
                msg.HostVerBuild = ver.Build;
            }
            catch (System.Exception exc)
            {
                Log.WriteException(exc);
            }
            return msg;
        }

        /// <summary>
        /// Logs before sending, so the exit request is recorded even if the thirty-second call
        /// fails.
        /// </summary>
        public async Task ExitHost()
        {
            try
            {
                var client = new PhdService.PhdServiceClient(host_.Channel);

                string errstr = string.Format("PhaHostedService[{0}] ExitHost()", host_.Id);
                Log.WriteInfo("{0}", errstr);

                await client.ExitHostAsync(new Google.Protobuf.WellKnownTypes.Empty(), null, DateTime.UtcNow.AddSeconds(30));
            }
            catch (System.Exception exc)
            {
                string errstr = string.Format("PhaHostedService[{0}] ExitHost(): caught exception", host_.Id);
                Log.WriteInfo("{0}", errstr);
                Log.WriteException(exc);
            }
        }

        /// <summary>
        /// Stores all four values before calling host_.NotifyStatusUpdate, so anything that call
        /// triggers reads the new state. The returned task is already complete.
        /// </summary>
        public Task<Google.Protobuf.WellKnownTypes.Empty> StatusUpdate(HostState State,
                                                                        HostSharingState Sharing,
                                                                        bool Waiting,
                                                                        StatusReportingModuleState Reporting)
        {
            Proxy.Debug.Log.WriteInfo("PhaHostedService.StatusUpdate(HostState:{0}, Sharing:{1}, Waiting:{2}, Reporting:{3})", State, Sharing, Waiting, Reporting);
            try
            {
                state_ = State;
                sharing_ = Sharing;
                waiting_ = Waiting;
                reporting_ = Reporting;
                host_.NotifyStatusUpdate();
            }
            catch (System.Exception exc)
            {
                Proxy.Debug.Log.WriteException(exc);
            }
            return Task.FromResult(new Google.Protobuf.WellKnownTypes.Empty());
        }

        /// <summary>
        /// One-shot reply to a permission request. It re-enables the screen saver, sends the grant
        /// decision with the stored application and gateway, then unsubscribes itself.
        /// </summary>
        private void PermissionGrantedEventHandler(object sender, PermissionGrantedEventArgs e)
        {
            // send the event back to the remote side
            try
            {
                prxcap_setscreensaveractive(true, false);

                var client = new PhdService.PhdServiceClient(host_.Channel);
                // Synchronous call, unlike the awaited ones elsewhere. It blocks the thread that
                // raised the event for up to five seconds.
                client.PermissionToConnectGranted(
                    new PermissionToConnectMessage
                    {
                        Granted = e.PermissionGranted,
                        Application = application_,
                        Gateway = gateway_
                    },
                    null, DateTime.UtcNow.AddSeconds(5));
            }
            catch (System.Exception exc)
            {
                Proxy.Debug.Log.WriteError("PhaHostedService[{0}].RequestPermissionToConnect caught exception", host_.Id);
                Proxy.Debug.Log.WriteException(exc);
            }
            // This sits outside the try, so the handler is removed even when the reply fails.
            // Without it, each later request would add another subscription, and one grant would
            // send several replies.
            host_.HostUI.PermissionGrantedEvent -= PermissionGrantedEventHandler;
        }

        /// <summary>
        /// Marks the host as waiting, records Application and Gateway for the grant reply, and
        /// subscribes the handler before asking HostUI, so a decision raised during
        /// RequestPermissionToConnectEx is not missed. The returned task completes at once, and the
        /// decision goes back separately through PermissionGrantedEventHandler.
        /// </summary>
        public Task<Google.Protobuf.WellKnownTypes.Empty> RequestPermissionToConnect(string Application, int Permission, int Timeoutsecs, string Gateway)
        {
            try
            {
                waiting_ = true;
                application_ = Application;
                gateway_ = Gateway;
                // The configured permission read here is only logged; HostUI receives the
                // Permission argument instead.
                int perm = Proxy.Mono.Host.PhSettings.Settings.Instance.Permission;
                // Counts as a pre-login session when there is no user name or the process runs as
                // the platform's system user name.
                bool preloginsession = String.IsNullOrEmpty(System.Environment.UserName) ||
                            System.Environment.UserName == PrxPlatformInfo.Global.Handler.SystemUserName;

                Proxy.Debug.Log.WriteInfo("PhaHostedService.RequestPermissionToConnect(Application:{0}, Gateway:{1}), in PreLoginSession: {2}, Permission:{3}",
                    Application, Gateway, preloginsession ? "Yes" : "No", perm);

                host_.HostUI.PermissionGrantedEvent += PermissionGrantedEventHandler;
                // Disables the screen saver while the request is pending, passing the pre-login
                // flag on to the native call.
                prxcap_setscreensaveractive(false, preloginsession);
                host_.HostUI.RequestPermissionToConnectEx(Application, Permission, Timeoutsecs, null, Gateway);
            }
            catch (System.Exception exc)
            {
                Proxy.Debug.Log.WriteException(exc);
            }

            return Task.FromResult(new Google.Protobuf.WellKnownTypes.Empty());
        }

        /// <summary>
        /// Forwards a title and text to HostUI. Errors are logged, and the reply is empty either
        /// way.
        /// </summary>
        public Task<Google.Protobuf.WellKnownTypes.Empty> UserNotification(string Title, string Text)
        {
            Proxy.Debug.Log.WriteInfo("PhaHostedService.UserNotification(Title:{0}, Text:{1})", Title, Text);
            try
            {
                host_.HostUI.UserNotification(Title, Text);
            }
            catch (System.Exception exc)
            {
                Proxy.Debug.Log.WriteException(exc);
            }
            return Task.FromResult(new Google.Protobuf.WellKnownTypes.Empty());
        }

        /// <summary>
        /// Reports false when HostUI throws, so a failure reads the same as an awake screen.
        /// </summary>
        public Task<Google.Protobuf.WellKnownTypes.BoolValue> IsScreenAsleep()
        {
            bool bval = false;
            try
            {
                bval = host_.HostUI.ScreenIsAsleep;
            }
            catch (System.Exception exc)
            {
                Proxy.Debug.Log.WriteException(exc);
            }
            Proxy.Debug.Log.WriteInfo("PhaHostedService.IsScreenAsleep() returning {0}", bval);
            return Task.FromResult(new Google.Protobuf.WellKnownTypes.BoolValue { Value = bval });
        }

        /// <summary>
        /// The cast to IHostUIEx throws if HostUI does not implement that interface. The exception
        /// is caught and logged like any other, and an empty reply still goes back.
        /// </summary>
        public Task<Google.Protobuf.WellKnownTypes.Empty> ViewerEnteredJoint(WireProtocolViewerEnteredJointArgs Viewer,
                                                                              string Gateway,
                                                                              gRPCHostApplicationType AppType)
        {
            Proxy.Debug.Log.WriteInfo("PhaHostedService.ViewerEnteredJoint(DisplayName:{0})", Viewer.DisplayName);
            try
            {
                ((IHostUIEx)host_.HostUI).ViewerEnteredJoint(Viewer, Gateway, ConvertApplicationType(AppType));
            }
            catch (System.Exception exc)
            {
                Proxy.Debug.Log.WriteException(exc);
            }
            return Task.FromResult(new Google.Protobuf.WellKnownTypes.Empty());
        }

        /// <summary>
        /// Mirror of ViewerEnteredJoint, using the same argument type for the viewer that leaves.
        /// </summary>
        public Task<Google.Protobuf.WellKnownTypes.Empty> ViewerLeftJoint(WireProtocolViewerEnteredJointArgs Viewer,
                                                                           string Gateway,
                                                                           gRPCHostApplicationType AppType)
        {
            Proxy.Debug.Log.WriteInfo("PhaHostedService.ViewerLeftJoint(DisplayName:{0})", Viewer.DisplayName);
            try
            {
                ((IHostUIEx)host_.HostUI).ViewerLeftJoint(Viewer, Gateway, ConvertApplicationType(AppType));
            }
            catch (System.Exception exc)
            {
                Proxy.Debug.Log.WriteException(exc);
            }
            return Task.FromResult(new Google.Protobuf.WellKnownTypes.Empty());
        }

        /// <summary>
        /// Maps the wire enum onto the host enum: three values have cases, and any other value
        /// becomes none.
        /// </summary>
        static private HostApplicationType ConvertApplicationType(gRPCHostApplicationType type)
        {
            switch (type)
            {
                case gRPCHostApplicationType.RemoteControl: return HostApplicationType.RemoteControl;
                case gRPCHostApplicationType.Clipboard: return HostApplicationType.Clipboard;
                case gRPCHostApplicationType.Terminal: return HostApplicationType.Terminal;
                default:
                    return HostApplicationType.none;
            }
        }

        /// <summary>
        /// Logs the id as a Guid or an integer depending on IsGuid, then passes the whole event on
        /// unchanged.
        /// </summary>
        public Task<Google.Protobuf.WellKnownTypes.Empty> FyiMedControlId(WireProtocolFyiControlIdEventArgs ev)
        {
            Proxy.Debug.Log.WriteInfo("PhaHostedService.FyiMedControlId(ControlId:{0})", ev.IsGuid ? ev.ControlIdGuid.ToString() : ev.ControlId.ToString());
            try
            {
                ((IHostUIEx)host_.HostUI).FyiMedControlId(ev);
            }
            catch (System.Exception exc)
            {
                Proxy.Debug.Log.WriteException(exc);
            }
            return Task.FromResult(new Google.Protobuf.WellKnownTypes.Empty());
        }

        /// <summary>
        /// Converts the application type and hands the remaining identity fields to HostUI as they
        /// are.
        /// </summary>
        public Task<Google.Protobuf.WellKnownTypes.Empty> ClientApplicationDisconnected
            (gRPCHostApplicationType AppType, string AuthenticatedName, string Address, Guid ProcessId, string DisplayName)
        {
            Proxy.Debug.Log.WriteInfo("PhaHostedService.ClientApplicationDisconnected(AppType:{0}, ProcessId:{1}, DisplayName:{2})", AppType, ProcessId, DisplayName);
            try
            {
                ((IHostUIEx)host_.HostUI).ClientApplicationDisconnected(ConvertApplicationType(AppType), AuthenticatedName, Address, ProcessId, DisplayName);
            }
            catch (System.Exception exc)
            {
                Proxy.Debug.Log.WriteException(exc);
            }
            return Task.FromResult(new Google.Protobuf.WellKnownTypes.Empty());
        }

        /// <summary>
        /// Passes the changed setting's ID on to host_.NotifySettingsChanged.
        /// </summary>
        public Task<Google.Protobuf.WellKnownTypes.Empty> SettingsChanged(int ID)
        {
            Proxy.Debug.Log.WriteInfo("PhaHostedService.SettingsChanged(DispID:{0})", ID);
            try
            {
                host_.NotifySettingsChanged(ID);
            }
            catch (System.Exception exc)
            {
                Proxy.Debug.Log.WriteException(exc);
            }
            return Task.FromResult(new Google.Protobuf.WellKnownTypes.Empty());
        }

        /// <summary>
        /// Raised only from NotifyTestGatewayConnectionReport, after the result has been unpacked.
        /// </summary>
        public event OnTestGatewayConnectionReport TestGatewayConnectionReport;
        /// <summary>
        /// Reverses the packing done in TestGateway: ProtocolAndPort parses the combined string
        /// back into protocol and port. An empty CertErrorJson gives a null CertError. Otherwise
        /// the text must parse to a JSON object, because the cast throws for any other JSON value,
        /// and that exception ends in the log with no event raised.
        /// </summary>
        private void NotifyTestGatewayConnectionReport(Phd.TestGatewayMessage Result)
        {
            try
            {
                if (TestGatewayConnectionReport != null)
                {
                    var portprot = new ProtocolAndPort(Result.Protocol);
                    var json_value = (Result.CertErrorJson.Length == 0 ?
                        null : System.Json.JsonValue.Load(new System.IO.StringReader(Result.CertErrorJson)));
                    var ceobj = (json_value == null ?
                        null : Proxy.Mono.Host.PhSettings.PrxCertErrorJson.DeserializeProxyCertError((System.Json.JsonObject)json_value));

                    TestGatewayConnectionReport(
                        portprot.Protocol,
                        portprot.Port,
                        Result.Gateway,
                        Result.HResult,
                        Result.Message,
                        ceobj
                    );
                }
            }
            catch (System.Exception exc)
            {
                string errstr = string.Format("PhaHostedService[{0}] NotifyTestGatewayConnectionReport(): caught exception", host_.Id);
                Log.WriteInfo("{0}", errstr);
                Log.WriteException(exc);
            }
        }

        /// <summary>
        /// Entry point for the test result sent back after TestGateway. The event fires only if
        /// something has subscribed.
        /// </summary>
        public Task<Google.Protobuf.WellKnownTypes.Empty> TestGatewayResult(Phd.TestGatewayMessage Result)
        {
            Proxy.Debug.Log.WriteInfo("PhaHostedService.TestGatewayResult(Gateway:{0}, Result:{1})", Result.Gateway, Result.HResult);
            try
            {
                NotifyTestGatewayConnectionReport(Result);
            }
            catch (System.Exception exc)
            {
                Proxy.Debug.Log.WriteException(exc);
            }
            return Task.FromResult(new Google.Protobuf.WellKnownTypes.Empty());
        }


        /// <summary>
        /// Entry point for pushed progress, which is forwarded to StatusReportingProgressEvent.
        /// </summary>
        public Task<Google.Protobuf.WellKnownTypes.Empty> StatusReportingProgress(StatusReportingMessage Result)
        {
            Proxy.Debug.Log.WriteInfo("PhaHostedService.StatusReportingProgress(EventCode:{0}, Info:{1})", Result.EventCode, Result.Info);
            try
            {
                NotifyStatusReportingProgress(Result);
            }
            catch (System.Exception exc)
            {
                Proxy.Debug.Log.WriteException(exc);
            }
            return Task.FromResult(new Google.Protobuf.WellKnownTypes.Empty());
        }

        /// <summary>
        /// HostPIN is masked in the log. The HostUI call runs on a thread-pool task that is not
        /// awaited, so this method returns before that call finishes. Exceptions from it stay in
        /// that task; the catch below covers only starting the task.
        /// </summary>
        public Task<Google.Protobuf.WellKnownTypes.Empty> SettingsContextAdded(string Context, string WorkstationID, string HostPIN)
        {
            Proxy.Debug.Log.WriteInfo("PhaHostedService.SettingsContextAdded(Context:{0} WorkstationID:{1} HostPIN:{2})", Context, WorkstationID, "****");
            try
            {
                // Do not block if something is listening in .NET.
                Task.Run(() => ((IHostUIEx)host_.HostUI).SettingsContextAdded(Context, WorkstationID, HostPIN));
            }
            catch (System.Exception exc)
            {
                Proxy.Debug.Log.WriteException(exc);
            }
            return Task.FromResult(new Google.Protobuf.WellKnownTypes.Empty());
        }

        /// <summary>
        /// Unlike SettingsContextAdded, this calls HostUI directly and returns only after it
        /// finishes.
        /// </summary>
        public Task<Google.Protobuf.WellKnownTypes.Empty> SettingsContextDeleted(string Context)
        {
            Proxy.Debug.Log.WriteInfo("PhaHostedService.SettingsContextDeleted(Context:{0})", Context);
            try
            {
                ((IHostUIEx)host_.HostUI).SettingsContextDeleted(Context);
            }
            catch (System.Exception exc)
            {
                Proxy.Debug.Log.WriteException(exc);
            }
            return Task.FromResult(new Google.Protobuf.WellKnownTypes.Empty());
        }
    }
}
