// Stand-in for the WiX Burn engine, the host program that runs a bootstrapper application, which
// these machines lack. ManagedBootstrapperApplication.Run reads a bundle description file named on
// the command line (the shape of BootstrapperApplicationData.xml: WixPackageProperties and Variable
// elements, plus InstalledVersion, Permanent, ExecuteStatus and Registered as this machine's state), gives the
// application its command and engine, and runs Detect, Plan and Apply on an engine thread, raising
// the engine's events. Executing a package records it as installed or removed in the description;
// nothing else is installed. Layout copies the description into the layout folder.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Linq;

namespace WixToolset.BootstrapperApplicationApi
{
    public static class ManagedBootstrapperApplication
    {
        /// <summary>
        /// Runs the application with the process's command line; the process exits with the code
        /// the application quits with, or 1 where that code's low byte (all that a process keeps
        /// on Linux) is 0, so that a failure such as 0x80131500 does not reach the shell as 0.
        /// </summary>
        public static void Run(BootstrapperApplication application)
        {
            int exitCode = Run(application, Environment.GetCommandLineArgs().Skip(1).ToArray());
            Environment.ExitCode = exitCode != 0 && (exitCode & 0xFF) == 0 ? 1 : exitCode;
        }

        /// <summary>
        /// Runs the application with the given command line: the bundle description, then -uninstall,
        /// -layout [folder], -repair, -modify, -quiet, -passive and NAME=value variables. Returns the
        /// exit code the application quit with.
        /// </summary>
        public static int Run(BootstrapperApplication application, string[] commandLine)
        {
            Engine engine = new Engine(application, commandLine);
            try
            {
                application.Start(engine, engine);
            }
            finally
            {
                engine.Stop();
            }
            return engine.ExitCode;
        }
    }

    internal class Engine : IEngine, IBootstrapperCommand
    {
        const int UserExit = unchecked((int)0x80070642);
        readonly BootstrapperApplication ba;
        readonly XDocument bundle;
        readonly Dictionary<string, string> variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly BlockingCollection<Action> operations = new BlockingCollection<Action>();
        readonly Thread thread;
        LaunchAction plannedAction;
        List<KeyValuePair<XElement, ActionState>> plan = new List<KeyValuePair<XElement, ActionState>>();

        public Engine(BootstrapperApplication Application, string[] commandLine)
        {
            ba = Application;
            Action = LaunchAction.Install;
            Display = Display.Full;
            for (int i = 0; i < commandLine.Length; i++)
            {
                string arg = commandLine[i];
                string flag = arg.TrimStart('-').ToLowerInvariant();
                if (arg.StartsWith("-"))
                {
                    if (flag == "uninstall") Action = LaunchAction.Uninstall;
                    else if (flag == "repair") Action = LaunchAction.Repair;
                    else if (flag == "modify") Action = LaunchAction.Modify;
                    else if (flag == "quiet" || flag == "q" || flag == "silent") Display = Display.None;
                    else if (flag == "passive") Display = Display.Passive;
                    else if (flag == "layout")
                    {
                        Action = LaunchAction.Layout;
                        if (i + 1 < commandLine.Length && !commandLine[i + 1].StartsWith("-") && !commandLine[i + 1].Contains("="))
                            variables["WixBundleLayoutDirectory"] = Path.GetFullPath(commandLine[++i]);
                    }
                }
                else if (arg.Contains("=")) variables[arg.Substring(0, arg.IndexOf('='))] = arg.Substring(arg.IndexOf('=') + 1);
                else BootstrapperApplicationDataPath = Path.GetFullPath(arg);
            }
            if (BootstrapperApplicationDataPath == null)
                throw new ArgumentException("The bundle description file must be given on the command line.");

            bundle = XDocument.Load(BootstrapperApplicationDataPath);
            XElement properties = bundle.Root.Element("WixBundleProperties") ?? new XElement("WixBundleProperties");
            foreach (XElement variable in bundle.Root.Elements("Variable"))
            {
                if (!variables.ContainsKey((string)variable.Attribute("Id")) && variable.Attribute("Value") != null)
                    variables[(string)variable.Attribute("Id")] = (string)variable.Attribute("Value");
            }
            variables["WixBundleName"] = (string)properties.Attribute("DisplayName") ?? "";
            variables["WixBundleVersion"] = (string)properties.Attribute("Version") ?? "0.0.0.0";
            variables["WixBundleOriginalSourceFolder"] = Path.GetDirectoryName(BootstrapperApplicationDataPath) + Path.DirectorySeparatorChar;
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.Is64BitOperatingSystem)
                variables["VersionNT64"] = Environment.OSVersion.Version.ToString(3);
            Resume = (string)properties.Attribute("Registered") == "yes" ? ResumeType.Arp : ResumeType.None;

