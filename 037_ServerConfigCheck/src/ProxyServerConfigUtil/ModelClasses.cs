/*
 * Plain field-only data classes with no behavior. DatabaseHelper and IISConfigHelper fill them
 * with database settings, IIS site details and gateway protocol data for callers. Fields that are
 * never set keep their defaults of null, 0 or false.
 */
using System;
using System.Collections.Generic;
using PrxCertificateLib;

namespace ProxyServerConfigUtil
{
    public class ServerData
    {
        public String Name;
        public String Value;
        public String Category;
    }

    public class PIMSettingsModel
    {
        public String WebConsoleRootInternal;
        public String WebConsoleRootExternal;
        public String IdentityManagerRoot;
    }

    public class GatewaySettingsModel
    {
        public String GatewayProtocolInternal;
        public String GatewaySpecifierInternal;
        public String GatewayProtocolExternal;
        public String GatewaySpecifierExternal;
        public String TrustedDeviceList;
        public String LocalNetworkAddresses;
        public String LocalNetworkAddressExceptions;
        public String RecordingDirectory;
        public String AuditOutputFileName;
        /// <summary>
        /// True only when the stored setting is exactly "1".
        /// </summary>
        public Boolean AuditLogToTextFile;
    }

    public class WebSiteModel
    {
        public String SiteName;
        public Int64 SiteId;
        /// <summary>
        /// Null when the site has no "/" application; SiteApplicationPIM is likewise null without
        /// "/pim".
        /// </summary>
        public WebApplicationModel SiteApplicationRoot;
        public WebApplicationModel SiteApplicationPIM;
        public List<WebSiteBindingModel> SiteBindings;
    }

    public class WebApplicationModel
    {
        public String Path;
        public String PhysicalPath;
        public String ApplicationPoolName;
        public String EnabledProtocols;
    }

    public class WebSiteBindingModel
    {
        public String BindingInformation;
        public String CertificateThumbPrint;
        public String CertificateStoreName;
        /// <summary>
        /// 0 when the binding has no endpoint.
        /// </summary>
        public Int32 Port;
        public String Host;
        public String Protocol;

        /// <summary>
        /// Set only for https bindings that carry a certificate hash.
        /// </summary>
        public CertificateInfo certInfo;
    }

    public class GatewayProtocol
    {
        /// <summary>
        /// Filled by ReadAllGatewayProtocols but not by ReadGatewayProtocol, which fills the access
        /// mode and restriction fields instead.
        /// </summary>
        public String Name;
        public Boolean Enabled;
        public ushort Port;
        public int ServerAccessMode;
        public int ServerAccessModeHost;
        public String ServerRestrictions;
        public String ServerRestrictionsHost;
    }
}
