using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using ProxyInstallerWizardUI;
using WixToolset.BootstrapperApplicationApi;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the bootstrapper application through the stand-in engine on a copy of the bundle
/// description, with this machine's registry moved to a temporary folder.
/// </summary>
public static class Bundle
{
    static readonly string Root = Path.Combine(Path.GetTempPath(), "ProxyInstallerWizardUI.Tests");

    static Bundle()
    {
        if (Directory.Exists(Root))
            Directory.Delete(Root, true);
        Directory.CreateDirectory(Root);
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));

        // Mono posts every Windows Forms continuation to the first thread that set up Windows
        // Forms, so that thread runs every wizard window of the tests.
        ManualResetEventSlim ready = new ManualResetEventSlim();
        Thread windows = new Thread(() =>
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            ready.Set();
            foreach (Action job in windowsJobs.GetConsumingEnumerable())
                job();
        }) { IsBackground = true };
        windows.SetApartmentState(ApartmentState.STA);
        windows.Start();
        ready.Wait();
    }

    static readonly BlockingCollection<Action> windowsJobs = new BlockingCollection<Action>();

    public static void OnWindowsThread(Action job)
    {
        windowsJobs.Add(job);
    }

    /// <summary>
    /// A fresh copy of the bundle description; each edit sets Package.Attribute = value.
    /// </summary>
    public static string Copy(params string[] edits)
    {
        string folder = Path.Combine(Root, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        string path = Path.Combine(folder, "Bundle.xml");
        XDocument bundle = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Bundle.xml"));
        for (int i = 0; i < edits.Length; i += 2)
        {
            string[] target = edits[i].Split('.');
            bundle.Root.Elements("WixPackageProperties").Single(p => (string)p.Attribute("Package") == target[0]).SetAttributeValue(target[1], edits[i + 1]);
        }
        bundle.Save(path);
        return path;
    }

    public static string Installed(string path, string package)
    {
        return (string)XDocument.Load(path).Root.Elements("WixPackageProperties").Single(p => (string)p.Attribute("Package") == package).Attribute("InstalledVersion");
    }

    /// <summary>
    /// Gives the body the application as the engine created it, instead of its window.
    /// </summary>
    public static int Run(Action<ProxyBootstrapperApplication> body, params string[] commandLine)
    {
        return ManagedBootstrapperApplication.Run(new Host(body), commandLine);
    }

    /// <summary>
    /// A model over the application, with the packages the controller would add.
    /// </summary>
    public static ProxyGWSBundleWizardStateModel Model(IBootstrapperWrapper application)
    {
        ProxyGWSBundleWizardStateModel model = new ProxyGWSBundleWizardStateModel(application);
        foreach (WixPackageProperties package in application.PackageProperties)
            model.PackagesInfo[package.Id] = new PackageInfo(package.Id, package.DisplayName, package.Version);
        return model;
    }

    class Host : ProxyBootstrapperApplication
    {
        readonly Action<ProxyBootstrapperApplication> body;
        public Host(Action<ProxyBootstrapperApplication> Body) { body = Body; }
        protected override void Run() { body(this); }
    }
}

/// <summary>
/// Keeps what the presenters report; a question is answered with Answer.
/// </summary>
public class RecordingNotificationView : INotificationView
{
    public List<string> Errors = new List<string>();
    public DialogResult Answer = DialogResult.Cancel;

    public IntPtr WindowHandle => IntPtr.Zero;
    public void SetAcceptButton(Button acceptButton) { }
    public void ShowError(Exception Exc) { Errors.Add(Exc.Message); }
    public void ShowError(string ErrorMessage, params object[] Args) { Errors.Add(string.Format(ErrorMessage, Args)); }
    public int ShowError(MessageBoxButtons MBButtons, MessageBoxIcon MBIcon, string ErrorMessage, params object[] Args) { ShowError(ErrorMessage, Args); return (int)Answer; }
    public void ShowBusyMessage(string MessageFmt, params object[] Args) { }
    public void ShowBusyMessage(Action CancelHandler, string MessageFmt, params object[] Args) { }
    public void HideBusyMessage() { }
    public DialogResult UserPrompt(string Message, string Caption, MessageBoxButtons MBButtons, MessageBoxIcon MBIcon) { Errors.Add(Message); return Answer; }
}
