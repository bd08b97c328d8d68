using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ProxyInstallerWizardUI;
using WixToolset.BootstrapperApplicationApi;
using Xunit;

/// <summary>
/// The wizard as the engine starts it, in its window, driven as a user would: pages are waited
/// for, buttons clicked, and message boxes read and closed (so nothing waits for an answer).
/// </summary>
public class WalkTests
{
    class Wizard : IDisposable
    {
        readonly ManualResetEventSlim closed = new ManualResetEventSlim();
        int exitCode = -1;
        public readonly List<string> Messages = new List<string>();

        public Wizard(params string[] commandLine)
        {
            Bundle.OnWindowsThread(() =>
            {
                exitCode = ManagedBootstrapperApplication.Run(new ProxyBootstrapperApplication(), commandLine);
                closed.Set();
            });
        }

        static List<Form> Forms()
        {
            try { return Application.OpenForms.Cast<Form>().ToList(); }
            catch (InvalidOperationException) { return new List<Form>(); }
        }

        WizardContainerView Container => Forms().OfType<WizardContainerView>().FirstOrDefault(c => !c.IsDisposed);

        /// <summary>
        /// Waits until the page of type T shows, closing message boxes meanwhile.
        /// </summary>
        public T Page<T>() where T : Control
        {
            for (int i = 0; i < 600; i++)
            {
                CloseMessageBoxes();
                WizardContainerView container = Container;
                T page = container == null ? null : (T)container.Invoke((Func<Control>)(() =>
                    container.Controls.OfType<WizardViewBaseUserControl>().Single().Controls.OfType<T>().FirstOrDefault()));
                if (page != null)
                    return page;
                Thread.Sleep(100);
            }
            Container?.Invoke((Action)(() => Container.CloseWizard()));
            throw new TimeoutException("No page " + typeof(T).Name + "; messages: " + string.Join(" | ", Messages));
        }

        public void WaitForMessages(int count)
        {
            for (int wait = 0; wait < 100 && Messages.Count < count; wait++)
            {
                CloseMessageBoxes();
                Thread.Sleep(100);
            }
        }

        public void CloseMessageBoxes()
        {
            foreach (Form box in Forms().Where(f => f.GetType().Name == "MessageBoxForm"))
            {
                Messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                box.Invoke((Action)box.Close);
            }
        }

        /// <summary>
        /// Clicks the wizard's button once it is enabled.
        /// </summary>
        public void Click(string text)
        {
            for (int i = 0; i < 300; i++)
            {
                WizardContainerView container = Container;
                Button button = (Button)container.Invoke((Func<Button>)(() => All(container).OfType<Button>().SingleOrDefault(b => b.Text == text && b.Enabled)));
                if (button != null)
                {
                    // Not waited for: the click may end in a message box.
                    container.BeginInvoke((Action)button.PerformClick);
                    return;
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("Button " + text + " stays disabled");
        }

        public void On(Control page, Action action)
        {
            page.Invoke(action);
        }

        public static IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in All(child))
                    yield return grandChild;
            }
        }

        /// <summary>
        /// Waits until the condition holds on the window's thread.
        /// </summary>
        public void Until(Control control, Func<bool> condition)
        {
            for (int i = 0; i < 100 && !(bool)control.Invoke(condition); i++)
                Thread.Sleep(100);
        }

        /// <summary>
        /// A wizard left open by a failed test is closed, so the next one has the display alone.
        /// </summary>
        public void Dispose()
        {
            if (!closed.IsSet)
            {
                CloseMessageBoxes();
                WizardContainerView container = Container;
                container?.BeginInvoke((Action)container.CloseWizard);
                closed.Wait(10000);
            }
        }

