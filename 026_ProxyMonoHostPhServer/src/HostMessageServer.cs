/*
 * Implements the host side of one incoming message-server connection: it fills in the peer's
 * details and reports the connection's open and close to the server's status reporting. Start
 * records the peer, protocol and gateway context before the base server starts. The gateway may
 * later mark the connection as a control connection or mark its host status process complete,
 * which changes how the close is reported. OnDisconnect unregisters it and runs CloseData, whose
 * reporting happens only once even if CloseData runs again.
 */
using System;
using System.Threading;
using Proxy.Mono.Utility;
using Proxy.Mono.Utility.PrxLog;
using Proxy.Mono.Host.PhSettings;
using Proxy.Mono.Transport.MsgServer;
using System.Linq;

namespace Proxy.Mono.Host.PhServer
{
    public class HostMessageServer : MessageServer
    {
        int m_eNotify;

        int m_dwReportAgainTime;
        bool m_bHostStatusProcessComplete;
        /// <summary>
        /// This and m_dwCloseDataProcessed are 0/1 flags set with Interlocked.Exchange, so start
        /// processing and close reporting each happen once across threads.
        /// </summary>
        int m_dwStartProcessed;
        int m_dwCloseDataProcessed;

        DateTime m_ftStart;

        string m_bstrName;
        string m_sAuthPackageName;
        string m_sClientDisplayName;
        string m_sProtocol;
        string m_sAddress;
        string m_sWorkstationID;
        bool m_bIsEncrypted;

        string m_bstrEncryptionDescription;

        string m_bstrAppName;
        bool m_bIsGatewayControlConnection;
        public Guid ID { get; set; }

        bool m_bIsInbound;

        string m_bstrReference;
        InstanceLogger instanceLogger;

        public HostMessageServer() : base() 
        {
            // Each instance gets its own ID, which is used in log lines.
            this.ID = Guid.NewGuid();
            Log.WriteDebug("HostMessageServer[0x{0:x}] ID:{1}", GetHashCode(), this.ID);

            m_bIsGatewayControlConnection = false;
            m_bIsInbound = true;
            m_dwReportAgainTime = 0;
            m_bHostStatusProcessComplete = false;
            m_dwStartProcessed = 0;
            m_dwCloseDataProcessed = 0;

            // Request targets 2 and 1 are served by an RpcServer and a DbServer over the shared
            // directories of Server.Instance.
            RegisterRequestTarget(2, new RpcServer(Server.Instance.RpcDirectory));
            RegisterRequestTarget(1, new DbServer(Server.Instance.DbDirectory));
        }
        
        ~HostMessageServer()
        {
            Log.WriteDebug("~HostMessageServer[0x{0:x}]", GetHashCode());
        }
        
        void PopulateMembersFromNetSessionMgr()
        {
            
            // The start time is recorded even when there is no current connection.
            m_ftStart = DateTime.UtcNow;
            if (CurrentConnection != null)
            {
                this.m_bstrName             = CurrentConnection.Peer.UserName;
                this.m_sAuthPackageName     = CurrentConnection.Peer.AuthPackageName;
                this.m_sProtocol            = CurrentConnection.Protocol;
                this.m_sAddress             = CurrentConnection.Peer.Address;
                this.m_sWorkstationID       = CurrentConnection.Peer.WorkstationID.EnsureWorkstationIDPrefix();
                this.m_bIsEncrypted         = CurrentConnection.Peer.IsEncrypted;

                m_bstrReference = CurrentConnection.Reference;
                m_sClientDisplayName = CurrentConnection.Peer.DisplayName;
                // A reference such as "GW1|rest" names a gateway config by its part before the
                // first '|'; a reference without '|' sets no context.
                if (m_bstrReference.Contains('|'))
                {
                    var reference = m_bstrReference.Split('|')[0];
                    var gatewayConfig = Settings.Instance.GatewayConfigs.ByKey(reference); 

                    // Only a non-root context is passed on to the application parameters; a root
                    // or unknown gateway leaves them unset.
                    if (gatewayConfig != null && gatewayConfig.SettingsContext != null && gatewayConfig.SettingsContext != "" && gatewayConfig.SettingsContext != "Root")
                    {
                        Log.WriteDebug("HostMessageServer[0x{0:x}].PopulateMembersFromNetSessionMgr setting context for new msgserver to {1}", this.GetHashCode(), gatewayConfig.SettingsContext);
                        this.ApplicationParameters["context"] = gatewayConfig.SettingsContext;
                        this.ApplicationParameters["transience"] = 5u.ToString();
                    }
                }
            }

            // Marked as processed even without a connection, so CloseData does not repeat this
            // step.
            Interlocked.Exchange(ref m_dwStartProcessed, 1);
        }

        public override Int32 Start()
        {
            // The members must be filled before base.Start runs.
            PopulateMembersFromNetSessionMgr();
            return base.Start();
        }
        
        protected override void OnDisconnect()
        {   
            // Unregistered before CloseData, so the manager no longer lists it while the close is
            // reported.
            HostMessageServerManager.Instance.UnregisterMessageServer(this);
            CloseData(-1073430523); // RPC_E_SERVER_DIED_DNE
        }

