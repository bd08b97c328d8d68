using System.Threading.Tasks;
using Grpc.Core;
using Phd;

/// <summary>
/// This class implements the gRPC profordwd interface including its business logic.
/// </summary>
internal class PlainGrpcService : gRpcprxcap.gRpcprxcapBase
{
    /// <summary>
    /// Every call completes at once with PrxcapErrorNone; the request and context aren't read, so
    /// any profile, even an empty one, gets the same reply.
    /// </summary>
    public override Task<gRPCProcessMessageResult> ProcessMessage(gRPCUserModeProfile request, ServerCallContext context)
    {
        return Task.FromResult(new gRPCProcessMessageResult { Result = gRPCprxcap_errors.PrxcapErrorNone });  
    }
}
