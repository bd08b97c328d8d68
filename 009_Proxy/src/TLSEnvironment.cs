/*
 * Picks the TLS protocols for outgoing connections from the Windows version and logs the choice.
 */
using static Proxy.Log.LogManager;
using System;
using System.Net;

public static class TLSEnvironment
{
    public static void ConfigureTLSSecureProtocol()
    {
        Version osVersion = Environment.OSVersion.Version;
        // Version 10.0 at build 20348 or later, or any later version, gets TLS 1.3 and 1.2. For
        // example, 10.0.22631 gets both, while 10.0.19045 gets only 1.2.
        if ((osVersion.Major > 10) || 
            (osVersion.Major == 10 && osVersion.Minor > 0) || 
            (osVersion.Major == 10 && osVersion.Minor == 0 && osVersion.Build >= 20348))
        {
            // A process-wide static setting, so each call replaces any earlier value.
            ServicePointManager.SecurityProtocol =
                SecurityProtocolType.Tls13 | SecurityProtocolType.Tls12;
            EvvorioLog.WriteInfo("TLSEnvironment.ConfigureTLSSecureProtocol found OS={0}.{1}.{2} and enabled TLSv1.2 + TLSv1.3",
                osVersion.Major, osVersion.Minor, osVersion.Build);
        }
        else
        {
            ServicePointManager.SecurityProtocol =
                SecurityProtocolType.Tls12;
            EvvorioLog.WriteInfo("TLSEnvironment.ConfigureTLSSecureProtocol found OS={0}.{1}.{2} and enabled TLSv1.2 ONLY",
                osVersion.Major, osVersion.Minor, osVersion.Build);
        }
    }
}
