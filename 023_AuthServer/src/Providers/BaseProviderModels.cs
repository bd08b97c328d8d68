/*
 * Defines the abstract bases that each authentication provider builds on. A settings model keeps
 * its own fields and exposes them as one Parameters string, and a subclass supplies both
 * directions of that conversion. A UI state wraps such a model, and a directory class declares
 * account and group lookups with optional computer lookups. An MFA-only processor splits end-user
 * MFA into a begin call and a completion call. Optional members return empty strings or null, so a
 * provider overrides only what it supports.
 */
using AuthServer.CoreServices;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Proxy.Identity.PIMInterfaceAbstract;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace AuthServer.Providers
{
    public abstract class BaseProviderSettingsModel
    {
        /// <summary>
        /// The getter and setter of Parameters call these two, so whatever format one writes is
        /// what the other is given to parse.
        /// </summary>
        protected abstract string ComputeParametersFromSettings();
        protected abstract void UpdateSettingsFromParameters(string value);

        public required string InstanceName { get; init; }
        public required string UIName { get; init; }
        public required string UIDescription { get; init; }
        public required ProviderType Type { get; init; }
        public required string ProviderId { get; init; }
        public required bool Enabled { get; set; }
        public List<string> AuthoritiesList { get; set; } = new List<string>();

        /// <summary>
        /// Comma-joined view of AuthoritiesList: ["A","B"] gives "A,B" and an empty list gives an
        /// empty string. JsonIgnore means only the list itself is serialized.
        /// </summary>
        [JsonIgnore]
        public string Authorities
        {
            get
            {
                return string.Join(",", AuthoritiesList);
            }
        }

        /// <summary>
        /// Nothing is stored here: each read recomputes from the current settings and each write is
        /// parsed into them. JsonIgnore keeps the same data from being written to JSON twice.
        /// </summary>
        [JsonIgnore]
        public string Parameters
        {
            get
            {
                return ComputeParametersFromSettings();
            }
            set
            {
                UpdateSettingsFromParameters(value);
            }
        }

        /// <summary>
        /// The base rule is only the Enabled flag, and overrides can add validity checks on top of
        /// it.
        /// </summary>
        [JsonIgnore]
        public virtual bool IsEnabledAndValid => Enabled;

        /// <summary>
        /// This and RefreshCachedData return an empty string by default, and a string is the only
        /// result either one defines.
        /// </summary>
        public virtual string TestSettingsConfiguration()
        {
            return string.Empty;
        }

        public virtual string RefreshCachedData(bool bForceRefresh = true)
        {
            return string.Empty;
        }
    }

    public abstract class BaseProviderUIState
    {
        /// <summary>
        /// SetsRequiredMembers lets callers construct with new X(model) alone, because this
        /// constructor assigns the required Model.
        /// </summary>
        [SetsRequiredMembers]
        public BaseProviderUIState(BaseProviderSettingsModel m)
        {
            Model = m;
        }

        public required BaseProviderSettingsModel Model { get; set; }

        public abstract Dictionary<string, UIDefinition> GetProviderSettingsUI();
    }

    public abstract class BaseProviderDirectory
    {
        public abstract Task<string> TestClientApplicationAccess();
        public virtual void InvalidateTokenCache() { }
        public abstract Task<string> GetAccountAuthorities();
        public abstract Task<string> GetUserGroups(string userid);

        /// <summary>
        /// Optional computer lookups: the base returns null here and empty strings for the two
        /// below, so a directory without computer support needs no override.
        /// </summary>
        public virtual async Task<string> GetComputerAuthorities()
        {
            return await Task.FromResult((string)null);
        }

        public virtual async Task<string> GetDistinguishedNameForComputer(string dnsname, string MachineName)
        {
            return await Task.FromResult(string.Empty);
        }

        public virtual async Task<string> GetMembershipsForComputer(string dnsname, string MachineName)
        {
            return await Task.FromResult(string.Empty);
        }

        public abstract Task<PIMAccountCollection> SearchForAccountsAsync(string Authority, string SearchTextParameter, PIMSearchFlags Flags, int SizeLimit);
    }

    /// <summary>
    /// MFA is split into two calls that take the same session, username and state. The completion
    /// call also receives mfastate and the user's code and reports its outcome as a string.
    /// </summary>
    public abstract class BaseMFAOnlyProcessor
    {
        public abstract Task<string> TestClientApplicationAccess();

        public abstract Task<IActionResult> BeginEndUserMFA(ISession session, string username, object state);

        public abstract Task<string> CompleteEndUserMFA(ISession session, string username, object state, string mfastate, string code);
    }

}