            thread = new Thread(() => { foreach (Action operation in operations.GetConsumingEnumerable()) operation(); }) { IsBackground = true, Name = "Engine" };
            thread.Start();
        }

        public LaunchAction Action { get; }
        public Display Display { get; }
        public RelationType Relation => RelationType.None;
        public ResumeType Resume { get; }
        public string BootstrapperApplicationDataPath { get; }
        public int ExitCode { get; private set; }

        IEnumerable<XElement> Packages => bundle.Root.Elements("WixPackageProperties");
        static string Id(XElement package) => (string)package.Attribute("Package");

        public bool ContainsVariable(string name) { lock (variables) return variables.ContainsKey(name); }

        public string GetVariableString(string name)
        {
            lock (variables)
            {
                string value;
                if (!variables.TryGetValue(name, out value)) throw new COMException("The variable " + name + " was not found.", unchecked((int)0x80070490));
                return value;
            }
        }

        public void SetVariableString(string name, string value, bool formatted) { lock (variables) variables[name] = value; }

        public void Quit(int exitCode) { ExitCode = exitCode; }

        internal void Stop() { operations.CompleteAdding(); }

        public void Detect() { operations.Add(DoDetect); }

        public void Plan(LaunchAction action, BundleScope plannedScope) { operations.Add(() => DoPlan(action)); }

        public void Apply(IntPtr hwndParent) { operations.Add(DoApply); }

        void DoDetect()
        {
            int status = 0;
            foreach (XElement package in Packages)
            {
                if (ba.Raise(new DetectPackageBeginEventArgs { PackageId = Id(package) }).Cancel) { status = UserExit; break; }
                Version bundled = new Version((string)package.Attribute("Version") ?? "0.0");
                Version installed = package.Attribute("InstalledVersion") == null ? null : new Version((string)package.Attribute("InstalledVersion"));
                PackageState state = installed == null ? PackageState.Absent : installed == bundled ? PackageState.Present : installed > bundled ? PackageState.Obsolete : PackageState.Absent;
                if (installed != null && installed != bundled)
                {
                    ba.Raise(new DetectRelatedMsiPackageEventArgs { PackageId = Id(package), Version = installed.ToString(),
                        Operation = installed < bundled ? RelatedOperation.MajorUpgrade : RelatedOperation.Downgrade });
                }
                ba.Raise(new DetectPackageCompleteEventArgs { PackageId = Id(package), State = state });
            }
            ba.Raise(new DetectCompleteEventArgs { Status = status });
        }

        void DoPlan(LaunchAction action)
        {
            plannedAction = action;
            plan = new List<KeyValuePair<XElement, ActionState>>();
            foreach (XElement package in Packages)
            {
                RequestState requested = action == LaunchAction.Uninstall ? RequestState.Absent : action == LaunchAction.Layout ? RequestState.None
                    : action == LaunchAction.Repair ? RequestState.Repair : RequestState.Present;
                // A permanent package (a prerequisite) is never removed.
                if (requested == RequestState.Absent && (string)package.Attribute("Permanent") == "yes") requested = RequestState.None;
                PlanPackageBeginEventArgs begin = ba.Raise(new PlanPackageBeginEventArgs { PackageId = Id(package), State = requested });
                bool present = (string)package.Attribute("InstalledVersion") == (string)package.Attribute("Version");
                ActionState execute = ActionState.None;
                if (begin.State == RequestState.Present || begin.State == RequestState.ForcePresent || begin.State == RequestState.Repair)
                    execute = !present ? ActionState.Install : begin.State == RequestState.Present ? ActionState.None : ActionState.Repair;
                else if (begin.State == RequestState.Absent || begin.State == RequestState.ForceAbsent)
                    execute = package.Attribute("InstalledVersion") != null ? ActionState.Uninstall : ActionState.None;
                plan.Add(new KeyValuePair<XElement, ActionState>(package, execute));
                ba.Raise(new PlannedPackageEventArgs { PackageId = Id(package), Execute = execute });
                ba.Raise(new PlanPackageCompleteEventArgs { PackageId = Id(package), Requested = begin.State });
            }
            ba.Raise(new PlanCompleteEventArgs { Status = 0 });
        }

