using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Proxy.Log;
using ProxyBundleSettings;
using ProxyHelperManaged;
using ProxyProtection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs ProxyBundleSettings as the installer bundle does, with Mono's file registry and a
/// stand-in msiexec (a script that records its arguments) in a temporary folder.
/// </summary>
public class BundleSettingsTests
{
    private static readonly string Root = Path.Combine(Path.GetTempPath(), "ProxyBundleSettings.Tests");
    private static readonly string ProductKey = CommonHelper.REGKEY_SOFTWARE_PROXYV10_HKLM;
    private static readonly string DatabaseKey = ProductKey + "\\" + CommonHelper.PROXYV11_SERVERDATABASE_PATH;
    private static readonly string MsiexecArguments = Path.Combine(Root, "msiexec.args");

    static BundleSettingsTests()
    {
        // What the last run left is cleared first.
        if (Directory.Exists(Root))
        {
            Directory.Delete(Root, true);
        }
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
        Directory.CreateDirectory(Path.Combine(Root, "bin"));
        File.WriteAllText(Path.Combine(Root, "bin", "msiexec.exe"), "#!/bin/sh\necho \"$@\" >> '" + MsiexecArguments + "'\n");
        Process.Start("chmod", "+x \"" + Path.Combine(Root, "bin", "msiexec.exe") + "\"").WaitForExit();
        Environment.SetEnvironmentVariable("PATH", Path.Combine(Root, "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
    }

    public BundleSettingsTests()
    {
        Registry.LocalMachine.DeleteSubKeyTree(@"Software\Proxy Networks, Inc.", false);
        File.Delete(MsiexecArguments);
        File.Delete(Path.Combine(LogManager.LogDirectory, "ProxyBundleSettings.log"));
    }

    /// <summary>
    /// Runs the program's Main with the arguments and returns its exit code.
    /// </summary>
    private static int Run(out string output, params string[] args)
    {
        StringWriter console = new StringWriter();
        TextWriter original = Console.Out;
        Console.SetOut(console);
        try
        {
            return (int)typeof(BundleSettings).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }
        finally
        {
            Console.SetOut(original);
            output = console.ToString();
        }
    }

    private static string Log
    {
        get { return File.ReadAllText(Path.Combine(LogManager.LogDirectory, "ProxyBundleSettings.log")); }
    }

    private static string Context(params string[] pairs)
    {
        var properties = new Dictionary<string, string>();
        for (int i = 0; i < pairs.Length; i += 2)
        {
            properties[pairs[i]] = pairs[i + 1];
        }
        return new InstallUtil().EncodeBundleContext(properties);
    }

    private static readonly string[] DatabaseSettings =
    {
        "PROXY_SQLSERVER_SERVER", "127.0.0.1", "PROXY_SQLSERVER_DATABASE", "RemoteControlGatewayDb",
        "PROXY_SQLSERVER_ADMIN_AUTHENTICATION", "0", "PROXY_SQLSERVER_ADMIN_USERNAME", "", "PROXY_SQLSERVER_ADMIN_PASSWORD", "",
        "PROXY_SQLSERVER_SERVICE_AUTHENTICATION", "1", "PROXY_SQLSERVER_SERVICE_USERNAME", "proxysvc", "PROXY_SQLSERVER_SERVICE_PASSWORD", "svc-pw",
    };

    private static string[] With(params string[] more)
    {
        List<string> all = new List<string>(DatabaseSettings);
        all.AddRange(more);
        return all.ToArray();
    }

    [Fact]
    public void BadCommandLinesPrintTheUsageAndExit1()
    {
        Assert.Equal(1, Run(out string none));
        Assert.Equal(1, Run(out string unknown, "install"));
        Assert.Equal(1, Run(out string noContext, "installorupgrade"));

        Assert.Contains("Not enough arguments", none);
        Assert.Contains("Unknown command 'install'", unknown);
        Assert.Contains("Missing bundlecontext parameter", noContext);
        Assert.Contains("Usage:", noContext);
    }

    [Fact]
    public void InstallOrUpgradeWritesTheDatabaseAndBindingSettings()
    {
        Registry.LocalMachine.CreateSubKey(ProductKey + "\\" + CommonHelper.PROXYV10_BUNDLE_REG_PATH).SetValue("Installer", "old");

        Assert.Equal(0, Run(out string output, "installorupgrade", Context(With("PROXY_IIS_WEBSITE_PORTS", "443,8443", "ONDEMANDACCESSMODE", "1"))));

        RegistryKey key = Registry.LocalMachine.OpenSubKey(DatabaseKey);
        Assert.Equal("127.0.0.1", key.GetValue(CommonHelper.REG_NAM_SQLINSTANCE));
        Assert.Equal("1", key.GetValue(CommonHelper.REG_NAM_SQLSERVICEAUTHTYPE));
        Assert.Equal("proxysvc", key.GetValue(CommonHelper.REG_NAM_SQLSERVICEUSERNAME));
        Assert.StartsWith("#", (string)key.GetValue(CommonHelper.REG_NAM_SQLSERVICEPASSWORD));
        Assert.Equal("svc-pw", ProxyProtectMachineData.Decrypt((string)key.GetValue(CommonHelper.REG_NAM_SQLSERVICEPASSWORD)));
        Assert.Equal("443,8443", key.GetValue(CommonHelper.REG_NAM_SECURESITE_PORT));
        Assert.Equal("8443", key.OpenSubKey("Bindings").GetValue("https://+:8443/"));
        Assert.Null(Registry.LocalMachine.OpenSubKey(ProductKey + "\\" + CommonHelper.PROXYV10_BUNDLE_REG_PATH));
        // The access mode goes to the farm database, which cannot be reached here; that is logged
        // and the install goes on.
        Assert.Contains("WriteBundleInfo has OnDemandAccessMode=1", Log);
        Assert.Contains("WriteBundleInfo/ONDEMANDACCESSMODE block caught exception", Log);
    }

    [Fact]
    public void InstallOrUpgradeWithoutTheDatabaseSettingsFails()
    {
        Assert.Equal(1, Run(out string output, "installorupgrade", Context("PROXY_SQLSERVER_DATABASE", "RemoteControlGatewayDb")));

        Assert.Contains("'PROXY_SQLSERVER_SERVER' was not present", output);
        Assert.Null(Registry.LocalMachine.OpenSubKey(DatabaseKey).GetValue(CommonHelper.REG_NAM_SQLINSTANCE));
    }

    [Fact]
    public void UpgradeRunsTheOldWebConsoleAndIdentityManagerUninstallers()
    {
        Registry.LocalMachine.CreateSubKey(ProductKey + "\\" + CommonHelper.PROXYV10_WC_REG_PATH).SetValue("SilentUninstall", "msiexec.exe /qn /x {WC}");
        Registry.LocalMachine.CreateSubKey(ProductKey + "\\" + CommonHelper.PROXYV10_PIM_REG_PATH).SetValue("SilentUninstall", "uninstall.exe /x {PIM}");

        Assert.Equal(0, Run(out string output, "installorupgrade", Context(With("PROXY_REMOVE_PIMANDWC_ON_UPGRADE", "1"))));

        Assert.Equal("/qn /x {WC}\n", File.ReadAllText(MsiexecArguments));
    }

    [Fact]
    public void UpgradeWithoutTheOldWebConsoleStillRemovesTheIdentityManager()
    {
        Registry.LocalMachine.CreateSubKey(ProductKey + "\\" + CommonHelper.PROXYV10_PIM_REG_PATH).SetValue("SilentUninstall", "msiexec.exe /qn /x {PIM}");

        Assert.Equal(0, Run(out string output, "installorupgrade", Context(With("PROXY_REMOVE_PIMANDWC_ON_UPGRADE", "1"))));

        Assert.Equal("/qn /x {PIM}\n", File.ReadAllText(MsiexecArguments));
    }

    [Fact]
    public void PreflightUninstallsTheOldSqlDrivers()
    {
        Assert.Equal(0, Run(out string output, "preflight", Context("PROXY_REMOVE_ODBCDRIVER17", "0", "PROXY_REMOVE_OLEDBDRIVER", "yes")));

        Assert.Equal("/qn /x {0E0F96AC-80DE-4400-A40C-429D63293651}\n/qn /x {76EB75D2-CCF6-41A9-90B6-922DE9146276}\n", File.ReadAllText(MsiexecArguments));
    }

    [Fact]
    public void RemoveDeletesTheBundleSettingsEvenWhenThereAreNone()
    {
        Registry.LocalMachine.CreateSubKey(ProductKey + "\\" + CommonHelper.PROXYV10_BUNDLE_REG_PATH).SetValue("Installer", "old");

        Assert.Equal(0, Run(out string first, "remove"));
        Assert.Null(Registry.LocalMachine.OpenSubKey(ProductKey + "\\" + CommonHelper.PROXYV10_BUNDLE_REG_PATH));
        Assert.Equal(0, Run(out string second, "remove"));
        Assert.Contains("DeleteBundleInfo exception", Log);
    }

    [Fact]
    public void RemovePreflightDoesNothing()
    {
        Assert.Equal(0, Run(out string output, "removepreflight"));

        Assert.Contains("RemovePreflight - nothing to do", Log);
        Assert.False(File.Exists(MsiexecArguments));
    }
}
