using System;
using System.Collections.Generic;
using WixToolset.BootstrapperApplicationApi;

namespace ProxyInstallerWizardUI
{
  /// <summary>
  /// What the wizard uses of the bootstrapper application: the engine, the launch command, the
  /// bundle's packages and the engine's events.
  /// </summary>
  public interface IBootstrapperWrapper
  {
    IBootstrapperCommand Command { get; }
    IEngine Engine { get; }
    IEnumerable<WixPackageProperties> PackageProperties { get; }

    /// <summary>
    /// The code the bundle exits with, unless the wizard closes with one of its own.
    /// </summary>
    int ExitCode { get; set; }

    /// <summary>
    /// True when test automation asked to leave out the given check.
    /// </summary>
    bool SkipFeatureWhenTesting(TestFeature Feature);

    event EventHandler<DetectPackageBeginEventArgs> DetectPackageBegin;
    event EventHandler<DetectPackageCompleteEventArgs> DetectPackageComplete;
    event EventHandler<DetectRelatedMsiPackageEventArgs> DetectRelatedMsiPackage;
    event EventHandler<DetectRelatedBundleEventArgs> DetectRelatedBundle;
    event EventHandler<DetectForwardCompatibleBundleEventArgs> DetectForwardCompatibleBundle;
    event EventHandler<DetectCompleteEventArgs> DetectComplete;
    event EventHandler<PlanPackageBeginEventArgs> PlanPackageBegin;
    event EventHandler<PlanPackageCompleteEventArgs> PlanPackageComplete;
    event EventHandler<PlannedPackageEventArgs> PlannedPackage;
    event EventHandler<PlanRelatedBundleEventArgs> PlanRelatedBundle;
    event EventHandler<PlanCompleteEventArgs> PlanComplete;
    event EventHandler<ApplyBeginEventArgs> ApplyBegin;
    event EventHandler<ApplyCompleteEventArgs> ApplyComplete;
    event EventHandler<ProgressEventArgs> Progress;
    event EventHandler<CacheAcquireBeginEventArgs> CacheAcquireBegin;
    event EventHandler<CacheAcquireProgressEventArgs> CacheAcquireProgress;
    event EventHandler<CacheAcquireCompleteEventArgs> CacheAcquireComplete;
    event EventHandler<CacheVerifyCompleteEventArgs> CacheVerifyComplete;
    event EventHandler<CachePackageCompleteEventArgs> CachePackageComplete;
    event EventHandler<ExecuteBeginEventArgs> ExecuteBegin;
    event EventHandler<ExecutePackageBeginEventArgs> ExecutePackageBegin;
    event EventHandler<ExecuteProgressEventArgs> ExecuteProgress;
    event EventHandler<ExecuteMsiMessageEventArgs> ExecuteMsiMessage;
    event EventHandler<ExecutePackageCompleteEventArgs> ExecutePackageComplete;
    event EventHandler<ErrorEventArgs> Error;
  }

  /// <summary>
  /// One package of the bundle, as the bootstrapper application data describes it.
  /// </summary>
  public class WixPackageProperties
  {
    public string Id { get; set; }
    public string DisplayName { get; set; }
    public string Version { get; set; }
  }
}
