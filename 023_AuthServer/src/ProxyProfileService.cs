/*
 * Issues profile claims by copying every claim already on the authenticated subject into the
 * response, after debug-logging the subject, the requested claim types and the client. The
 * requested types are only logged and do not filter what is issued.
 */
using Duende.IdentityServer.Extensions;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Services;
using System.Security.Claims;

namespace AuthServer
{
    public class ProxyProfileService : DefaultProfileService
    {
        public ProxyProfileService(Microsoft.Extensions.Logging.ILogger<DefaultProfileService> logger)
      : base(logger)
        {
        }

        public override Task GetProfileDataAsync(ProfileDataRequestContext context)
        {
            LogManager.PrxLog.WriteDebug("GetProfileDataAsync:");
            LogManager.PrxLog.WriteDebug("Subject = {0}", context.Subject.GetSubjectId());
            LogManager.PrxLog.WriteDebug("Requested Claim Types = {0}", context.RequestedClaimTypes.ToSpaceSeparatedString());
            LogManager.PrxLog.WriteDebug("Client = {0}", context.Client.ClientId);

            context.LogProfileRequest(Logger);

            var claimTask = GetClaimsAsync(context);
            // GetClaimsAsync awaits nothing, so Result returns at once. Contains compares Claim
            // objects by reference, so only an instance already issued is skipped, not an equal
            // copy.
            foreach (Claim c in claimTask.Result)
            {
                if (!context.IssuedClaims.Contains(c))
                {
                    context.IssuedClaims.Add(c);
                }
            }

            context.LogIssuedClaims(Logger);

            return Task.CompletedTask;
        }

        private async Task<IEnumerable<Claim>> GetClaimsAsync(ProfileDataRequestContext context)
        {
            var subjectId = context.Subject.GetSubjectId();
            Logger.LogInformation("GetClaimsAsync sub={0} claims={1}", subjectId, context.Subject.Claims);
            

            return context.Subject.Claims;
        }
    }
}
