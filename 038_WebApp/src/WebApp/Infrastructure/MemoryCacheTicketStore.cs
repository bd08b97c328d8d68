using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.Extensions.Caching.Memory;

namespace WebApp.Infrastructure
{
    /// <summary>
    /// Keeps the authentication tickets in this process's memory, so the cookie carries only a key.
    /// A ticket is kept until it expires; all are lost when the process restarts.
    /// </summary>
    public class MemoryCacheTicketStore : ITicketStore
    {
        private const string KeyPrefix = "AuthSessionStore-";
        private readonly IMemoryCache _cache = new MemoryCache(new MemoryCacheOptions());

        public async Task<string> StoreAsync(AuthenticationTicket ticket)
        {
            string key = KeyPrefix + Guid.NewGuid().ToString("N");
            await RenewAsync(key, ticket);
            return key;
        }

        public Task RenewAsync(string key, AuthenticationTicket ticket)
        {
            MemoryCacheEntryOptions options = new MemoryCacheEntryOptions();
            if (ticket.Properties.ExpiresUtc.HasValue)
            {
                options.SetAbsoluteExpiration(ticket.Properties.ExpiresUtc.Value);
            }
            _cache.Set(key, ticket, options);
            return Task.CompletedTask;
        }

        public Task<AuthenticationTicket> RetrieveAsync(string key)
        {
            return Task.FromResult(_cache.Get<AuthenticationTicket>(key));
        }

        public Task RemoveAsync(string key)
        {
            _cache.Remove(key);
            return Task.CompletedTask;
        }
    }
}
