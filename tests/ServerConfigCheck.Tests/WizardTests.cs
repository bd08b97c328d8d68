using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Web.Administration;
using ProxyHelperManaged;
using ServerConfigCheck;
using ServerConfigCheck.Pages;
using Xunit;

/// <summary>
/// The wizard in its window, each page's buttons pressed as the window passes them on.
/// </summary>
public class WizardTests : MachineTest, IDisposable
{
    private readonly MainForm form = new MainForm();

    public WizardTests()
    {
        form.Show();
    }

    public void Dispose()
    {
        form.Dispose();
    }

    private T Page<T>() where T : UserControl
    {
        return Assert.IsType<T>(form.CurrentPage);
    }

    private void Next()
    {
        ((IWizardPageInterface)form.CurrentPage).OnWizardPageNextButton();
    }

    private void Back()
    {
        ((IWizardPageInterface)form.CurrentPage).OnWizardPageBackButton();
    }

    private void Set(string field, object value)
    {
        Control control = form.CurrentPage.Controls.Find(field, true).Single();
        if (control is ComboBox combo)
        {
            combo.SelectedItem = value;
        }
        else
        {
            control.Text = (string)value;
        }
    }

    [Fact]
    public void WalkEvaluatesEditsConfirmsAndExecutes()
    {
        InstallServer("443");
        string recordings = Path.Combine(Root, "recordings");
        using (TestCertificate certificate = new TestCertificate("127.0.0.1"))
        {
            Page<WelcomePage>();
            Next();
            // The database cannot be reached here: its connection page comes first, Back skips it.
            Assert.Contains("could not be reached", Page<ManageSQLAdminAccessPage>().Controls["lblExplanation"].Text);
            Back();
            Page<AvailableActionsPage>();
            Next();
            Page<CurrentConfigurationPage>();
            Next();
            Set("txtFQDN", "127.0.0.1");
            Next();
            Set("txtGwsPort", "4443");
            Set("txtWebPorts", "443, 8443");
            Next();
            Page<CertificateSelectionPage>();
            Next();
            Assert.Equal("https://127.0.0.1/auth/", Page<URLConfirmationPage>().Controls["txtPIM"].Text);
            Next();
            Page<GatewayServerAccessPage>();
            Set("cmbIntProtocol", "SSL");
            Set("cmbExtProtocol", "WSS");
            Set("txtExtSpecifier", "gateway.example.com");
            Next();
            Page<NetworkInformationPage>();
            Next();
            Page<GatewayDirectoriesPage>();
            Set("txtRecordingDir", recordings);
            Next();
            Page<ConfirmChangesPage>();
            Assert.Equal("Confirm", form.Controls["btnNext"].Text);
            Next();
            Page<ExecuteChangesPage>();

            Stopwatch wait = Stopwatch.StartNew();
            while (!form.Controls["btnNext"].Enabled && wait.Elapsed < TimeSpan.FromMinutes(1))
            {
                System.Windows.Forms.Application.DoEvents();
            }
            string results = form.CurrentPage.Controls.Find("txtResults", true).Single().Text;

            Assert.Contains("Configuration complete!", results);
            Assert.Equal("4443", Hklm(ProductKey(CommonHelper.PROXYV10_GWS_REG_PATH)).GetValue(CommonHelper.REG_NAM_SSLPORT));
            Assert.Equal("443,8443", Hklm(ProductKey(CommonHelper.PROXYV10_WC_REG_PATH)).GetValue(CommonHelper.REG_NAM_SECURESITE_PORT));
            Assert.Equal("8443", Hklm(ProductKey(CommonHelper.PROXYV11_SERVERDATABASE_PATH) + @"\Bindings").GetValue("https://+:8443/"));
            using (ServerManager iis = new ServerManager())
            {
                Assert.All(iis.Sites[Site].Bindings.Where(b => b.Protocol == "https"), b => Assert.Equal(certificate.Info.Thumbprint.ToLower(), string.Concat(b.CertificateHash.Select(x => x.ToString("x2")))));
                Assert.Equal(new[] { 443, 8443 }, iis.Sites[Site].Bindings.Where(b => b.Protocol == "https").Select(b => b.EndPoint.Port).OrderBy(p => p));
            }
            Assert.True(Directory.Exists(recordings));
            // The farm database's changes end at the connection; the unknown account's HTTP.SYS
            // reservation is a warning.
            Assert.Contains("Database: Setting 'IdentityManagerRoot' will be set to 'https://127.0.0.1/auth/'\r\n**** Exception occurred on previous change ****", results);
            Assert.Contains("Warning: EXAMPLE\\terminal not found", results);

            Next();
            Page<WelcomePage>();
        }
    }

