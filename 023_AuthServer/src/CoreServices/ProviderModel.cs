/*
 * Holds the record for one configured provider instance: its name, identifier, authorities, type,
 * an integer enabled value and optional parameter text. The constructor fills every required
 * property, and SetsRequiredMembers lets callers build one with it and no object initializer.
 */
using System.Diagnostics.CodeAnalysis;

namespace AuthServer.CoreServices
{
    public class ProviderModel
    {
        [SetsRequiredMembers]
        public ProviderModel(string name, string providerid, string authorities, ProviderType type, int enabled, string? parameters)
        {
            InstanceName = name;
            ProviderId = providerid;
            Authorities = authorities;
            Type = type;
            Enabled = enabled;
            Parameters = parameters;
        }
        public required string InstanceName { get; set; }
        public required string ProviderId { get; set; }
        public required string Authorities { get; set; }
        public required ProviderType Type { get; set; }
        public required int Enabled { get; set; }
        public string? Parameters { get; set; }
    }
}