        void DoApply()
        {
            int status = ba.Raise(new ApplyBeginEventArgs()).Cancel ? UserExit : 0;
            bool layout = plannedAction == LaunchAction.Layout;
            List<KeyValuePair<XElement, ActionState>> toCache = layout ? Packages.Select(p => new KeyValuePair<XElement, ActionState>(p, ActionState.None)).ToList()
                : plan.Where(p => p.Value == ActionState.Install || p.Value == ActionState.Repair).ToList();
            for (int i = 0; status == 0 && i < toCache.Count; i++)
            {
                status = Cache(Id(toCache[i].Key), (i + 1) * 100 / toCache.Count);
            }
            if (status == 0 && layout)
            {
                string folder = GetVariableString("WixBundleLayoutDirectory");
                Directory.CreateDirectory(folder);
                File.Copy(BootstrapperApplicationDataPath, Path.Combine(folder, Path.GetFileName(BootstrapperApplicationDataPath)), true);
            }
            if (status == 0 && !layout)
            {
                List<KeyValuePair<XElement, ActionState>> toExecute = plan.Where(p => p.Value != ActionState.None).ToList();
                if (ba.Raise(new ExecuteBeginEventArgs { PackageCount = toExecute.Count }).Cancel) status = UserExit;
                for (int i = 0; status == 0 && i < toExecute.Count; i++)
                {
                    status = Execute(toExecute[i].Key, toExecute[i].Value, (i + 1) * 100 / toExecute.Count);
                }
                XElement properties = bundle.Root.Element("WixBundleProperties");
                if (properties == null) bundle.Root.AddFirst(properties = new XElement("WixBundleProperties"));
                properties.SetAttributeValue("Registered", plannedAction != LaunchAction.Uninstall && Packages.Any(p => p.Attribute("InstalledVersion") != null) ? "yes" : null);
                foreach (XElement variable in bundle.Root.Elements("Variable").Where(v => (string)v.Attribute("Persisted") == "yes"))
                {
                    string value;
                    lock (variables) variables.TryGetValue((string)variable.Attribute("Id"), out value);
                    variable.SetAttributeValue("Value", plannedAction == LaunchAction.Uninstall ? null : value);
                }
                bundle.Save(BootstrapperApplicationDataPath);
            }
            ba.Raise(new ApplyCompleteEventArgs { Status = status, Restart = ApplyRestart.None });
        }

        int Cache(string packageId, int overall)
        {
            if (ba.Raise(new CacheAcquireBeginEventArgs { PackageOrContainerId = packageId, PayloadId = packageId, Action = CacheOperation.Copy, Source = BootstrapperApplicationDataPath }).Cancel)
                return UserExit;
            if (ba.Raise(new CacheAcquireProgressEventArgs { PackageOrContainerId = packageId, PayloadId = packageId, Progress = 1, Total = 1, OverallPercentage = overall }).Cancel)
                return UserExit;
            ba.Raise(new CacheAcquireCompleteEventArgs { PackageOrContainerId = packageId, PayloadId = packageId });
            ba.Raise(new CacheVerifyCompleteEventArgs { PackageOrContainerId = packageId, PayloadId = packageId });
            ba.Raise(new CachePackageCompleteEventArgs { PackageId = packageId });
            return 0;
        }

        int Execute(XElement package, ActionState action, int overall)
        {
            string packageId = Id(package);
            if (ba.Raise(new ExecutePackageBeginEventArgs { PackageId = packageId, Action = action }).Cancel) return UserExit;
            ba.Raise(new ExecuteMsiMessageEventArgs { PackageId = packageId, MessageType = InstallMessage.ActionStart,
                Message = string.Format("Action {0:H:mm:ss}: {1}. {2}", DateTime.Now, action, (string)package.Attribute("DisplayName")) });
            int status;
            while (true)
            {
                if (ba.Raise(new ExecuteProgressEventArgs { PackageId = packageId, ProgressPercentage = 100, OverallPercentage = overall }).Cancel
                    || ba.Raise(new ProgressEventArgs { ProgressPercentage = 100, OverallPercentage = overall }).Cancel)
                    return UserExit;
                int code = (int?)package.Attribute("ExecuteStatus") ?? 0;
                status = code == 0 ? 0 : unchecked((int)0x80070000 | code);
                if (status == 0) break;
                ErrorEventArgs error = ba.Raise(new ErrorEventArgs { PackageId = packageId, ErrorCode = code, UIHint = 0x15,
                    ErrorMessage = new System.ComponentModel.Win32Exception(code).Message });
                if (error.Result != Result.Retry) break;
            }
            if (status == 0)
                package.SetAttributeValue("InstalledVersion", action == ActionState.Uninstall ? null : (string)package.Attribute("Version"));
            ba.Raise(new ExecutePackageCompleteEventArgs { PackageId = packageId, Status = status });
            return status;
        }
    }
}
