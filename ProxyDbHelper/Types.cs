using System;

namespace ProxyDbHelper
{
    /// <summary>
    /// How the products log in to SQL Server; the registry keeps the number. The later names are
    /// the ones other callers use for the same values.
    /// </summary>
    public enum SqlAuthenticationType
    {
        WindowsIntegrated = 0,
        SqlAccountExplicitCredentials = 1,
        WindowsExplicitCredentials = 2,
        AzureADExplicitCredentials = 3,

        Windows = WindowsIntegrated,
        IntegratedAuthentication = WindowsIntegrated,
        SQL = SqlAccountExplicitCredentials,
        SqlServer = SqlAccountExplicitCredentials,
        AzureAD = AzureADExplicitCredentials,
    }

    /// <summary>
    /// Where on-demand applications are reached; the farm database keeps the number. Each value
    /// carries the names that the installer's pages use for it: not chosen yet, this web console
    /// (needs a trusted certificate), or the public cloud hosting.
    /// </summary>
    public enum OnDemandApplicationAccessType
    {
        Unknown = 0,
        Uninitialized = Unknown,

        FullAccess = 1,
        OnPremise = FullAccess,
        Local = FullAccess,
        Enabled = FullAccess,

        ReadOnlyAccess = 2,
        DefaultHosting = ReadOnlyAccess,
        Products = ReadOnlyAccess,
        Disabled = ReadOnlyAccess,
    }

    public enum SqlCredentialsValidation
    {
        NoCredentialsValidation = 0,
        SqlRoleValid = 1,
        UnauthorizedSysAdmin = 2,
    }

    /// <summary>
    /// The ComponentType column of PrxComponent.
    /// </summary>
    public enum PrxComponentType
    {
        prxComponentGWS = 0,
        prxComponentWC = 1,
        prxComponentPIM = 2,
        prxComponentWEBAPPS = 3,
    }

    /// <summary>
    /// The components whose compatible schema version the farm database records.
    /// </summary>
    public enum ComponentType
    {
        Gateway = 0,
        WebBase = 1,
        Pim = 2,
        HostControl = 4,
    }

    /// <summary>
    /// One row of PrxComponent: a server product installed on a machine of the farm.
    /// </summary>
    public class PrxComponent
    {
        public Guid WorkstationId { get; set; }
        public int ComponentType { get; set; }
        public string ServerName { get; set; }
        public string RunAs { get; set; }
        public string Version { get; set; }
        public DateTime InstalledDate { get; set; }
        public string InstalledBy { get; set; }
        public string PIMAPIKey { get; set; }
    }

    /// <summary>
    /// SQL Server refused the login.
    /// </summary>
    public class ProxySqlLoginFailed : Exception
    {
        public ProxySqlLoginFailed(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The SQL Server instance is older than the products support.
    /// </summary>
    public class SqlRequiresUpgradeException : Exception
    {
        public SqlRequiresUpgradeException(int sqlMajorVersion, string message) : base(message)
        {
            SqlMajorVersion = sqlMajorVersion;
        }

        public int SqlMajorVersion { get; }
    }
}
