namespace ProxyInstallerWizardUI
{
  public interface IPackageSpecificExecuteProcessing
  {
    /// <summary>
    /// Aggregates step by step execution operations into a single controlled operation
    /// </summary>
    void PostExecute(string PackageId, int ExecuteResult);
  }
}
