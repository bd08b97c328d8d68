// Stand-in for the types of WixToolset.BootstrapperApplicationApi that the bootstrapper
// application uses: the engine and command interfaces, the enums and the event arguments. Only the
// members the callers use are here; Engine.cs holds the stand-in engine that raises the events.
using System;
using System.Collections.Generic;

namespace WixToolset.BootstrapperApplicationApi
{
    public enum LaunchAction { Unknown, Help, Layout, Uninstall, Cache, Install, Modify, Repair, UpdateReplace, UpdateReplaceEmbedded }
    public enum Display { Unknown, Embedded, None, Passive, Full }
    public enum RelationType { None, Detect, Upgrade, Addon, Patch, Dependent, Update }
    public enum ResumeType { None, Invalid, Interrupted, RebootPending, Reboot, Suspend, Arp }
    public enum RequestState { None, ForceAbsent, Absent, Cache, Present, ForcePresent, Repair }
    public enum PackageState { Unknown, Obsolete, Absent, Present, Superseded }
    public enum RelatedOperation { None, Downgrade, MinorUpdate, MajorUpgrade, Remove, Install, Repair }
    public enum ActionState { None, Uninstall, Install, Modify, Mend, Repair, MinorUpgrade }
    public enum ApplyRestart { None, RestartRequired, RestartInitiated }
    public enum ApplyCompleteAction { None, Restart }
    public enum CacheOperation { None, Copy, Download, Extract }
    public enum BundleScope { Default, PerMachine, PerUser }
    public enum InstallMessage { FatalExit, Error = 0x01000000, Warning = 0x02000000, User = 0x03000000, Info = 0x04000000, ActionStart = 0x08000000, ActionData = 0x09000000, Progress = 0x0A000000 }
    public enum Result { Error = -1, None, Ok, Cancel, Abort, Retry, Ignore, Yes, No, Close, Help, TryAgain, Continue }
    public enum BOOTSTRAPPER_CACHEACQUIRECOMPLETE_ACTION { None, Retry }
    public enum BOOTSTRAPPER_CACHEVERIFYCOMPLETE_ACTION { None, RetryVerification, RetryAcquisition }
    public enum BOOTSTRAPPER_CACHEPACKAGECOMPLETE_ACTION { None, Ignore, Retry }

    public interface IEngine
    {
        bool ContainsVariable(string name);
        string GetVariableString(string name);
        void SetVariableString(string name, string value, bool formatted);
        void Detect();
        void Plan(LaunchAction action, BundleScope plannedScope);
        void Apply(IntPtr hwndParent);
        void Quit(int exitCode);
    }

    public interface IBootstrapperCommand
    {
        LaunchAction Action { get; }
        Display Display { get; }
        RelationType Relation { get; }
        ResumeType Resume { get; }
        string BootstrapperApplicationDataPath { get; }
    }

    public class CreateEventArgs : EventArgs
    {
        public CreateEventArgs(IEngine engine, IBootstrapperCommand command) { Engine = engine; Command = command; }
        public IEngine Engine { get; }
        public IBootstrapperCommand Command { get; }
    }

    public class CancellableEventArgs : EventArgs { public bool Cancel { get; set; } }
    public class StatusEventArgs : EventArgs { public int Status { get; set; } }

    public class DetectPackageBeginEventArgs : CancellableEventArgs { public string PackageId { get; set; } }
    public class DetectPackageCompleteEventArgs : StatusEventArgs { public string PackageId { get; set; } public PackageState State { get; set; } }
    public class DetectRelatedMsiPackageEventArgs : CancellableEventArgs
    {
        public string PackageId { get; set; }
        public string ProductCode { get; set; }
        public string Version { get; set; }
        public RelatedOperation Operation { get; set; }
    }
    public class DetectRelatedBundleEventArgs : CancellableEventArgs
    {
        public string ProductCode { get; set; }
        public RelationType RelationType { get; set; }
        public string BundleTag { get; set; }
        public bool PerMachine { get; set; }
        public string Version { get; set; }
    }
    public class DetectForwardCompatibleBundleEventArgs : CancellableEventArgs
    {
        public string BundleCode { get; set; }
        public RelationType RelationType { get; set; }
        public string Version { get; set; }
    }
    public class DetectCompleteEventArgs : StatusEventArgs { }

