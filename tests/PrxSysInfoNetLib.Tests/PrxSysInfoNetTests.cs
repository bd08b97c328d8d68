using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Data.SqlClient;
using Microsoft.Web.Administration;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Proxy.Utility.PrxSysInfoNetLib;
using Xunit;

/// <summary>
/// The report file of the native program: each call becomes one line. It is handed to
/// PrxSysInfoNet as a COM object, as the native program hands in its own.
/// </summary>
public class Report : IPrxReportFile2
{
    public readonly List<string> Lines = new List<string>();

    public IPrxReportFile2 Com
    {
        get
        {
            IntPtr unknown = Marshal.GetComInterfaceForObject(this, typeof(IPrxReportFile2));
            try
            {
                return (IPrxReportFile2)Marshal.GetTypedObjectForIUnknown(unknown, Type.GetType("System.__ComObject"));
            }
            finally
            {
                Marshal.Release(unknown);
            }
        }
    }

    public void OutputMajorHeading(string heading) => Lines.Add("== " + heading);
    public void OutputMinorHeading(string heading) => Lines.Add("-- " + heading);
    public void OutputSectionHeading(string name, string subHeading, int indent) => Lines.Add(indent + " [" + name + "] " + subHeading);
    public void OutputString(string name, string value, int indent) => Lines.Add(indent + " " + name + ": " + value);
    public void OutputBoolean(string name, bool value, int indent) => OutputString(name, value.ToString(), indent);
    public void OutputLong(string name, int value, int indent) => OutputString(name, value.ToString(), indent);
    public void OutputMessage(string message) => Lines.Add(message);
    public void AddPossibleIssue(string issue) => Lines.Add("issue: " + issue);
    public void DumpCertificateSecurityDescriptor(string storeName, string thumbprint) => Lines.Add("descriptor " + storeName + " " + thumbprint);
}

public class PrxSysInfoNetTests
{
    private const string BoundThumbprint = "00112233445566778899AABBCCDDEEFF00112233";
    private readonly PrxSysInfoNet sysInfo = new PrxSysInfoNet();

