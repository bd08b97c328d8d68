// Stand-in part of the transport: the protocol, connection, event and exception types that the
// host and client code name.
using System;
using System.Collections.Generic;

namespace Proxy.Mono.Transport.PrxNetClient
{
    public enum TransportProtocols
    {
        Unknown = 0,
        TCP = 1,
        SSL = 2,
        WebSocket = 3,
        VodNet = 4
    }

    /// <summary>
    /// The other end of a connection.
    /// </summary>
    public class PeerInfo
    {
        public string UserName { get; set; } = "";
        public string AuthPackageName { get; set; } = "";
        public string Address { get; set; } = "";
        public string WorkstationID { get; set; } = "";
        public bool IsEncrypted { get; set; }
        public string DisplayName { get; set; } = "";
        public Guid ProcessID { get; set; }
    }

    /// <summary>
    /// One connection: the application it is for, the reference of a reverse connection
    /// ("gatewaykey|..."), the protocol and the peer.
    /// </summary>
    public class ConnectionInfo
    {
        public string Application { get; set; } = "";
        public string Reference { get; set; } = "";
        public string Protocol { get; set; } = "WebSocket";
        public int ActualProtocolVersion { get; set; } = 7;
        public PeerInfo Peer { get; set; } = new PeerInfo();
    }

    public class ConnectedEventArgs : EventArgs
    {
    }

    public class DisconnectedEventArgs : EventArgs
    {
        public DisconnectedEventArgs(int hresult)
        {
            HResult = hresult;
        }

        public int HResult { get; private set; }
    }

    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
        public string SupportedAuthMethods { get; set; }
        public Dictionary<string, string> PimSignonInfo { get; set; }
    }

    public class PrxNetClientException : Exception
    {
        public PrxNetClientException(string message, bool fatal) : base(message)
        {
            Fatal = fatal;
        }

        public PrxNetClientException(string message, int hresult, bool fatal) : base(message)
        {
            HResult = hresult;
            Fatal = fatal;
        }

        public bool Fatal { get; private set; }
    }

    public class UnknownProtocolException : PrxNetClientException
    {
        public UnknownProtocolException() : base("Unknown protocol.", true) { }
    }

    public class TransportClosedException : PrxNetClientException
    {
        public TransportClosedException() : base("The transport is closed.", true) { }
    }

    /// <summary>
    /// A viewer that joined a host application. Its application id is a Guid or a 64-bit number.
    /// </summary>
    public class WireProtocolViewerEnteredJointArgs : EventArgs
    {
        public WireProtocolViewerEnteredJointArgs(Guid appId, Guid wksId, Guid processId, int typeFlags,
            string displayName, string authenticatedName, string protocol, string address)
            : this(true, 0, appId, typeFlags, wksId, processId, displayName, authenticatedName, protocol, address)
        {
        }

        public WireProtocolViewerEnteredJointArgs(long appId, int typeFlags, Guid wksId, Guid processId,
            string displayName, string authenticatedName, string protocol, string address)
            : this(false, appId, Guid.Empty, typeFlags, wksId, processId, displayName, authenticatedName, protocol, address)
        {
        }

        protected WireProtocolViewerEnteredJointArgs(WireProtocolViewerEnteredJointArgs v)
            : this(v.AppIdIsGuid, v.AppId_I64, v.AppId_Guid, v.TypeFlags, v.WksId, v.ProcessId, v.DisplayName, v.AuthenticatedName, v.Protocol, v.Address)
        {
        }

        private WireProtocolViewerEnteredJointArgs(bool isGuid, long appId, Guid appGuid, int typeFlags, Guid wksId,
            Guid processId, string displayName, string authenticatedName, string protocol, string address)
        {
            AppIdIsGuid = isGuid;
            AppId_I64 = appId;
            AppId_Guid = appGuid;
            TypeFlags = typeFlags;
            WksId = wksId;
            ProcessId = processId;
            DisplayName = displayName;
            AuthenticatedName = authenticatedName;
            Protocol = protocol;
            Address = address;
        }

        public bool AppIdIsGuid { get; private set; }
        public long AppId_I64 { get; private set; }
        public Guid AppId_Guid { get; private set; }
        public int TypeFlags { get; private set; }
        public Guid WksId { get; private set; }
        public Guid ProcessId { get; private set; }
        public string DisplayName { get; private set; }
        public string AuthenticatedName { get; private set; }
        public string Protocol { get; private set; }
        public string Address { get; private set; }
    }

    /// <summary>
    /// A viewer that left; it names the viewer as it joined.
    /// </summary>
    public class WireProtocolViewerLeftJointArgs : WireProtocolViewerEnteredJointArgs
    {
        public WireProtocolViewerLeftJointArgs(WireProtocolViewerEnteredJointArgs viewer) : base(viewer)
        {
        }
    }

    /// <summary>
    /// The application id of the viewer that now holds control; zero or an empty Guid for none.
    /// </summary>
    public class WireProtocolFyiControlIdEventArgs : EventArgs
    {
        public WireProtocolFyiControlIdEventArgs(Guid controlId)
        {
            IsGuid = true;
            ControlIdGuid = controlId;
        }

        public WireProtocolFyiControlIdEventArgs(long controlId)
        {
            ControlId = controlId;
        }

        public bool IsGuid { get; private set; }
        public Guid ControlIdGuid { get; private set; }
        public long ControlId { get; private set; }
    }

    public class WireProtocolRestrictRights : EventArgs
    {
        public uint RightsMask { get; set; }
    }

    public class WireProtocolRestrictRightsExtended : EventArgs
    {
        public uint ServiceRightsMask { get; set; }
        public uint AdminRightsMask { get; set; }
    }

    public class WireProtocolRequestCommand : EventArgs
    {
        public int Command { get; set; }
    }

    public static partial class NetSessionMgrDef
    {
        public enum ProgressState
        {
            Idle,
            Connecting,
            Negotiating,
            Connected
        }
    }
}

namespace Proxy.Mono.Transport.PrxNetClient.Asf
{
    /// <summary>
    /// One application option: an id and its bytes.
    /// </summary>
    public class APPOPTION
    {
        public uint AppOptionId { get; set; }
        public byte[] AppOptionData { get; set; }
    }

    public class ASF_FYI_APPOPTIONS
    {
        private readonly APPOPTION[] options;

        public ASF_FYI_APPOPTIONS(APPOPTION[] options)
        {
            this.options = options ?? new APPOPTION[0];
        }

        public APPOPTION[] GetAppOptions()
        {
            return options;
        }
    }

    public class ASF_SYS_REQ_APPOPTIONS : EventArgs
    {
        public APPOPTION[] Options { get; set; }
    }
}
