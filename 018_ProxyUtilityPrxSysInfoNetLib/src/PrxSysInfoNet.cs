/*
 * Collects diagnostic data from the local machine and writes it through a COM report object. It
 * covers certificate stores, filtered Application and System event log entries, IIS application
 * pools and sites, and SQL Server settings and product tables. Each public reporting entry point
 * writes headings and name/value lines to the IPrxReportFile2 it receives, and on reaching its end
 * releases that COM reference. DoIISReporting records each HTTPS binding thumbprint in a static
 * list that DoCertificateReporting later checks against the LocalMachine stores, so IIS reporting
 * has to run first for those bindings to be checked. SQL reporting opens one connection, runs a
 * fixed series of queries through two reader helpers, and closes it at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Runtime.InteropServices;
using System.Runtime;
using System.Data;
using System.Web.Configuration;
using Microsoft.Web.Administration;
using System.Linq;
using Microsoft.Data.SqlClient;
using System.Diagnostics.Eventing.Reader;
using ProxyDbHelper;

namespace Proxy.Utility.PrxSysInfoNetLib {
  /// <summary>
  /// The fixed GUID and ClassInterfaceType.None mean COM clients bind to this class only through
  /// the interfaces it implements, so changing the GUID would break clients that registered against
  /// it.
  /// </summary>
  [Guid("F632320D-2910-11E2-A0AC-005056C00008")]
  [ComVisible(true)]
  [ClassInterface(ClassInterfaceType.None)]
  public class PrxSysInfoNet : IPrxSysInfoNet2, IDisposable
  {
    /// <summary>
    /// Opens a certificate store by name through crypt32. The returned handle is wrapped in an
    /// X509Store for the per-service MY stores, and IntPtr.Zero means the open failed.
    /// </summary>
    [DllImport("crypt32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern IntPtr CertOpenStore(IntPtr storeProvider, uint dwMsgAndCertEncodingType, IntPtr hCryptProv, uint dwFlags, string cchNameString);

    [DllImport("crypt32.dll", SetLastError = true)]
    public static extern bool CertCloseStore(IntPtr hCertStore, uint dwFlags);

    public PrxSysInfoNet()
    {
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// Sets large object heap compaction to CompactOnce before a blocking full collection, so that
    /// collection also compacts the LOH; the runtime resets the mode to Default afterwards. Waiting
    /// for finalizers lets pending finalizers run before the method returns.
    /// </summary>
    public void Deinitialize()
    {
      System.Runtime.GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
      GC.Collect();
      GC.WaitForPendingFinalizers();
    }

    /// <summary>
    /// Reports the LocalMachine My, WebHosting and Root stores and two service MY stores, each in
    /// its own try so one failure does not stop the rest. It then lists configured thumbprints
    /// found in neither LocalMachine My nor WebHosting.
    /// </summary>
    public void DoCertificateReporting(IPrxReportFile2 ReportFile, string gwsCertThumbprint)
    {
      X509Store store = null;
      // Works on a copy of the static IIS list because ReportCertificateStore removes each
      // thumbprint it finds. The shared list keeps every IIS thumbprint for later calls.
      List <string> certThumbprints = new List<string>(iisCertThumbprints);
      // A non-empty gateway thumbprint is added only if no case-insensitive match is already
      // present, so a certificate used by both IIS and the gateway is counted once.
      if (!String.IsNullOrEmpty(gwsCertThumbprint) && !certThumbprints.Exists(x => string.Compare(x, gwsCertThumbprint, StringComparison.InvariantCultureIgnoreCase) == 0))
      {
        certThumbprints.Add(gwsCertThumbprint);
      }
      try
      {
        store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
        store.Open(OpenFlags.ReadOnly);
        // The thumbprint list is passed only for My and WebHosting, so only certificates found in
        // those two stores clear entries from it.
        ReportCertificateStore(ReportFile, store, "My", "LocalMachine", true, certThumbprints);
      }
      catch (Exception ex) {
        ReportFile.OutputString("Unable to open store MY on LocalMachine", ex.Message, 0);
      }
      try
      {
        store = new X509Store("WebHosting", StoreLocation.LocalMachine);
        store.Open(OpenFlags.ReadOnly);
        ReportCertificateStore(ReportFile, store, "WebHosting", "LocalMachine", true, certThumbprints);
      }
      catch (Exception ex) {
        ReportFile.OutputString("Unable to open store WEBHOSTING on LocalMachine", ex.Message, 0);
      }


      try {
        // The service stores pass null for the thumbprint list, so certificates found here never
        // clear a configured thumbprint.
        IntPtr hStore = CertOpenStore((IntPtr)10, 0, (IntPtr)0, 0x00050000, "ProxyGatewayService\\MY");
        if (hStore != IntPtr.Zero)
        {
          X509Store store2 = new X509Store(hStore);
          ReportCertificateStore(ReportFile, store2, "My", "ProxyGatewayService", true, null);
          // The native handle is closed only after the wrapping X509Store has been fully reported.
          CertCloseStore(hStore, 0);
        }
      }
      catch (Exception ex) {
        ReportFile.OutputString("Unable to open store SERVICE\\ProxyGatewayService\\MY", ex.Message, 0);
      }

      // Whatever is left was found in neither My nor WebHosting. For example, IIS thumbprints A
      // and B plus gateway thumbprint C, with A in My and B in WebHosting, leave only C, which
      // produces one error line and one possible issue.
      if (certThumbprints.Count > 0)
      {
        ReportFile.OutputMinorHeading("Missing Certificate(s)");
        foreach (string thumbPrint in certThumbprints)
        {
          ReportFile.OutputMessage(string.Format("ERROR: Certificate {0} configured for use but missing from LocalMachine/MY store", thumbPrint));
          ReportFile.AddPossibleIssue(string.Format("Certificate {0} configured for use but missing from LocalMachine/MY store", thumbPrint));
        }
      }
      

      try
      {
        IntPtr hStore = CertOpenStore((IntPtr)10, 0, (IntPtr)0, 0x00050000, "ProxyHostService\\MY");
        if (hStore != IntPtr.Zero)
        {
          X509Store store2 = new X509Store(hStore);
          ReportCertificateStore(ReportFile, store2, "My", "ProxyHostService", true, null);
          CertCloseStore(hStore, 0);
        }
      }
      catch (Exception ex) {
        ReportFile.OutputString("Unable to open store SERVICE\\ProxyHostService\\MY", ex.Message, 0);
      }

      try
      {
        store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
        store.Open(OpenFlags.ReadOnly);
        // Root is reported without details, so each certificate shows only its friendly name,
        // Valid Until and thumbprint, and no chain validation is run.
        ReportCertificateStore(ReportFile, store, "Root", "LocalMachine", false, null);
      }
      catch (Exception ex) {
        ReportFile.OutputString("Unable to open store ROOT on LocalMachine", ex.Message, 0);
      }


      Marshal.ReleaseComObject(ReportFile);
    }

    /// <summary>
    /// Writes one heading per store and one minor heading per certificate subject. Any exception
    /// while enumerating is reported as a store error under the same heading.
    /// </summary>
    public void ReportCertificateStore(IPrxReportFile2 ReportFile, X509Store store, string name, string location, bool bIncludeDetails, List<string> listCertThumbprints)
    {
      ReportFile.OutputMajorHeading(String.Format("Certificate Store: {1}/{0}", name, location));

      try
      {
        foreach (var cert in store.Certificates)
        {
          ReportFile.OutputMinorHeading(cert.SubjectName.Name);
          // A certificate whose thumbprint is in the list gets full details, including the
          // security descriptor, whatever bIncludeDetails says. It is then removed so the caller
          // can treat any leftover entries as missing.
          if (listCertThumbprints != null &&
            !String.IsNullOrEmpty(listCertThumbprints.Find(x => string.Compare(x, cert.Thumbprint, StringComparison.InvariantCultureIgnoreCase) == 0)))
          {
            DumpCertificate(ReportFile, cert, store, 0, true, true);
            // RemoveAll drops every case-variant of the thumbprint, so duplicates in the list
            // cannot later be reported as missing.
            listCertThumbprints.RemoveAll(x => string.Compare(x, cert.Thumbprint, StringComparison.InvariantCultureIgnoreCase) == 0);
          }
          else
          {
            // For other certificates the security descriptor is included only when details are on
            // and the location label is LocalMachine, so the service stores never dump it.
            DumpCertificate(ReportFile, cert, store, 0, bIncludeDetails, bIncludeDetails && location.Equals("LocalMachine", StringComparison.OrdinalIgnoreCase));
          }
        }
      }
      catch (Exception ex)
      {
        ReportFile.OutputString(String.Format("Unable to open store {0} on {1}", name, location), ex.Message, 0);
      }
    }

    /// <summary>
    /// Application events are written before System events under separate headings, and the report
    /// reference is released only after both have run.
    /// </summary>
    public void DoEventReporting(IPrxReportFile2 ReportFile)
    {
      DoApplicationEventReporting(ReportFile);
      DoSystemEventReporting(ReportFile);
      Marshal.ReleaseComObject(ReportFile);
    }


    /// <summary>
    /// Reads Application log entries from the listed service providers, newest first, keeps those
    /// from the last MaxSpanRecords_, and writes them sorted newest first with timestamp, ID,
    /// source and message.
    /// </summary>
    internal void DoApplicationEventReporting(IPrxReportFile2 ReportFile)
    {
      ReportFile.OutputMinorHeading(String.Format("Application Event Log (machine local time)"));

      string xPath = @"<QueryList>
                         <Query Id=""0"" Path=""Application"">
                               <Select Path=""Application"">
      *[System[(Provider/@Name='ProxyHostService' or Provider/@Name='ProxyGatewayService' or Provider/@Name='ProxyWebConsole' or Provider/@Name='ProxyAuthenticationService' or Provider/@Name='ProxyTerminalClientService')]]
                               </Select>
                           </Query>
                    </QueryList>";

      // ReverseDirection makes ReadEvent return the newest records first, so the record cap keeps
      // the most recent entries.
      EventLogReader eventLogReader = new EventLogReader(new EventLogQuery("Application", PathType.LogName, xPath) { ReverseDirection = true });

      List<EventRecord> records = new List<EventRecord>();
      EventRecord currentRecord;
      DateTime earliest = DateTime.Now - MaxSpanRecords_;
      // Reading stops at the end of the log or once the list grows past MaxEventRecords_. Older
      // records are skipped but still read, so a long log is scanned until one of those two
      // conditions is met.
      while ((currentRecord = eventLogReader.ReadEvent()) != null && records.Count <= MaxEventRecords_) 
      {
        if (currentRecord.TimeCreated >= earliest) 
        {                       
          records.Add(currentRecord);
        }
      }

      // Records with no TimeCreated sort as DateTime.MinValue and land at the end.
      foreach (EventRecord record in records.OrderByDescending(e => e.TimeCreated ?? DateTime.MinValue))
      {
        // The timestamp uses a fixed 24-hour format in local time. Records without one print a
        // placeholder instead of throwing.
        string timeCreated = record.TimeCreated?.ToString("yyyy-MM-dd HH:mm:ss") ?? "No timestamp available";
        ReportFile.OutputString(timeCreated, String.Format("ID={0,-5} Source={1}", record.Id, record.ProviderName), 0);      
        string message = record.FormatDescription();
        if (!string.IsNullOrEmpty(message)) {
          ReportFile.OutputString("", message, 0);
        }
      }
    }

    /// <summary>
    /// Same flow as the Application log, except the query is limited to Service Control Manager
    /// entries and each entry is kept only if its description mentions one of three service-related
    /// keywords.
    /// </summary>
    internal void DoSystemEventReporting(IPrxReportFile2 ReportFile)
    {
      ReportFile.OutputMinorHeading(String.Format("System Event Log (machine local time)"));

      string xPath = @"<QueryList>
                         <Query Id=""0"" Path=""System"">
                               <Select Path=""System"">
      *[System[(Provider/@Name='Service Control Manager')]]
                               </Select>
                           </Query>
                    </QueryList>";

      EventLogReader eventLogReader = new EventLogReader(new EventLogQuery("System", PathType.LogName, xPath) { ReverseDirection = true });

      List<EventRecord> records = new List<EventRecord>();
      EventRecord currentRecord;
      DateTime earliest = DateTime.Now - MaxSpanRecords_;
      while ((currentRecord = eventLogReader.ReadEvent()) != null && records.Count <= MaxEventRecords_)
      {
        if (currentRecord.TimeCreated >= earliest)
        {
          //filter results so that we only keep those we know are relevant
          {
            // FormatDescription can return null, so it is replaced with an empty string.
            // Lowercasing makes the three substring checks case-insensitive.
            string nonNullDesc = (currentRecord.FormatDescription() ?? string.Empty).ToLower();
            if (nonNullDesc.IndexOf("proxy") >= 0 ||
                nonNullDesc.IndexOf("pc-duo") >= 0 ||
                nonNullDesc.IndexOf("w3svc") >= 0)
            {
              records.Add(currentRecord);
            }
          }
        }
      }

      foreach (EventRecord record in records.OrderByDescending(e => e.TimeCreated ?? DateTime.MinValue))
      {
        string timeCreated = record.TimeCreated?.ToString("yyyy-MM-dd HH:mm:ss") ?? "No timestamp available";
        ReportFile.OutputString(timeCreated, String.Format("ID={0,-5} Source={1}", record.Id, record.ProviderName), 0);
        string message = record.FormatDescription();
        if (!string.IsNullOrEmpty(message))
        {
          ReportFile.OutputString("", message, 0);
        }
      }
    }



    /// <summary>
    /// Lists every application pool and every site through ServerManager. For HTTPS bindings it
    /// dumps the bound certificate and records its thumbprint in iisCertThumbprints for later
    /// certificate reporting. Each application also gets its anonymous, forms, basic and Windows
    /// authentication flags.
    /// </summary>
    public void DoIISReporting(IPrxReportFile2 ReportFile)
    {
      ServerManager manager = new ServerManager();
      var appPools = manager.ApplicationPools;

      //
      //	Dump out all application pool information
      //
      ReportFile.OutputMinorHeading("Application Pools");
      try
      {
        foreach (var ap in manager.ApplicationPools)
        {
          ReportFile.OutputSectionHeading("Application Pool", "", 0);

          ReportFile.OutputString("Name", ap.Name, Indent_);
          ReportFile.OutputString("ManagedPipelineMode", ap.ManagedPipelineMode.ToString(), Indent_);
          ReportFile.OutputString("ManagedRuntimeVersion", ap.ManagedRuntimeVersion, Indent_);
          ReportFile.OutputBoolean("Enable32BitAppOnWin64", ap.Enable32BitAppOnWin64, Indent_);
          ReportFile.OutputString("IdentityType", ap.ProcessModel.IdentityType.ToString(), Indent_);
          ReportFile.OutputString("Username", ap.ProcessModel.UserName, Indent_);
          ReportFile.OutputBoolean("AutoStart", ap.AutoStart, Indent_);
          // Reading State is wrapped on its own, so a failure there is printed in place of the
          // state and the remaining pool fields still print.
          try
          {
            ReportFile.OutputString("State", ap.State.ToString(), Indent_);
          }
          catch (Exception ex)
          {
            ReportFile.OutputString("State", string.Format("Exception occurred: {0}", ex.Message), Indent_);
          }
          ReportFile.OutputString("IdleTimeout", ap.ProcessModel.IdleTimeout.ToString(), Indent_);
          // The restart interval is truncated to whole minutes. For example, 29 hours prints as
          // 1740.
          ReportFile.OutputString("PeriodicRestart (Minutes)", ((int)ap.Recycling.PeriodicRestart.Time.TotalMinutes).ToString(), Indent_);
        }
      }
      catch (Exception ex)
      {
        ReportFile.OutputString("ApplicationPools", string.Format("Exception occurred: {0}", ex.Message), Indent_);
      }

      //
      //	Dump out all site context information
      //
      ReportFile.OutputMinorHeading("Web Sites");
      try
      {
        foreach (var site in manager.Sites)
        {
          ReportFile.OutputSectionHeading("Web Site", "", 0);
          ReportFile.OutputString("Name", site.Name, Indent_);
          ReportFile.OutputString("Id", site.Id.ToString(), Indent_);
          foreach (var binding in site.Bindings)
          {
            ReportFile.OutputString("Binding", "", Indent_);
            ReportFile.OutputString("BindingInformation", binding.BindingInformation, Indent_ * 2);
            ReportFile.OutputString("Protocol", binding.Protocol, Indent_ * 2);
            // The protocol comparison ignores case, so bindings stored as "HTTPS" are treated the
            // same as "https".
            if (String.Compare(binding.Protocol, "https", true) == 0)
            {
              if (binding.CertificateHash != null)
              {
                // Builds the thumbprint as uppercase hex with two digits per byte. For example,
                // bytes 0x0A 0xFF become "0AFF", the same form X509Certificate2.Thumbprint uses,
                // so the store lookup and the later comparisons match.
                StringBuilder sbThumbPrint = new System.Text.StringBuilder();
                for (int indx = 0; indx < binding.CertificateHash.Length; indx++)
                {
                  sbThumbPrint.AppendFormat("{0:X2}", binding.CertificateHash[indx]);
                }
                // Adds the thumbprint to the static list once, ignoring case. The list is never
                // cleared here, so it accumulates across calls.
                if (!iisCertThumbprints.Exists(x => string.Compare(x, sbThumbPrint.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0))
                {
                  iisCertThumbprints.Add(sbThumbPrint.ToString());
                }
                try
                {
                  var store = new X509Store(binding.CertificateStoreName, StoreLocation.LocalMachine);
                  store.Open(OpenFlags.ReadOnly);
                  // With validOnly set to true, Find returns only certificates that pass
                  // validation, so an invalid certificate produces the same not-found output as an
                  // absent one.
                  var certs = store.Certificates.Find(X509FindType.FindByThumbprint, sbThumbPrint.ToString(), true);
                  if (certs.Count > 0)
                  {
                    ReportFile.OutputString("Certificate Store", binding.CertificateStoreName.ToString(), Indent_ * 2);
                    ReportFile.OutputString("Certificate Name", certs[0].SubjectName.Name, Indent_ * 2);
                    DumpCertificate(ReportFile, certs[0], store, Indent_ * 3, true, false);
                  }
                  else
                  {
                    // An empty result is turned into an exception so that a not-found certificate
                    // and a store that cannot be opened share one error output in the catch below.
                    throw new Exception();
                  }
                }
                catch (Exception)
                {
                  ReportFile.OutputString("Certificate Hash", sbThumbPrint.ToString(), Indent_ * 2);
                  ReportFile.OutputString("ERROR", string.Format("Unable to find certificate in store '{0}'", binding.CertificateStoreName), Indent_ * 3);
                }   
              }
              else
              {
                // An HTTPS binding with no certificate hash is reported as not selected rather
                // than skipped.
                ReportFile.OutputString("Certificate", "<< Not Selected >>", Indent_ * 2);
              }
            }
          }
          foreach (var application in site.Applications)
          {
            ReportFile.OutputString("Application", "", Indent_);
            ReportFile.OutputString("Path", application.Path, Indent_ * 2);
            ReportFile.OutputString("ApplicationPoolName", application.ApplicationPoolName, Indent_ * 2);
            ReportFile.OutputString("EnabledProtocol", application.EnabledProtocols, Indent_ * 2);

            // The physical path comes from the application's root virtual directory "/".
            ReportFile.OutputString("PhysicalPath", application.VirtualDirectories["/"].PhysicalPath, Indent_ * 2);
            ReportFile.OutputString("Authentication", "", Indent_ * 2);

            //https://www.iis.net/configreference/system.webserver/security/authentication/anonymousauthentication
            Configuration appHostConfiguration = manager.GetApplicationHostConfiguration();
            Configuration webConfig = manager.GetWebConfiguration(site.Name, application.Path);
            // Anonymous, basic and Windows authentication are read from applicationHost config at
            // the location path made from the site name followed by the application path, for
            // example "Default Web Site" and "/app" give "Default Web Site/app".
            ConfigurationSection securitySection = appHostConfiguration.GetSection("system.webServer/security/authentication/anonymousAuthentication", site.Name + application.Path);
            // A missing section counts as disabled.
            bool bAnonEnabled = securitySection != null ? (bool)securitySection["enabled"] : false;
            ReportFile.OutputBoolean("Anonymous Auth", bAnonEnabled, Indent_ * 3);

            //https://www.iis.net/configreference/system.web/authentication
            securitySection = null;
            // Forms authentication is read from the application's web.config. A read failure is
            // swallowed, leaves the section null, and the flag reports false.
            try {
              securitySection = (webConfig != null ? webConfig.GetSection("system.web/authentication") : null);
            }
            catch (Exception) { }
            // The "mode" attribute value is cast to AuthenticationMode, and only Forms counts as
            // enabled.
            bool bFormsEnabled = (securitySection != null) ? (((AuthenticationMode)securitySection.GetAttributeValue("mode")) == AuthenticationMode.Forms) : false;
            ReportFile.OutputBoolean("Forms Auth", bFormsEnabled, Indent_ * 3);

            //https://www.iis.net/configreference/system.webserver/security/authentication/basicauthentication
            securitySection = appHostConfiguration.GetSection("system.webServer/security/authentication/basicAuthentication", site.Name + application.Path);
            bool bBasicEnabled = securitySection != null ? (bool)securitySection["enabled"] : false;
            ReportFile.OutputBoolean("Basic Auth", bBasicEnabled, Indent_ * 3);

            //https://www.iis.net/configreference/system.webserver/security/authentication/windowsauthentication
            securitySection = appHostConfiguration.GetSection("system.webServer/security/authentication/windowsAuthentication", site.Name + application.Path);
            bool bWindowsEnabled = securitySection != null ? (bool)securitySection["enabled"] : false;
            ReportFile.OutputBoolean("Windows Auth", bWindowsEnabled, Indent_ * 3);

          }
        }
      }
      catch (Exception ex)
      {
        ReportFile.OutputString("Sites", string.Format("Exception occurred: {0}", ex.Message), Indent_);
      }


      Marshal.ReleaseComObject(ReportFile);
    }

    /// <summary>
    /// Base indent for report lines. Nested levels use multiples of it, for example Indent_ * 2 for
    /// binding fields and Indent_ * 3 for certificate and authentication lines.
    /// </summary>
    private static int Indent_ = 2;
    /// <summary>
    /// Shared across all instances and calls. DoIISReporting fills it and DoCertificateReporting
    /// only reads a copy of it.
    /// </summary>
    private static List<string> iisCertThumbprints = new List<string>();
    /// <summary>
    /// Cap on event records gathered per log.
    /// </summary>
    private static readonly int MaxEventRecords_ = 1000;
    /// <summary>
    /// Only events created within this span before the current local time are kept.
    /// </summary>
    private static readonly TimeSpan MaxSpanRecords_ = new TimeSpan(30, 0, 0, 0);  // last 30 days

    /// <summary>
    /// Splits formatted ASN.1 text into one entry per line. Splitting on both CR and LF with empty
    /// entries removed means "a\r\nb" gives exactly two names.
    /// </summary>
    private static void ParseASNFmtData(string frmtData, List<string> names)
    {
      string[] values = frmtData.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
      foreach (string item in values)
      {
        names.Add(item);
      }
    }

    //we had to make this change becuase not all toolkit users run as an admin,
    //but we still want to accurately report certificate validity. CR 726357
    private static bool ValidateCertificate(X509Certificate2 cert, bool useMachineContext, out X509ChainStatus[] status, out string rootCertThumbprint)
    {
      // Passing true builds the chain in machine context, so it is checked against machine stores
      // rather than the caller's user stores.
      X509Chain    certChain = new X509Chain(useMachineContext);

      // Revocation is checked online for the end certificate only, and each URL fetch is limited
      // to 5 seconds, which bounds how long a report can stall on unreachable revocation servers.
      certChain.ChainPolicy.RevocationFlag = X509RevocationFlag.EndCertificateOnly;
      certChain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
      certChain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 0, 5);

      bool isValid = certChain.Build(cert);

      int nrChains = certChain.ChainElements.Count;
      if (nrChains > 0)
      {
          // The last chain element is the root, so for a self-signed certificate this equals the
          // certificate's own thumbprint. An empty chain yields an empty string.
          rootCertThumbprint = certChain.ChainElements[nrChains - 1].Certificate.Thumbprint;
      }
      else
      {
          rootCertThumbprint = "";
      }

      // ChainStatus is copied out because Reset below clears the chain's state.
      if(certChain.ChainStatus != null) {
        // chainStatus needs to be cloned out of the chain builder before we reset it again
        status = (X509ChainStatus[])certChain.ChainStatus.Clone();
      } else {
        status = null;
      }
      
      certChain.Reset();

      return isValid;
    }

    /// <summary>
    /// Always writes the friendly name, expiry and thumbprint. With details on, it adds the start
    /// date, private-key flag, key usages, enhanced key usages and subject alternative names, plus
    /// chain root and failure statuses from ValidateCertificate. Any exception is reported as one
    /// error line.
    /// </summary>
    public static void DumpCertificate(IPrxReportFile2 ReportFile, X509Certificate2 cert, X509Store store, int Indent, bool bIncludeDetails, bool bIncludeMoreDetails)
    {
      try
      {
        
        ReportFile.OutputString("Friendly Name", cert.FriendlyName, Indent);
        if (bIncludeDetails)
        {
        ReportFile.OutputString("Valid From", cert.NotBefore.ToLocalTime().ToString(), Indent);
        }
        ReportFile.OutputString("Valid Until", cert.NotAfter.ToLocalTime().ToString(), Indent);
        ReportFile.OutputString("Thumbprint", cert.Thumbprint, Indent);

        if (bIncludeDetails)
        {
          ReportFile.OutputString("Has Private Key", cert.HasPrivateKey ? "Yes" : "No", Indent);
          if (cert.HasPrivateKey &&
            bIncludeMoreDetails)
          {
            // The security descriptor dump is delegated to the report object and needs both a
            // private key and the extra-details flag.
            ReportFile.DumpCertificateSecurityDescriptor(store.Name, cert.Thumbprint);
          }
          foreach (X509Extension item in cert.Extensions)
          {
            if (item.Oid.Value == "2.5.29.15") //Key Usage
            {
              X509KeyUsageExtension keyUsage = (X509KeyUsageExtension)item;
              ReportFile.OutputString("Key Usage", keyUsage.KeyUsages.ToString(), Indent);
            }
            else if (item.Oid.Value == "2.5.29.37") // Enhanced Key Usage
            {
              X509EnhancedKeyUsageExtension ext = (X509EnhancedKeyUsageExtension)item;
              foreach (Oid use in ext.EnhancedKeyUsages)
              {
                ReportFile.OutputString("Enh Key Usage", use.FriendlyName + "(" + use.Value + ")", Indent);
              }
            }
            else if (item.Oid.Value == "2.5.29.17")
            {
              string frmtData = new AsnEncodedData(item.Oid, item.RawData).Format(true);
              List<string> subjNames = new List<string>();
              ParseASNFmtData(frmtData, subjNames);
              foreach (string item2 in subjNames)
              {
                ReportFile.OutputString("Subject Alt Name", item2, Indent);
              }
            }
          }

          X509ChainStatus[] chainStatus;
          string chainRootThumbprint;
          // Validation is run only when details are requested, because it can reach the network
          // for revocation checks.
          bool isValid = ValidateCertificate(cert, true, out chainStatus, out chainRootThumbprint);
          if (!String.IsNullOrEmpty(chainRootThumbprint))
          {
            // Lowercasing both sides makes the self-signed check ignore hex case.
            if (chainRootThumbprint.ToLower() == cert.Thumbprint.ToLower()) {
              ReportFile.OutputString("Chain root thumbprint", chainRootThumbprint + " (self-signed)", Indent);
            } else {
              ReportFile.OutputString("Chain root thumbprint", chainRootThumbprint, Indent);
            }
          }
          // Status lines are printed only when the chain build failed, one per chain status entry.
          if (!isValid)
          {
            foreach (var status in chainStatus)
            {
              ReportFile.OutputString("Status", status.StatusInformation, Indent);
            }
          }
        }
      }
      catch (Exception ex)
      {
        // The full exception text, stack included, is written so a certificate that cannot be read
        // still leaves a trace in the report.
        ReportFile.OutputString("Error accessing cert", ex.ToString(), Indent);
      }
    }
  
    /// <summary>
    /// Builds the SQL connection string used by DoSQLReporting. Encryption is mandatory and the
    /// server certificate is trusted without chain validation. The authentication type value
    /// selects which credentials are set.
    /// </summary>
    public static string GenerateConnectionString(string DbInstanceName, int SqlAuthentication, string Username, string Password, string DbName = "")
    {
      SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
      builder.ConnectTimeout = 120;
      builder.DataSource = DbInstanceName;
      // An empty database name falls back to the default gateway database.
      builder.InitialCatalog = DbName == "" ? "RemoteControlGatewayDb" : DbName;
      builder.ApplicationName = "PROXY Pro";
      builder.Encrypt = SqlConnectionEncryptOption.Mandatory;    //SSL required - CR 748741
      builder.TrustServerCertificate = true; // trust because we allow self-signed certs with server-setting TrustServerCertificate = yes
      builder.MultipleActiveResultSets = false;

      // Any value that is not a known SqlAuthenticationType falls through to default and uses
      // Windows integrated security, ignoring the supplied credentials.
      switch ((SqlAuthenticationType)SqlAuthentication)
      {
        case SqlAuthenticationType.WindowsIntegrated:
        default:
          builder.IntegratedSecurity = true;
          builder.Authentication = SqlAuthenticationMethod.NotSpecified;
          break;

        case SqlAuthenticationType.SqlAccountExplicitCredentials:
          builder.IntegratedSecurity = false;
          builder.Authentication = SqlAuthenticationMethod.SqlPassword;
          builder.UserID = Username;
          builder.Password = Password;
          break;

        // Explicit Windows credentials turn integrated security off and pass the user name and
        // password with no specific authentication method.
        case SqlAuthenticationType.WindowsExplicitCredentials:
          builder.IntegratedSecurity = false;
          builder.Authentication = SqlAuthenticationMethod.NotSpecified;
          builder.UserID = Username;
          builder.Password = Password;
          break;

        case SqlAuthenticationType.AzureADExplicitCredentials:
          builder.IntegratedSecurity = false;
          builder.Authentication = SqlAuthenticationMethod.ActiveDirectoryPassword; // CR7226485
          builder.UserID = Username;
          builder.Password = Password;
          break;
      }

      return builder.ToString();
    }

    /// <summary>
    /// Adds one name/value pair per result row, using the two given columns. An empty result adds
    /// nothing, and the using block disposes the reader whether or not rows were returned.
    /// </summary>
    private static void ReadSetting(SqlCommand command, string settingNameColumn, string settingValueColumn, ref ProxyNameValuePairCollection settingCollection)
    {
      {
        using (SqlDataReader sqlData = command.ExecuteReader())
        {
          if (sqlData.HasRows)
          {
            while (sqlData.Read())
            {
              // Convert.ToString turns a DBNull column into an empty string, so NULL settings
              // appear as blank values.
              settingCollection.Add(new ProxyNameValuePair(Convert.ToString(sqlData[settingNameColumn]), Convert.ToString(sqlData[settingValueColumn])));
            }

            if (!sqlData.IsClosed)
            {
              sqlData.Close();
            }
          }
        };
      };
    }

    /// <summary>
    /// Adds one ProxyRow per result row, with properties in the same order as settingValueColumn,
    /// which lets callers index them by position. A column name not in the result makes the reader
    /// throw.
    /// </summary>
    private static void ReadMultiSetting(SqlCommand command, string[] settingValueColumn, ref ProxyRowCollection rowCollection)
    {
      {
        using (SqlDataReader sqlData = command.ExecuteReader())
        {
          if (sqlData.HasRows)
          {
            while (sqlData.Read())
            {
              ProxyRow row = new ProxyRow();
              foreach (string valColumn in settingValueColumn)
              {
                // Binary columns are written as uppercase hex without separators. For example,
                // bytes 0x01 0xAB give "01-AB" from BitConverter and then "01AB".
                if (sqlData[valColumn] is byte[]) 
                {
                  string hexVal = BitConverter.ToString((byte[])sqlData[valColumn]);
                  //
                  //    Strip the hyphen separators.
                  //
                  hexVal = hexVal.Replace("-", "");
                  row.Properties.Add(new ProxyNameValuePair(valColumn, hexVal));
                } else {
                  row.Properties.Add(new ProxyNameValuePair(valColumn, Convert.ToString(sqlData[valColumn])));
                }
              }
              rowCollection.Add(row);
            }

            if (!sqlData.IsClosed)
            {
              sqlData.Close();
            }
          }
        };
      };
    }

    /// <summary>
    /// Reports isolation level and read-committed-snapshot state for the current database, followed
    /// by its compatibility level, auto-close, recovery model and collation. Any failure prints one
    /// exception line for the whole block.
    /// </summary>
    private void ReportRSCIAndOtherSettings(IPrxReportFile2 ReportFile, SqlConnection connection)
    {
      try
      {
        // DISTINCT can still return several rows if sessions use different isolation levels, and
        // only the first row read is reported.
        string cmdText = 
          "SELECT DISTINCT transaction_isolation_level, is_read_committed_snapshot_on " +
          "FROM sys.dm_exec_sessions s " +
          "JOIN sys.databases d ON s.database_id = d.database_id " +
          "WHERE d.name = db_name()";

        SqlCommand command = new SqlCommand(cmdText);
        command.Connection = connection;
        command.CommandType = CommandType.Text;

        using (SqlDataReader reader = command.ExecuteReader())
        {
          if (reader.Read())
          {
            // The typed getters follow the SQL column types, smallint for the isolation level and
            // bit for the snapshot flag, so reading them with other types throws into the catch.
            bool isRCSIOn = reader.GetBoolean(1);
            ReportFile.OutputBoolean("Read Committed Snapshot", isRCSIOn, Indent_);

            int transactionIsoLevel = reader.GetInt16(0);
            ReportFile.OutputLong("Transaction Isolation Lvl", transactionIsoLevel, Indent_);
            // Per the code's own note, level 2 is read committed, so "properly configured" needs
            // level 2 together with snapshot on.
            if (transactionIsoLevel == 2 && isRCSIOn == true) //TranLvl=read committed, rcsi=true
            {
              ReportFile.OutputString("RCSI configured", "YES - properly configured", Indent_);
            }
            else
            {
              ReportFile.OutputString("RCSI configured", "NO - expected IsolationLevel = 2 and Read Committed Snapshot = Yes", Indent_);
            }
          }
        }

        cmdText = 
          "SELECT compatibility_level, collation_name, is_auto_close_on, recovery_model_desc " +
          "FROM sys.databases " +
          "where name = db_name()";

        command = new SqlCommand(cmdText);
        command.Connection = connection;
        command.CommandType = CommandType.Text;

        using (SqlDataReader reader = command.ExecuteReader())
        {
          if (reader.Read())
          {
            // compatibility_level is tinyint, so it is read with GetByte and widened for output.
            int compatibilityLevel = reader.GetByte(0);
            ReportFile.OutputLong("Compatibility Level", compatibilityLevel, Indent_);

            bool isAutoClose = reader.GetBoolean(2);
            ReportFile.OutputBoolean("Is Auto Close On", isAutoClose, Indent_);

            string recoveryModel = reader.GetString(3);
            ReportFile.OutputString("Recovery Model", recoveryModel, Indent_);

            string collationName = reader.GetString(1);
            ReportFile.OutputString("Collation Name", collationName, Indent_);
          }
        }

      }
      catch (Exception ex)
      {
        ReportFile.OutputString("Database Configuration", string.Format("Exception occurred: {0}", ex.Message), Indent_);
      }
    }

    /// <summary>
    /// Reports the configured and in-use min and max server memory, then the process's physical
    /// memory in use. The two queries have separate catches, so one can fail without hiding the
    /// other.
    /// </summary>
    private void ReportMemoryConfigurationAndUsage(IPrxReportFile2 ReportFile, SqlConnection connection)
    {
      try
      {
        string cmdText = "SELECT [name], [value], [value_in_use] FROM sys.configurations WHERE [name] = 'max server memory (MB)' OR [name] = 'min server memory (MB)';";
        SqlCommand command = new SqlCommand(cmdText);
        command.Connection = connection;
        command.CommandType = CommandType.Text;
        ProxyRowCollection rowCollection = new ProxyRowCollection();

        ReadMultiSetting(command, new string[] { "name", "value", "value_in_use" }, ref rowCollection);

        foreach (ProxyRow row in rowCollection)
        {
          string name = row.Properties[0].Value;
          string value = row.Properties[1].Value;
          string value_in_use = row.Properties[2].Value;

          // The properties are read by position, 0 name, 1 value, 2 value_in_use, matching the
          // column array passed to ReadMultiSetting. A value that does not parse as int throws
          // into the catch.
          ReportFile.OutputLong(name, int.Parse(value), Indent_);
          ReportFile.OutputLong("value in use", int.Parse(value_in_use), Indent_ * 3);
        }
      }
      catch (Exception ex)
      {
        ReportFile.OutputString("Memory configuration", "<< unable to query sys.configurations >>", Indent_);
        ReportFile.OutputString("", string.Format("Exception occurred: {0}", ex.Message), Indent_);  
      }

      try
      {
        // The query divides KB by 1024 in SQL, so the bigint result is already in MB despite the
        // local variable name.
        SqlCommand command = new SqlCommand("SELECT physical_memory_in_use_kb/1024 AS PMIU FROM sys.dm_os_process_memory;");
        command.Connection = connection;
        command.CommandType = CommandType.Text;

        using (SqlDataReader reader = command.ExecuteReader())
        {
          if (reader.Read())
          {
            long memoryUsageKB = reader.GetFieldValue<long>(0);
            ReportFile.OutputLong("Memory in use (MB)", (int)memoryUsageKB, Indent_);
          }
        }
      }
      catch (Exception ex)
      {
        ReportFile.OutputString("Memory in use (MB)", "<< unable to query sys.dm_os_process_memory >>", Indent_);
        ReportFile.OutputString("", string.Format("Exception occurred: {0}", ex.Message), Indent_);  
      }
    }

    /// <summary>
    /// Writes connection details, then server version, database settings, memory, selected product
    /// tables and per-table sizes. It returns false only when the connection cannot be opened;
    /// reaching the end closes the connection and returns true.
    /// </summary>
    public bool DoSQLReporting(IPrxReportFile2 ReportFile, string SQLInstance, string SQLDatabase, int SQLAuthenticationType, string Username, string Password)
    {
      string[] authTypeDisplay = { "Windows Integrated", "SQL Account", "Windows explicit credentials", "Azure Active Directory" };

      //  Dump out DB connection information
      ReportFile.OutputMinorHeading("Database Overview");
      ReportFile.OutputSectionHeading("Connection Information", "", 0);
      ReportFile.OutputString("Server", SQLInstance, Indent_);
      ReportFile.OutputString("Database", SQLDatabase, Indent_);
      // The index is the raw authentication type, so the array order must match the
      // SqlAuthenticationType values 0 to 3.
      ReportFile.OutputString("Authentication", authTypeDisplay[SQLAuthenticationType], Indent_);
      ReportFile.OutputString("Username", SQLAuthenticationType == (int)SqlAuthenticationType.WindowsIntegrated ? Environment.UserName : Username, Indent_);
      // Integrated security shows a single-sign-on marker. Otherwise a non-empty password is
      // printed only as "[redacted]" and an empty one as blank.
      ReportFile.OutputString("Password", SQLAuthenticationType == (int)SqlAuthenticationType.WindowsIntegrated ? "[single sign on]" : Password.Length > 0 ? "[redacted]" : "", Indent_);

      //  Open connection to DB
      SqlConnection connection = new SqlConnection();
      connection.ConnectionString = PrxSysInfoNet.GenerateConnectionString(SQLInstance, SQLAuthenticationType, Username, Password, SQLDatabase);

      try
      {
        connection.Open();
      }
      catch (Exception ex)
      {
        ReportFile.OutputString("Connection Status", string.Format("Exception occurred: {0}", ex.Message), Indent_);
        // This early return leaves before the report object is released, unlike the normal end of
        // the method.
        return false;
      }


      //  Extract SQL version and edition from DB
      ReportFile.OutputMessage("----------------------------------------------------------------------------------------------------");
      ReportFile.OutputSectionHeading("SQL @@VERSION", "", 0);
      ProxyNameValuePairCollection settingCollection = new ProxyNameValuePairCollection();
      // The UNION returns two rows, Version and Edition, keyed by ConfigKey, so ReadSetting yields
      // exactly those two pairs.
      ReadSetting(new SqlCommand("select N'Version' ConfigKey, @@version ConfigValue UNION " +
                                              "select N'Edition' ConfigKey, CAST(ServerProperty('Edition') AS nvarchar(128)) ConfigValue")
                                              { Connection = connection, CommandType = CommandType.Text },
                                      "ConfigKey", "ConfigValue",
                                      ref settingCollection);

      foreach (var pair in settingCollection)
      {
        ReportFile.OutputString(pair.Name, pair.Value, Indent_);
      }


      ReportFile.OutputMessage("----------------------------------------------------------------------------------------------------");
      ReportRSCIAndOtherSettings(ReportFile, connection);
      ReportMemoryConfigurationAndUsage(ReportFile, connection);

      //
      //	And the rest of the tables as well
      //
      ReportFile.OutputMinorHeading("Selected Database Tables");

      ReportFile.OutputSectionHeading("PrxComponent", "", 0);
      ReportFile.OutputMessage("Note ComponentType:: 0 = Gateway Server; 1 = Web Console; 2 = Auth Mgr; 3 = Web Apps");
      {
        ProxyRowCollection rowCollection = new ProxyRowCollection();
        ReadMultiSetting(new SqlCommand("Select * from PrxComponent Order By ComponentType")
                                             { Connection = connection, CommandType = CommandType.Text },
                                               new string[] { "ComponentId", "ComponentType", "ServerName", "RunAs", "ComponentVersion", "InstallDate", "InstalledBy" },
                                               ref rowCollection);

        foreach (var row in rowCollection)
        {
          ReportFile.OutputString("Row", "", Indent_);
          foreach (var pair in row.Properties)
          {
            ReportFile.OutputString(pair.Name, pair.Value, Indent_ * 2);
          }
        }
      }


      ReportFile.OutputMessage("----------------------------------------------------------------------------------------------------");
      ReportFile.OutputSectionHeading("PrxGateway", "", 0);
      {
        ProxyRowCollection rowCollection = new ProxyRowCollection();
        ReadMultiSetting(new SqlCommand("Select * from PrxGateway")
                                             { Connection = connection, CommandType = CommandType.Text },
                                               new string[] { "GatewayId" },
                                               ref rowCollection);

        foreach (var row in rowCollection)
        {
          foreach (var pair in row.Properties)
          {
            ReportFile.OutputString(pair.Name, pair.Value, Indent_);
          }
        }
      }


      ReportFile.OutputMessage("----------------------------------------------------------------------------------------------------");
      ReportFile.OutputSectionHeading("PrxConfiguration", "", 0);
      settingCollection = new ProxyNameValuePairCollection();
      ReadSetting(new SqlCommand("Select * from PrxConfiguration") 
                                      { Connection = connection, CommandType = CommandType.Text }, 
                                      "ConfigKey", "ConfigValue", 
                                      ref settingCollection);

      foreach (var pair in settingCollection)
      {
        ReportFile.OutputString(pair.Name, pair.Value, Indent_);
      }


      // Only these PrxPIMSetting names are reported, in this order, instead of the whole table.
      List<string> proxyConfigValues = new List<string>();
      proxyConfigValues.Add("IdentityManagerRoot");
      proxyConfigValues.Add("WebConsoleRootInternal");
      proxyConfigValues.Add("WebConsoleRootExternal");
      proxyConfigValues.Add("UseLocalDomain");
      proxyConfigValues.Add("RequireLDAPS");
      proxyConfigValues.Add("AllowMasterSSO");
      proxyConfigValues.Add("PreferUPNname");
      proxyConfigValues.Add("UseAzureAD");
      proxyConfigValues.Add("AzureADDomain");
      proxyConfigValues.Add("AzureADClientId");
      proxyConfigValues.Add("RequireExternalLoginForWC");
      proxyConfigValues.Add("ExternalLoginAllowed");


      ReportFile.OutputMessage("----------------------------------------------------------------------------------------------------");
      ReportFile.OutputSectionHeading("PrxPIMSetting", "aka Authentication Manager Settings", 0);
      //  Extract PrxPIMSetting settings from DB
      settingCollection = new ProxyNameValuePairCollection();
      ReadSetting(new SqlCommand("Select * from PrxPIMSetting")
                                      { Connection = connection, CommandType = CommandType.Text },
                                      "SettingName", "SettingValue",
                                      ref settingCollection);

      // Names are matched ignoring case. A listed name missing from the table prints a "not
      // defined here" marker so absent settings stay visible.
      foreach (var name in proxyConfigValues)
      {
        var pair = settingCollection.FirstOrDefault(setting => setting.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

        if (pair != null)
        {
          ReportFile.OutputString(name, pair.Value, Indent_);
        }
        else
        {
          ReportFile.OutputString(name, "<< not defined here >>", Indent_);
        }
      }


      ////////////////////////////////////////
      //
      //  PrxPIMProvider table
      //
      try
      {
        ReportFile.OutputMessage("----------------------------------------------------------------------------------------------------");
        ReportFile.OutputSectionHeading("PrxPIMProvider", "", 0);
        {
          ProxyRowCollection rowCollection = new ProxyRowCollection();
          // The properties are indexed by position as Name 0, Provider 1, Authorities 2, Enabled
          // 3, Parameters 4, which is why each provider's heading shows the provider type with its
          // name as the value.
          ReadMultiSetting(new SqlCommand("Select * from PrxPIMProvider order by Type, Name")
                                               { Connection = connection, CommandType = CommandType.Text },
                                                 new string[] { "Name", "Provider", "Authorities", "Enabled", "Parameters" },
                                                 ref rowCollection);

          foreach (var row in rowCollection)
          {
            ReportFile.OutputString(row.Properties[1].Value, row.Properties[0].Value, Indent_);
            ReportFile.OutputString("Enabled", row.Properties[3].Value, Indent_ * 2);
            ReportFile.OutputString("Authorities", row.Properties[2].Value, Indent_ * 2);

            JsonDocumentOptions jsonDocOpts = new JsonDocumentOptions() { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
            try
            {
              ReportFile.OutputString("Parameters", "", Indent_ * 2);
              // Parameters must be a JSON object. Unparsable or non-object JSON throws into the
              // per-row catch, so the rest of the providers still print.
              JsonNode node = JsonSerializer.Deserialize<JsonNode>(row.Properties[4].Value);
              JsonObject jsonObject = node.AsObject();
              foreach (var item in jsonObject)
              {
                string key = item.Key.ToLower();
                // The key is lowercased first, so any key containing "applicationkey" or "secret"
                // in any case has its value masked.
                if (key.Contains("applicationkey") ||
                  key.Contains("secret"))
                {
                  ReportFile.OutputString(item.Key, "[[ masked for security ]]", Indent_ * 3);
                } 
                else 
                {
                  // Line breaks are removed so nested JSON values fit on one report line.
                  ReportFile.OutputString(item.Key, item.Value.ToString().Replace("\r","").Replace("\n",""), Indent_ * 3);
                }
              }
            }
            catch (Exception ex) {
              ReportFile.OutputMessage(String.Format("Exception: {0}", ex.Message));
            } // failure to parse is not an error F645125
          }
        }
      }
      catch (Exception ex) {
        ReportFile.OutputMessage(String.Format("Exception: {0}", ex.Message));
      }


      ReportFile.OutputMessage("----------------------------------------------------------------------------------------------------");
      ReportFile.OutputSectionHeading("PrxGatewaySetting", "aka Gateway Settings", 0);
      //  Extract ProxyGateway settings from DB
      settingCollection = new ProxyNameValuePairCollection();
      ReadSetting(new SqlCommand("Select * from PrxGatewaySetting")
                                      { Connection = connection, CommandType = CommandType.Text },
                                      "SettingName", "SettingValue",
                                      ref settingCollection);

      foreach (var pair in settingCollection)
      {
        ReportFile.OutputString(pair.Name, pair.Value, Indent_);
      }


      ReportFile.OutputMessage("----------------------------------------------------------------------------------------------------");
      ReportFile.OutputSectionHeading("PrxGatewayProtSetting", "aka Protocols Settings", 0);
      {
        ProxyRowCollection rowCollection = new ProxyRowCollection();
        ReadMultiSetting(new SqlCommand("Select * from PrxGatewayProtSetting")
                                             { Connection = connection, CommandType = CommandType.Text },
                                               new string[] { "ProtocolName", "GatewayId", "IsEnabled", "Port", "ServerAccessMode", "ServerAccessModeHost", "ServerRestrictions", "ServerRestrictionsHost" },
                                               ref rowCollection);

        foreach (var row in rowCollection)
        {
          ReportFile.OutputString("Row", "", Indent_);
          foreach (var pair in row.Properties)
          {
            ReportFile.OutputString(pair.Name, pair.Value, Indent_ * 2);
          }
        }
      }


      ReportFile.OutputMessage("----------------------------------------------------------------------------------------------------");
      ReportFile.OutputSectionHeading("PrxGatewayProtStatus", "aka Protocols Status", 0);
      {
        ProxyRowCollection rowCollection = new ProxyRowCollection();
        ReadMultiSetting(new SqlCommand("Select * from PrxGatewayProtStatus")
          { Connection = connection, CommandType = CommandType.Text },
            new string[] { "ProtocolName", "ActualPort", "StartupPort", "PrimaryAddress", "FullAddress", "ListenerAddressBindings", "ProtocolStatus" },
            ref rowCollection);

        foreach (var row in rowCollection)
        {
          ReportFile.OutputString("Row", "", Indent_);
          foreach (var pair in row.Properties)
          {
            ReportFile.OutputString(pair.Name, pair.Value, Indent_ * 2);
          }
        }
      }


      ReportFile.OutputMessage("----------------------------------------------------------------------------------------------------");
      ReportFile.OutputSectionHeading("PrxGatewayPollSetting", "aka Polling Ranges", 0);
      {
        ProxyRowCollection rowCollection = new ProxyRowCollection();
        ReadMultiSetting(new SqlCommand("Select * from PrxGatewayPollSetting")
                                             { Connection = connection, CommandType = CommandType.Text },
                                               new string[] { "IpAddress", "Protocol", "SchMonths", "SchHours", "SchMinutes", "DaysOfMonth", "DaysOfWeek" },
                                               ref rowCollection);

        foreach (var row in rowCollection)
        {
          ReportFile.OutputString("Row", "", Indent_);
          foreach (var pair in row.Properties)
          {
            ReportFile.OutputString(pair.Name, pair.Value, Indent_ * 2);
          }
        }
      }


      ReportFile.OutputMessage("----------------------------------------------------------------------------------------------------");
      ReportFile.OutputSectionHeading("PrxGatewaySchSetting", "aka Periodic Tasks Schedule", 0);
      {
        ProxyRowCollection rowCollection = new ProxyRowCollection();
        ReadMultiSetting(new SqlCommand("Select * from PrxGatewaySchSetting")
                                             { Connection = connection, CommandType = CommandType.Text },
                                               new string[] { "SchMonths", "SchHours", "SchMinutes", "DaysOfMonth", "DaysOfWeek" },
                                               ref rowCollection);

        foreach (var row in rowCollection)
        {
          ReportFile.OutputString("Row", "", Indent_);
          foreach (var pair in row.Properties)
          {
            ReportFile.OutputString(pair.Name, pair.Value, Indent_ * 2);
          }
        }
      }


      ReportFile.OutputMessage("----------------------------------------------------------------------------------------------------");
      ReportFile.OutputSectionHeading("PrxGatewayCertificate", "aka Gateway Certificate", 0);
      {
        ProxyRowCollection rowCollection = new ProxyRowCollection();
        ReadMultiSetting(new SqlCommand("Select * from PrxGatewayCertificate")
                                             { Connection = connection, CommandType = CommandType.Text },
                                               new string[] { "CertificateName", "CertNotBefore", "CertNotAfter", "Thumbprint" },
                                               ref rowCollection);

        foreach (var row in rowCollection)
        {
          ReportFile.OutputString("Row", "", Indent_);
          foreach (var pair in row.Properties)
          {
            ReportFile.OutputString(pair.Name, pair.Value, Indent_ * 2);
          }
        }
      }


      ReportFile.OutputMessage("----------------------------------------------------------------------------------------------------");
      ReportFile.OutputSectionHeading("RowCounts per TableName", ".......  RowCounts  TotalSizeMB", 0);
      {
        ProxyRowCollection rowCollection = new ProxyRowCollection();
        // Table size is total pages divided by 128, as SQL Server pages are 8 KB, so 256 pages
        // gives 2.00 MB. Rows are grouped by schema, table and row count.
        ReadMultiSetting(new SqlCommand("SELECT t.Name AS TableName, p.rows AS RowCounts, CAST(ROUND((SUM(a.total_pages) / 128.00), 2) AS NUMERIC(36, 2)) AS TotalSizeMB "
                                                    + " FROM sys.tables t INNER JOIN sys.indexes i ON t.OBJECT_ID = i.object_id "
                                                    + " INNER JOIN sys.partitions p ON i.object_id = p.OBJECT_ID AND i.index_id = p.index_id "
                                                    + " INNER JOIN sys.allocation_units a ON p.partition_id = a.container_id "
                                                    + " INNER JOIN sys.schemas s ON t.schema_id = s.schema_id "
                                                    + " GROUP BY t.Name, s.Name, p.Rows ORDER BY s.Name, t.Name")
                                             { Connection = connection, CommandType = CommandType.Text },
                                               new string[] { "TableName", "RowCounts", "TotalSizeMB" },
                                               ref rowCollection);

        foreach (var row in rowCollection)
        {
          // Dots are appended and the result is cut to 35 characters to form a dotted leader. For
          // example, "PrxGateway" becomes "PrxGateway" plus 25 dots, and names longer than 35
          // characters are truncated.
          string padString = row.Properties[0].Value + "....................................";
          string outVal = string.Format("  {0,35} {1,10} {2,12}", padString.Substring(0, 35), row.Properties[1].Value, row.Properties[2].Value);

          ReportFile.OutputMessage(outVal);
        }
      }

      //
      //  Clean up
      connection.Close();
      connection.Dispose();

      // The report reference is released only on this successful path; the earlier return false
      // does not reach it.
      Marshal.ReleaseComObject(ReportFile);

      return true;
    }
  }
}
