/*
 * Fetches one gateway record through the inherited Db object and copies it into a new Gateway
 * entity. Any failure in the query or the copy is rethrown as a ProxyDataException, with the
 * original exception kept as the inner one.
 */
using System;
using System.Linq;
using Proxy.Entity.Gateway;
using Proxy.PrxException;

namespace Proxy.Data
{
    public class PrxGatewayDataManager : ProxyDataManager
    {
        public PrxGatewayDataManager()
            : base()
        {
        }

        public Gateway GetGateway(Guid? gatewayId)
        {
            try
            {
                // FirstOrDefault gives null when nothing matches, so the property reads below then
                // throw, and the catch reports that as a ProxyDataException.
                GatewayView gateway = Db.GetGateway(gatewayId).FirstOrDefault();
                Gateway gatewayEntity = new Gateway()
                {
                    GatewayId = gateway.GatewayId,
                    DisplayName = gateway.ServerName,
                    ServerName = gateway.ServerName,
                    RunAs = gateway.RunAs,
                    GatewayVersion = gateway.GatewayVersion
                };

                return gatewayEntity;
            }
            catch (Exception ex)
            {
                throw new ProxyDataException("Error reading gateway data", ex);
            }
        }
    }
}