    public class PlanPackageBeginEventArgs : CancellableEventArgs { public string PackageId { get; set; } public RequestState State { get; set; } }
    public class PlanPackageCompleteEventArgs : StatusEventArgs { public string PackageId { get; set; } public RequestState Requested { get; set; } }
    public class PlannedPackageEventArgs : EventArgs { public string PackageId { get; set; } public ActionState Execute { get; set; } }
    public class PlanRelatedBundleEventArgs : CancellableEventArgs { public string BundleCode { get; set; } public RequestState State { get; set; } }
    public class PlanCompleteEventArgs : StatusEventArgs { }

    public class ApplyBeginEventArgs : CancellableEventArgs { }
    public class ApplyCompleteEventArgs : StatusEventArgs { public ApplyRestart Restart { get; set; } public ApplyCompleteAction Action { get; set; } }
    public class ProgressEventArgs : CancellableEventArgs { public int ProgressPercentage { get; set; } public int OverallPercentage { get; set; } }
    public class CacheAcquireBeginEventArgs : CancellableEventArgs
    {
        public string PackageOrContainerId { get; set; }
        public string PayloadId { get; set; }
        public string Source { get; set; }
        public CacheOperation Action { get; set; }
    }
    public class CacheAcquireProgressEventArgs : CancellableEventArgs
    {
        public string PackageOrContainerId { get; set; }
        public string PayloadId { get; set; }
        public long Progress { get; set; }
        public long Total { get; set; }
        public int OverallPercentage { get; set; }
    }
    public class CacheAcquireCompleteEventArgs : StatusEventArgs
    {
        public string PackageOrContainerId { get; set; }
        public string PayloadId { get; set; }
        public BOOTSTRAPPER_CACHEACQUIRECOMPLETE_ACTION Action { get; set; }
    }
    public class CacheVerifyCompleteEventArgs : StatusEventArgs
    {
        public string PackageOrContainerId { get; set; }
        public string PayloadId { get; set; }
        public BOOTSTRAPPER_CACHEVERIFYCOMPLETE_ACTION Action { get; set; }
    }
    public class CachePackageCompleteEventArgs : StatusEventArgs { public string PackageId { get; set; } public BOOTSTRAPPER_CACHEPACKAGECOMPLETE_ACTION Action { get; set; } }
    public class ExecuteBeginEventArgs : CancellableEventArgs { public int PackageCount { get; set; } }
    public class ExecutePackageBeginEventArgs : CancellableEventArgs { public string PackageId { get; set; } public ActionState Action { get; set; } }
    public class ExecuteProgressEventArgs : CancellableEventArgs { public string PackageId { get; set; } public int ProgressPercentage { get; set; } public int OverallPercentage { get; set; } }
    public class ExecuteMsiMessageEventArgs : EventArgs
    {
        public string PackageId { get; set; }
        public InstallMessage MessageType { get; set; }
        public string Message { get; set; }
        public IList<string> Data { get; set; } = new List<string>();
        public Result Result { get; set; }
    }
    public class ExecutePackageCompleteEventArgs : StatusEventArgs { public string PackageId { get; set; } public ApplyRestart Restart { get; set; } public Result Action { get; set; } }
    public class ErrorEventArgs : EventArgs
    {
        public string PackageId { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public int UIHint { get; set; }
        public IList<string> Data { get; set; } = new List<string>();
        public Result Result { get; set; }
    }

    /// <summary>
    /// The base class of a bootstrapper application: the engine raises its events, Run shows the
    /// application's user interface.
    /// </summary>
    public abstract class BootstrapperApplication
    {
        protected IEngine engine;