        protected override void CloseData(Int32 ErrorCode)
        {
            Log.WriteDebug(0x8000ul, "CloseData ID({0}), ErrorCode(0x{1:X})", ID, ErrorCode);

            // Only the first CloseData call reports; later calls go straight to base.CloseData.
            if (Interlocked.Exchange(ref m_dwCloseDataProcessed, 1) == 0)
            {
                // If Start never ran, the members are filled now and an open is reported with this
                // error code, so the close reported below always follows a reported open.
                if (Interlocked.Exchange(ref m_dwStartProcessed, 1) == 0)
                {
                    PopulateMembersFromNetSessionMgr();
                    Server.StatusReport.StatusReportProcessOpenAdminConnection(this, false, ErrorCode, false, STATRPT_CTX.STATRPT_CTX_CLOSEDATA);
                }

                var bGatewayv704 = false;
                long version;
                version = 7L;
                // With version 7, the flag is true for a gateway control connection or when the
                // host status process never completed.
                if (version >= 7L)
                {
                    bGatewayv704 = m_bIsGatewayControlConnection || !m_bHostStatusProcessComplete;
                }
                else
                {
                    bGatewayv704 = m_bIsGatewayControlConnection || m_lPutMessageDbRowCounter == 0;
                }
                // The detail line is logged only when the status report call returns true.
                if (Server.StatusReport.StatusReportProcessClosedAdminConnection(this, bGatewayv704, 0))
                {
                    Log.WriteInfo(0x40000ul, "CloseData ID({0}) on status connection: bGatewayv704={1}, m_bIsGatewayControlConnection = {2}, m_bHostStatusProcessComplete = {3}, m_lPutMessageCounter = {4}, m_lPutMessageDbRowCounter = {5}", ID,
                            version >= 7, m_bIsGatewayControlConnection, m_bHostStatusProcessComplete, m_lPutMessageCounter, m_lPutMessageDbRowCounter);
                }

            }

            // Runs on every call, including repeated ones.
            base.CloseData(ErrorCode);
        }
    
        public void SetAppName(string lpszAppName)
        {
            Log.WriteInfo(0x100000ul, "SetAppName ID({0}), AppName({1})", ID, lpszAppName);
            m_bstrAppName = lpszAppName;
        }

        /// <summary>
        /// Sets both the control-connection flag and the completion flag, so a later CloseData
        /// computes bGatewayv704 as true, then reports the open with a zero result code.
        /// </summary>
        public void MarkAsGWSControlConnection()
        {
            var context = "Root";
            this.ApplicationParameters.TryGetValue("context", out context);
            Log.WriteInfo(0x40000ul, "MarkAsGWSControlConnection ID({0}) for Gateway {1} at {2} in context {3})", this.ID, m_sClientDisplayName, m_sAddress, context);
            m_bIsGatewayControlConnection = true;
            m_bHostStatusProcessComplete = true;
            m_eNotify = 0;
            Server.StatusReport.StatusReportProcessOpenAdminConnection(this, m_bIsGatewayControlConnection, 0, false, STATRPT_CTX.STATRPT_CTX_RPCCALL);
        }

        /// <summary>
        /// The connection becomes a control connection only when asked, but it is always marked
        /// complete and keeps the report-again time. The open is reported again with the given
        /// reason code.
        /// </summary>
        public void MarkHostStatusProcessComplete(bool bMarkAsGWSControlConnection, int hrCtrlConnReason, int dwReportAgainTime)
        {
            var context = "Root";
            this.ApplicationParameters.TryGetValue("context", out context);
            Log.WriteInfo(0x40000ul, "MarkHostStatusProcessComplete ID({0}) (bKeep={1}, hrCtrlConnReason=0x{2:X}, dwReportAgain={3}) (for GWS {4} at {5} in context {6})", ID, bMarkAsGWSControlConnection, hrCtrlConnReason, dwReportAgainTime, m_sClientDisplayName, m_sAddress, context);

            if (bMarkAsGWSControlConnection)
            {
                m_bIsGatewayControlConnection = true;
                m_eNotify = 0;
            }
            m_dwReportAgainTime = dwReportAgainTime;
            m_bHostStatusProcessComplete = true;
            Server.StatusReport.StatusReportProcessOpenAdminConnection(this, m_bIsGatewayControlConnection, hrCtrlConnReason, false, STATRPT_CTX.STATRPT_CTX_MARKCOMPLETE);
        }

        /// <summary>
        /// Passes this connection to the server's status report to evaluate again.
        /// </summary>
        public void ReEvaluateSecurityModel()
        {
            Server.StatusReport.StatusReportReEvaluateSecurityModel(this);
        }

        public bool IsGatewayControlConnection
        {
            get { return m_bIsGatewayControlConnection; }
        }

        InstanceLogger Log
        {
            get
            {
                if (instanceLogger == null)
                {
                    instanceLogger = new InstanceLogger(Debug.Log, this);
                }

                return instanceLogger;
            }
        }
    }

    public class HostMessageServerListener : MessageServerListener
    {
        /// <summary>
        /// Returns a new HostMessageServer whenever the base listener asks for one.
        /// </summary>
        protected override MessageServer CreateMessageServer()
        {
            return new HostMessageServer();
        }
    }
}