        public int Exit()
        {
            for (int i = 0; i < 300 && !closed.IsSet; i++)
            {
                CloseMessageBoxes();
                closed.Wait(100);
            }
            Assert.True(closed.IsSet, "the wizard did not close");
            return exitCode;
        }
    }

    [Fact]
    public void UninstallWalksFromDetectionToFinish()
    {
        string bundle = Bundle.Copy("proxygwsinstaller.InstalledVersion", "11.1.5196.0", "proxywcinstaller.InstalledVersion", "11.1.5196.0");
        using (Wizard wizard = new Wizard(bundle, "-uninstall"))
        {
            wizard.Page<InstallationSummaryView>();
            wizard.Click("Remove");
            wizard.Page<FinishView>();
            wizard.Click("Close");

            Assert.Equal(0, wizard.Exit());
            Assert.Empty(wizard.Messages);
        }
        Assert.Null(Bundle.Installed(bundle, "proxygwsinstaller"));
        Assert.Null(Bundle.Installed(bundle, "proxywcinstaller"));
        Assert.Equal("4.8", Bundle.Installed(bundle, "NetfxForBootstrapper"));
    }

    [Fact]
    public void InstallWalksToTheGatewayLicenceWhichIsRefusedThenCancels()
    {
        string bundle = Bundle.Copy();
        using (Wizard wizard = new Wizard(bundle, "PROXYTESTSKIPFEATURES=OSVersion,PreviousVersions"))
        {
            wizard.Page<InstallationModeSelectionView>();
            wizard.Click("Next >");
            LicenseAgreementView agreement = wizard.Page<LicenseAgreementView>();
            wizard.On(agreement, () => agreement.licenseAgreementAccepted = true);
            wizard.Click("Next >");
            for (int i = 0; i < 3; i++)
            {
                WindowsUserEntryView account = wizard.Page<WindowsUserEntryView>();
                wizard.On(account, () => account.Username = "CORP\\services" + i);
                wizard.Click("Next >");
                for (int wait = 0; wait < 50 && !account.IsDisposed && account.Parent != null; wait++)
                    Thread.Sleep(100);
            }
            GatewayLicenseEntryView licence = wizard.Page<GatewayLicenseEntryView>();
            wizard.Click("Next >");
            wizard.WaitForMessages(1);
            wizard.On(licence, () => licence.isTrialInstall = true);
            wizard.Click("Next >");
            wizard.WaitForMessages(2);
            Assert.Same(licence, wizard.Page<GatewayLicenseEntryView>());
            wizard.Click("Cancel");
            FinishWithErrorView error = wizard.Page<FinishWithErrorView>();
            wizard.Until(error, () => error.Heading != "The installation failed:");
            Assert.Equal("The installation was cancelled.", error.Heading);
            wizard.Click("Close");
            wizard.Exit();

            Assert.Equal(new[] { "License(s) are not sufficient to install product.", "Trial installation is not allowed; your trial period on this machine is expired." }, wizard.Messages);
        }
        Assert.Null(Bundle.Installed(bundle, "proxygwsinstaller"));
    }

    [Fact]
    public void QuietInstallEndsWithAFailureCodeInsteadOfWaiting()
    {
        // Nobody accepts the licence agreement in a quiet run: its refusal fails the installation.
        using (Wizard wizard = new Wizard(Bundle.Copy(), "PROXYTESTSKIPFEATURES=OSVersion,PreviousVersions", "-quiet"))
        {
            Assert.Equal(unchecked((int)0x80131500), wizard.Exit());
            Assert.Empty(wizard.Messages);
        }
    }

    [Fact]
    public void QuietLayoutFinishesAndQuietRepairIsRefused()
    {
        string bundle = Bundle.Copy();
        string folder = System.IO.Path.GetDirectoryName(bundle);
        System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "ServerCertificateWizard.exe"), "wizard");
        using (Wizard layout = new Wizard(bundle, "-layout", System.IO.Path.Combine(folder, "layout"), "-quiet"))
            Assert.Equal(0, layout.Exit());
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(folder, "layout", "ServerCertificateWizard.exe")));

        using (Wizard repair = new Wizard(bundle, "-repair", "-quiet"))
        {
            Assert.NotEqual(0, repair.Exit());
            Assert.Empty(repair.Messages);
        }
    }
}