        public event EventHandler<DetectPackageBeginEventArgs> DetectPackageBegin;
        public event EventHandler<DetectPackageCompleteEventArgs> DetectPackageComplete;
        public event EventHandler<DetectRelatedMsiPackageEventArgs> DetectRelatedMsiPackage;
        public event EventHandler<DetectRelatedBundleEventArgs> DetectRelatedBundle;
        public event EventHandler<DetectForwardCompatibleBundleEventArgs> DetectForwardCompatibleBundle;
        public event EventHandler<DetectCompleteEventArgs> DetectComplete;
        public event EventHandler<PlanPackageBeginEventArgs> PlanPackageBegin;
        public event EventHandler<PlanPackageCompleteEventArgs> PlanPackageComplete;
        public event EventHandler<PlannedPackageEventArgs> PlannedPackage;
        public event EventHandler<PlanRelatedBundleEventArgs> PlanRelatedBundle;
        public event EventHandler<PlanCompleteEventArgs> PlanComplete;
        public event EventHandler<ApplyBeginEventArgs> ApplyBegin;
        public event EventHandler<ApplyCompleteEventArgs> ApplyComplete;
        public event EventHandler<ProgressEventArgs> Progress;
        public event EventHandler<CacheAcquireBeginEventArgs> CacheAcquireBegin;
        public event EventHandler<CacheAcquireProgressEventArgs> CacheAcquireProgress;
        public event EventHandler<CacheAcquireCompleteEventArgs> CacheAcquireComplete;
        public event EventHandler<CacheVerifyCompleteEventArgs> CacheVerifyComplete;
        public event EventHandler<CachePackageCompleteEventArgs> CachePackageComplete;
        public event EventHandler<ExecuteBeginEventArgs> ExecuteBegin;
        public event EventHandler<ExecutePackageBeginEventArgs> ExecutePackageBegin;
        public event EventHandler<ExecuteProgressEventArgs> ExecuteProgress;
        public event EventHandler<ExecuteMsiMessageEventArgs> ExecuteMsiMessage;
        public event EventHandler<ExecutePackageCompleteEventArgs> ExecutePackageComplete;
        public event EventHandler<ErrorEventArgs> Error;

        protected virtual void OnCreate(CreateEventArgs args)
        {
            engine = args.Engine;
        }

        protected abstract void Run();

        internal void Start(IEngine Engine, IBootstrapperCommand Command)
        {
            OnCreate(new CreateEventArgs(Engine, Command));
            Run();
        }

        internal T Raise<T>(T args) where T : EventArgs
        {
            Delegate handler = null;
            switch (args)
            {
                case DetectPackageBeginEventArgs _: handler = DetectPackageBegin; break;
                case DetectPackageCompleteEventArgs _: handler = DetectPackageComplete; break;
                case DetectRelatedMsiPackageEventArgs _: handler = DetectRelatedMsiPackage; break;
                case DetectRelatedBundleEventArgs _: handler = DetectRelatedBundle; break;
                case DetectForwardCompatibleBundleEventArgs _: handler = DetectForwardCompatibleBundle; break;
                case DetectCompleteEventArgs _: handler = DetectComplete; break;
                case PlanPackageBeginEventArgs _: handler = PlanPackageBegin; break;
                case PlanPackageCompleteEventArgs _: handler = PlanPackageComplete; break;
                case PlannedPackageEventArgs _: handler = PlannedPackage; break;
                case PlanRelatedBundleEventArgs _: handler = PlanRelatedBundle; break;
                case PlanCompleteEventArgs _: handler = PlanComplete; break;
                case ApplyBeginEventArgs _: handler = ApplyBegin; break;
                case ApplyCompleteEventArgs _: handler = ApplyComplete; break;
                case ProgressEventArgs _: handler = Progress; break;
                case CacheAcquireBeginEventArgs _: handler = CacheAcquireBegin; break;
                case CacheAcquireProgressEventArgs _: handler = CacheAcquireProgress; break;
                case CacheAcquireCompleteEventArgs _: handler = CacheAcquireComplete; break;
                case CacheVerifyCompleteEventArgs _: handler = CacheVerifyComplete; break;
                case CachePackageCompleteEventArgs _: handler = CachePackageComplete; break;
                case ExecuteBeginEventArgs _: handler = ExecuteBegin; break;
                case ExecutePackageBeginEventArgs _: handler = ExecutePackageBegin; break;
                case ExecuteProgressEventArgs _: handler = ExecuteProgress; break;
                case ExecuteMsiMessageEventArgs _: handler = ExecuteMsiMessage; break;
                case ExecutePackageCompleteEventArgs _: handler = ExecutePackageComplete; break;
                case ErrorEventArgs _: handler = Error; break;
            }
            (handler as EventHandler<T>)?.Invoke(this, args);
            return args;
        }
    }
}
