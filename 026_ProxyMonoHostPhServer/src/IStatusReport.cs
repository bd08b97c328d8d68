using System;
using Proxy.Mono.Transport.MsgServer;
using Proxy.Mono.Host.PhSettings;

namespace Proxy.Mono.Host.PhServer 
{
        /// <summary>
        /// In C++, a "STATRPT_CTX" stucture was a (dynamic) object containing the state associated with an "csExchangeString" call.
        /// </summary>
        public enum STATRPT_CTX
                {
                        /// <summary>
                        /// Values start at 1, so a default (zero) STATRPT_CTX matches no named
                        /// member and can be told apart from a real caller context.
                        /// </summary>
                        STATRPT_CTX_INIT =1,
                        STATRPT_CTX_CLOSEDATA =2,
                        /// <summary>
                        /// The numeric values are explicit, so code that stores or compares them as
                        /// integers keeps working if members are reordered.
                        /// </summary>
                        STATRPT_CTX_RPCCALL =3,
                        /// <summary>
                        /// STATRPT_CTX_MARKCOMPLETE is the highest value; range checks on a caller
                        /// context should treat 1 to 4 as the valid span.
                        /// </summary>
                        STATRPT_CTX_MARKCOMPLETE =4
                }

    /// <summary>
    /// Implementations pair StatusReportStartup with StatusReportShutdown; the other members report
    /// over connections and settings that the startup call is meant to have prepared.
    /// </summary>
    public interface IStatusReport
    {

        /// <summary>
        /// Init(): startup all necessary resources 
        /// </summary>
        void StatusReportStartup();

        /// <summary>
        /// Deinit():  free all resources of the modules
        /// </summary>
        void StatusReportShutdown();

                /// <summary>
                /// UpdateStatusReportAtInterrupt() - to determine, at time of the interrupt, whether we should 
                /// initiate a shutdown, to minimize the number of PHNT_SHUTDOWN events recorded.
                /// </summary>
                /// <param name="dwEvent"></param>
                void UpdateStatusReportAtInterrupt(uint dwEvent);

                /// <summary>
                /// Post Phx events to evaluate the transition to the new status report modulel state.
                /// </summary>
                /// <param name="dwEvent"></param>
                void UpdateStatusReportInternal(uint dwEvent);

                /// <summary>
                /// Send a PHNT_CONFIGURATION message to the Enlist one.
                /// </summary>
                void UpdateStatusReportConfiguration();

                /// <summary>
                /// call the thread waiting for the shutdown to let it abort it's waiting.
                /// </summary>
                void AbortShutdownWait();

                /// <summary>
                /// Process the control connection and send phnt_startup messages to the Enlist one.
                /// </summary>
                void StatusReportProcessOpenAdminConnection(HostMessageServer pServer, bool bIsControlConnection, Int32 hrCtrlConnReason, Boolean bFirstCall, STATRPT_CTX caller);

        /// <summary>
        /// Report a PHNT_SHUTDONW to the message server.
        /// </summary>
        /// <param name="pServer"></param>
        /// <param name="bNeedToReconnectToGateway"></param>
        /// <param name="dwReportAgainTime"></param>
        /// <returns></returns>
                bool StatusReportProcessClosedAdminConnection(HostMessageServer pServer, bool bNeedToReconnectToGateway, int dwReportAgainTime);

                /// <summary>
                /// after a security trust model change was detected, re-evaluate secruity modes
                /// and adjust filter accordingly.
                /// </summary>
                /// <param name="pServer"></param>
                void StatusReportReEvaluateSecurityModel(MessageServer pServer);

        /// <summary>
        /// Callback called when a new message server is connected. It send status report event to the Enlist.
        /// Return !=0 to close the message server
        /// </summary>
        /// <param name="server"></param>
        int ProcessNewMessageServerConnection(HostMessageServer server);

                /// <summary>
                /// the connection wasn't set up because of a error. Report it to the user.
                /// </summary>
                /// <param name="id"></param>
                /// <param name="e"></param>
                void ProcessMessageServerConnectionError(string id, Exception e);

    } /* end interface StatusReport */
} /* end namespace */