    private void Evaluate()
    {
        Next();
        Back();
        Page<AvailableActionsPage>();
    }

    private string WaitForExecution()
    {
        Stopwatch wait = Stopwatch.StartNew();
        while (!form.Controls["btnNext"].Enabled && wait.Elapsed < TimeSpan.FromMinutes(1))
        {
            System.Windows.Forms.Application.DoEvents();
        }
        return form.CurrentPage.Controls.Find("txtResults", true).Single().Text;
    }

    [Fact]
    public void UnchangedSettingsLeadToTheNoChangesPage()
    {
        InstallServer("443");
        Evaluate();

        form.LoadWizardPage(new GatewayDirectoriesPage());
        Next();

        Page<NoChangesPage>();
        Assert.False(form.Controls["btnNext"].Enabled);
        Back();
        Page<GatewayDirectoriesPage>();
    }

    [Fact]
    public void EditPagesRefuseWhatTheServerCannotUse()
    {
        InstallServer("443");
        Evaluate();

        form.LoadWizardPage(new PreferredDNSPage());
        Set("txtFQDN", "gateway");
        Assert.Contains("at least one dot", Assert.ThrowsAny<Exception>(() => Next()).Message);
        form.LoadWizardPage(new PortSelectionPage());
        Set("txtWebPorts", "443,http");
        Assert.Contains("'http' is not a port number", Assert.ThrowsAny<Exception>(() => Next()).Message);
        Set("txtWebPorts", " ");
        Assert.Contains("at least one https port", Assert.ThrowsAny<Exception>(() => Next()).Message);
        // No certificate of this machine names the server.
        form.LoadWizardPage(new CertificateSelectionPage());
        Assert.Contains("must be selected", Assert.ThrowsAny<Exception>(() => Next()).Message);
        form.LoadWizardPage(new URLConfirmationPage());
        Set("txtPIM", "ftp://vm/auth/");
        Assert.Contains("not a valid http or https URL", Assert.ThrowsAny<Exception>(() => Next()).Message);
        Assert.IsType<URLConfirmationPage>(form.CurrentPage);
    }

    [Fact]
    public void SqlConnectionChangeIsConfirmedThenWritten()
    {
        InstallServer("443");
        Evaluate();
        ((Button)form.CurrentPage.Controls["btnChangeSQL"]).PerformClick();
        Assert.Equal("127.0.0.1", form.CurrentPage.Controls["txtServer"].Text);
        Set("txtServer", @"db.example.com\FARM");
        Set("cmbAuthentication", "SQL Server Account");
        Set("txtUsername", "proxyadmin");
        Set("txtPassword", "secret");
        Next();
        Page<ConfirmChangesPage>();
        Next();
        WaitForExecution();

        ProxyDbHelper.PrxDbConnectionInfo written = new ProxyDbHelper.PrxDbConnectionInfo(true);
        Assert.Equal(@"db.example.com\FARM", written.DbInstanceName);
        Assert.Equal(ProxyDbHelper.SqlAuthenticationType.SqlAccountExplicitCredentials, written.SqlAuthentication);
        Assert.Equal("secret", written.Password);
        Assert.Equal(ProxyDbHelper.SqlAuthenticationType.WindowsIntegrated, new ProxyDbHelper.PrxDbConnectionInfo(false).SqlAuthentication);
    }

    [Fact]
    public void LicenseKeysAreValidatedAndTheListConfirmed()
    {
        InstallServer("443");
        Evaluate();
        GlobalState._currentConfiguration.licenseKeys = new System.Collections.Generic.List<string> { "KEY-1", "KEY-2" };
        ((Button)form.CurrentPage.Controls["btnManageLicenses"]).PerformClick();
        LicenseKeyManagementPage page = Page<LicenseKeyManagementPage>();

        // The licence validation (the product's native library) accepts no key here.
        Assert.Contains("is not valid", Assert.ThrowsAny<Exception>(() => page.AddKey("ABCD-EFGH")).Message);
        Next();
        Page<NoChangesPage>();
        Back();
        ListBox keys = (ListBox)page.Controls["lstKeys"];
        keys.SelectedIndex = 0;
        page.Controls.OfType<Button>().Single(b => b.Text == "Remove").PerformClick();
        Next();

        ListView changes = (ListView)form.CurrentPage.Controls.Find("lvChangeRequests", true).Single();
        Assert.Equal(new[] { "Update license keys to the specified list", "Reload Gateway Settings (Licenses)" }, changes.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));
    }
}