    public PrxSysInfoNetTests()
    {
        ServerManager.ConfigurationFile = Path.Combine(Path.GetTempPath(), "PrxSysInfoNetLib.Tests", "applicationHost.xml");
        Directory.CreateDirectory(Path.GetDirectoryName(ServerManager.ConfigurationFile));
        File.WriteAllText(ServerManager.ConfigurationFile, @"<configuration>
  <applicationPools>
    <add name='ProxyWebConsole' managedPipelineMode='Classic' enable32BitAppOnWin64='true' autoStart='false' state='Stopped'>
      <processModel identityType='SpecificUser' userName='svc-proxy' idleTimeout='PT5M' />
      <recycling time='P1D' />
    </add>
  </applicationPools>
  <sites>
    <site name='Default Web Site' id='1'>
      <application path='/ProxyWeb' applicationPool='ProxyWebConsole' enabledProtocols='http,https'>
        <virtualDirectory path='/' physicalPath='/srv/ProxyWeb' />
      </application>
      <bindings>
        <binding protocol='http' bindingInformation='*:80:' />
        <binding protocol='https' bindingInformation='*:443:' certificateHash='" + BoundThumbprint.ToLower() + @"' certificateStoreName='My' />
        <binding protocol='https' bindingInformation='*:8443:' />
      </bindings>
    </site>
  </sites>
  <sections>
    <section path='system.webServer/security/authentication/anonymousAuthentication' location='Default Web Site/ProxyWeb' enabled='false' />
    <section path='system.webServer/security/authentication/windowsAuthentication' location='Default Web Site/ProxyWeb' enabled='true' />
    <section path='system.web/authentication' location='Default Web Site/ProxyWeb' mode='3' />
  </sections>
</configuration>");
    }

    [Fact]
    public void IISReportListsPoolsSitesBindingsAndAuthentication()
    {
        Report report = new Report();
        sysInfo.DoIISReporting(report.Com);

        Assert.Equal(new[]
        {
            "-- Application Pools",
            "0 [Application Pool] ",
            "2 Name: ProxyWebConsole",
            "2 ManagedPipelineMode: Classic",
            "2 ManagedRuntimeVersion: v4.0",
            "2 Enable32BitAppOnWin64: True",
            "2 IdentityType: SpecificUser",
            "2 Username: svc-proxy",
            "2 AutoStart: False",
            "2 State: Stopped",
            "2 IdleTimeout: 00:05:00",
            "2 PeriodicRestart (Minutes): 1440",
            "-- Web Sites",
            "0 [Web Site] ",
            "2 Name: Default Web Site",
            "2 Id: 1",
            "2 Binding: ",
            "4 BindingInformation: *:80:",
            "4 Protocol: http",
            "2 Binding: ",
            "4 BindingInformation: *:443:",
            "4 Protocol: https",
            "4 Certificate Hash: " + BoundThumbprint,
            "6 ERROR: Unable to find certificate in store 'My'",
            "2 Binding: ",
            "4 BindingInformation: *:8443:",
            "4 Protocol: https",
            "4 Certificate: << Not Selected >>",
            "2 Application: ",
            "4 Path: /ProxyWeb",
            "4 ApplicationPoolName: ProxyWebConsole",
            "4 EnabledProtocol: http,https",
            "4 PhysicalPath: /srv/ProxyWeb",
            "4 Authentication: ",
            "6 Anonymous Auth: False",
            "6 Forms Auth: True",
            "6 Basic Auth: False",
            "6 Windows Auth: True",
        }, report.Lines);
    }

    /// <summary>
    /// A self-signed server certificate with its private key, key usages and two DNS names.
    /// </summary>
    private static X509Certificate2 ServerCertificate()
    {
        SecureRandom random = new SecureRandom();
        RsaKeyPairGenerator keys = new RsaKeyPairGenerator();
        keys.Init(new KeyGenerationParameters(random, 1024));
        AsymmetricCipherKeyPair pair = keys.GenerateKeyPair();
        X509V3CertificateGenerator generator = new X509V3CertificateGenerator();
        X509Name name = new X509Name("CN=gateway.example");
        generator.SetSerialNumber(BigInteger.ValueOf(7));
        generator.SetIssuerDN(name);
        generator.SetSubjectDN(name);
        generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
        generator.SetNotAfter(DateTime.UtcNow.AddYears(1));
        generator.SetPublicKey(pair.Public);
        generator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.KeyEncipherment));
        generator.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(KeyPurposeID.id_kp_serverAuth));
        generator.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(new[] { new GeneralName(GeneralName.DnsName, "gateway.example"), new GeneralName(GeneralName.DnsName, "gw.example") }));
        Pkcs12Store pfx = new Pkcs12StoreBuilder().Build();
        pfx.SetKeyEntry("gateway", new AsymmetricKeyEntry(pair.Private), new[] { new X509CertificateEntry(generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", pair.Private, random))) });
        using (MemoryStream stream = new MemoryStream())
        {
            pfx.Save(stream, "pw".ToCharArray(), random);
            return new X509Certificate2(stream.ToArray(), "pw");
        }
    }

    [Fact]
    public void CertificateDumpShowsDetailsUsagesNamesAndChainOnlyWhenAsked()
    {
        X509Certificate2 cert = ServerCertificate();
        string thumbprint = cert.Thumbprint;
        Report report = new Report();
        PrxSysInfoNet.DumpCertificate(report.Com, cert, new X509Store(StoreName.My, StoreLocation.LocalMachine), 2, true, true);
        PrxSysInfoNet.DumpCertificate(report.Com, cert, new X509Store(StoreName.My, StoreLocation.LocalMachine), 0, false, false);

        Assert.Equal(new[]
        {
            "2 Friendly Name: " + cert.FriendlyName,
            "2 Valid From: " + cert.NotBefore.ToLocalTime(),
            "2 Valid Until: " + cert.NotAfter.ToLocalTime(),
            "2 Thumbprint: " + thumbprint,
            "2 Has Private Key: Yes",
            "descriptor My " + thumbprint,
            "2 Key Usage: KeyEncipherment, DigitalSignature",
            "2 Enh Key Usage: " + new Oid("1.3.6.1.5.5.7.3.1").FriendlyName + "(1.3.6.1.5.5.7.3.1)",
            "2 Subject Alt Name: DNS Name=gateway.example",
            "2 Subject Alt Name: DNS Name=gw.example",
            "2 Chain root thumbprint: " + thumbprint + " (self-signed)",
            "0 Friendly Name: " + cert.FriendlyName,
            "0 Valid Until: " + cert.NotAfter.ToLocalTime(),
            "0 Thumbprint: " + thumbprint,
        }, report.Lines.Where(line => !line.StartsWith("2 Status: ")));
        // Its root is trusted nowhere: the chain's status follows the root's thumbprint.
        Assert.StartsWith("2 Status: ", report.Lines[11]);
    }

    [Fact]
    public void CertificateReportNamesConfiguredCertificatesMissingFromTheMachineStore()
    {
        const string gatewayThumbprint = "FFEEDDCCBBAA99887766554433221100FFEEDDCC";
        sysInfo.DoIISReporting(new Report().Com);
        Report report = new Report();
        sysInfo.DoCertificateReporting(report.Com, gatewayThumbprint);

        Assert.Equal(new[] { "== Certificate Store: LocalMachine/My", "== Certificate Store: LocalMachine/WebHosting", "== Certificate Store: LocalMachine/Root" },
            report.Lines.Where(line => line.StartsWith("== ")));
        int missing = report.Lines.IndexOf("-- Missing Certificate(s)");
        Assert.Equal(new[]
        {
            "ERROR: Certificate " + BoundThumbprint + " configured for use but missing from LocalMachine/MY store",
            "issue: Certificate " + BoundThumbprint + " configured for use but missing from LocalMachine/MY store",
            "ERROR: Certificate " + gatewayThumbprint + " configured for use but missing from LocalMachine/MY store",
            "issue: Certificate " + gatewayThumbprint + " configured for use but missing from LocalMachine/MY store",
        }, report.Lines.Skip(missing + 1).Take(4));
        if (Environment.OSVersion.Platform != PlatformID.Win32NT)
        {
            // The services' stores are Windows' own (crypt32): elsewhere the report says so.
            Assert.StartsWith("0 Unable to open store SERVICE\\ProxyGatewayService\\MY: ", report.Lines[missing - 1]);
            Assert.Contains(report.Lines, line => line.StartsWith("0 Unable to open store SERVICE\\ProxyHostService\\MY: "));
        }
    }

    [Fact]
    public void EventReportReadsBothLogsOrFailsToTheHostWhereThereIsNoEventLog()
    {
        Report report = new Report();
        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
        {
            sysInfo.DoEventReporting(report.Com);
            Assert.Equal(new[] { "-- Application Event Log (machine local time)", "-- System Event Log (machine local time)" }, report.Lines.Where(line => line.StartsWith("-- ")));
            Assert.All(report.Lines.Where(line => line.StartsWith("0 2")), line => Assert.Matches(@"^0 \d{4}-\d\d-\d\d \d\d:\d\d:\d\d: ID=\d+ +Source=\S", line));
        }
        else
        {
            // Mono has no reader of Windows event logs: the call fails before writing anything.
            Assert.ThrowsAny<Exception>(() => sysInfo.DoEventReporting(report.Com));
            Assert.Empty(report.Lines);
        }
    }

    [Fact]
    public void DatabaseReportShowsTheConnectionAndEndsWhereItCannotConnect()
    {
        Report report = new Report();
        Assert.False(sysInfo.DoSQLReporting(report.Com, "localhost", "RemoteControlGatewayDb", 0, "", ""));

        Assert.Equal(new[]
        {
            "-- Database Overview",
            "0 [Connection Information] ",
            "2 Server: localhost",
            "2 Database: RemoteControlGatewayDb",
            "2 Authentication: Windows Integrated",
            "2 Username: " + Environment.UserName,
            "2 Password: [single sign on]",
        }, report.Lines.Take(7));
        Assert.StartsWith("2 Connection Status: Exception occurred: ", report.Lines.Last());
    }

    [Fact]
    public void ConnectionStringCarriesTheLoginOfEachAuthenticationType()
    {
        SqlConnectionStringBuilder Build(int type, string database) => new SqlConnectionStringBuilder(PrxSysInfoNet.GenerateConnectionString("db.example", type, "user", "secret", database));

        SqlConnectionStringBuilder windows = Build(0, "");
        Assert.Equal(("db.example", "RemoteControlGatewayDb", true, SqlAuthenticationMethod.NotSpecified, ""), (windows.DataSource, windows.InitialCatalog, windows.IntegratedSecurity, windows.Authentication, windows.UserID));
        Assert.Equal((SqlConnectionEncryptOption.Mandatory, true, 120), (windows.Encrypt, windows.TrustServerCertificate, windows.ConnectTimeout));

        SqlConnectionStringBuilder sql = Build(1, "Farm");
        Assert.Equal(("Farm", false, SqlAuthenticationMethod.SqlPassword, "user", "secret"), (sql.InitialCatalog, sql.IntegratedSecurity, sql.Authentication, sql.UserID, sql.Password));

        SqlConnectionStringBuilder windowsLogin = Build(2, "Farm");
        Assert.Equal((false, SqlAuthenticationMethod.NotSpecified, "user", "secret"), (windowsLogin.IntegratedSecurity, windowsLogin.Authentication, windowsLogin.UserID, windowsLogin.Password));

#pragma warning disable CS0618
        Assert.Equal(SqlAuthenticationMethod.ActiveDirectoryPassword, Build(3, "Farm").Authentication);
#pragma warning restore CS0618
    }
}
