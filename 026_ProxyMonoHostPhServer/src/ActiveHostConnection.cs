/*
 * Wraps a message-server connection. On creation it starts an RPC that sends a newly generated id,
 * and it later exposes the client id the peer returns.
 */
using System;
using Proxy.Mono.Utility;
using Proxy.Mono.Transport.MsgServer;

namespace Proxy.Mono.Host.PhServer
{
    public class ActiveHostConnection
    {
        public ActiveHostConnection(MessageServer server)
        {
            id_ = Guid.NewGuid();
            // InvokeNoWait sends the call and returns before any reply arrives; the client kept in
            // exchangeIDs_ later holds the result.
            RpcClient pc = new RpcClient(server, 3u);
            pc.AddParam(id_.ToString());
            pc.AddOutParam((byte)'B');
            pc.InvokeNoWait();
            exchangeIDs_ = pc;
            server_ = server;
        }

        public string ClientID
        {
            get
            {
                // Returns index 1 of the RPC's result parameters as the client id.
                return (string)((object[])this.exchangeIDs_.ResultParams)[1];
            }
        }

        public void MarkAsGWSControlConnection()
        {
        }

        public void MarkHostStatusProcessComplete(bool bMarkAsGWSControlConnection, int hrReason, int dwReportAgainTime)
        {
        }

        public void SetAppName(string s)
        {
            appName_ = s;
        }

        public void ReEvaluateSecurityModel()
        {
        }

        private string appName_;
        private bool isControlConnection_;
        private bool isHostStatusProcessComplete_;
        private RpcClient exchangeIDs_;
        private MessageServer server_;
        private Guid id_;
    }
}
