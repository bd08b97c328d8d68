using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Proxy.Log;
using WixToolset.BootstrapperApplicationApi;

namespace ProxyInstallerWizardUI
{
    /// <summary>
    /// The class the engine runs: it opens the wizard window with its controller and hands the
    /// engine's exit code back when the wizard closes.
    /// </summary>
    public class ProxyBootstrapperApplication : BootstrapperApplication, IBootstrapperWrapper
    {
        private IBootstrapperCommand command;
        private List<WixPackageProperties> packageProperties;

        [STAThread]
        public static void Main()
        {
            ManagedBootstrapperApplication.Run(new ProxyBootstrapperApplication());
        }

        public IBootstrapperCommand Command => command;
        public IEngine Engine => engine;
        public IEnumerable<WixPackageProperties> PackageProperties => packageProperties;
        public int ExitCode { get; set; }

        /// <summary>
        /// The engine variable PROXYTESTSKIPFEATURES lists, comma-separated, the checks that test
        /// automation leaves out.
        /// </summary>
        public bool SkipFeatureWhenTesting(TestFeature Feature)
        {
            return engine.ContainsVariable("PROXYTESTSKIPFEATURES") &&
                engine.GetVariableString("PROXYTESTSKIPFEATURES").Split(',').Any(f => f.Trim().Equals(Feature.ToString(), StringComparison.OrdinalIgnoreCase));
        }

        protected override void OnCreate(CreateEventArgs args)
        {
            base.OnCreate(args);
            command = args.Command;
            packageProperties = XDocument.Load(command.BootstrapperApplicationDataPath).Root.Elements("WixPackageProperties")
                .Select(p => new WixPackageProperties { Id = (string)p.Attribute("Package"), DisplayName = (string)p.Attribute("DisplayName") ?? "", Version = (string)p.Attribute("Version") ?? "" })
                .ToList();
        }

        protected override void Run()
        {
            LogManager.InitializeFileLogger("ProxyInstallerWizardUI");
            Application.EnableVisualStyles();
            using (WizardContainerView container = new WizardContainerView())
            {
                int exitCode = 0;
                try
                {
                    BootstrapperWizardController controller = new BootstrapperWizardController(container, this);
                    controller.RequestClose += (sender, e) =>
                    {
                        exitCode = e.ExitCode != 0 ? e.ExitCode : ExitCode;
                        // 3010: the installation is complete and the machine must restart.
                        if (exitCode == 0 && e.Reboot) exitCode = 3010;
                        container.CloseWizard();
                    };
                    if (command.Display == Display.Full)
                    {
                        container.Shown += (sender, e) => controller.MoveForward();
                        Application.Run(container);
                    }
                    else
                    {
                        // A quiet or passive run opens no window: the wizard goes through its
                        // pages unseen and ends the message loop when it closes. The pages hand
                        // the engine the page host's handle from worker threads, so it is made
                        // here, on the thread that runs the loop.
                        controller.RequestClose += (sender, e) => Application.ExitThread();
                        _ = container.NotificationView.WindowHandle;
                        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                        SynchronizationContext.Current.Post(state => controller.MoveForward(), null);
                        Application.Run();
                    }
                }
                catch (Exception ex)
                {
                    LogManager.PrxLog.WriteException(ex);
                    exitCode = ex.HResult;
                    if (command.Display == Display.Full)
                    {
                        MessageBox.Show(ex.Message, BrandInfoManaged.Resource1.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                LogManager.PrxLog.WriteInfo("Exiting with {0}", exitCode);
                engine.Quit(exitCode);
            }
        }
    }
}
