/*
 * Builds a fixed sample list of change requests for the local machine. It reads the host's fully
 * qualified name, finds the certificates that match it, and picks the one that expires last. It
 * then queues a component rename, an identity setting, an IIS binding, a gateway port and
 * certificate, and a registry value. Reading GlobalState.machineGuid runs GlobalState's static
 * constructor first. The requests are only constructed here; none of them are executed.
 */
using System;
using System.Collections.Generic;

using PrxCertificateLib;
using ProxyHelperManaged;
using Proxy.OnDemandMgr.Helper;
using Microsoft.Win32;
using ProxyDbHelper;

using ProxyServerConfigUtil;

namespace ServerConfigCheck
{
    class ChangeRequestTesting
    {
        public static List<ChangeRequest> GetChangeRequestTestList()
        {
            List<ChangeRequest> list = new List<ChangeRequest>();

            string hostName = HelperUtils.GetMachineFQDN();

            CertificateUtils certUtils = new CertificateUtils();
            List<CertificateInfo> matches = certUtils.FindMatchingCertificates(hostName);
            // The comparison is b against a, so the list is sorted by expiration date in
            // descending order. A certificate that expires one year later sorts ahead of the other
            // one.
            matches.Sort(new Comparison<CertificateInfo>((CertificateInfo a, CertificateInfo b) =>
                {
                    return b.ExpirationDate.CompareTo(a.ExpirationDate);
                }));
            // If no certificate matches the host name, the list is empty and this index throws
            // ArgumentOutOfRangeException. In that case no list is returned.
            CertificateInfo cert = matches[0];

            list.Add(new ChangeRequest_UpdatePrxComponentMachineName("2", GlobalState.machineGuid, hostName));
            list.Add(new ChangeRequest_UpdatePIMSetting("IdentityManagerRoot", "https://" + hostName + "/auth/"));
            // The same certificate chosen above is used for both the IIS binding and the gateway
            // certificate request.
            list.Add(new ChangeRequest_ChangeIISBinding("Add", "4321", cert));
            list.Add(new ChangeRequest_ChangeGWSBinding("5432"));
            list.Add(new ChangeRequest_ChangeGWSCertificate(cert));
            // The registry write uses the 64-bit registry view and the string overload, which
            // stores the value as RegistryValueKind.String.
            list.Add(new ChangeRequest_WriteRegistryValue( Microsoft.Win32.RegistryView.Registry64, @"Software\BrisaRix, Inc.\Proxy v10\Proxy Gateway", "TestName", "TestValue"));

            return list;
        }
    }
}
