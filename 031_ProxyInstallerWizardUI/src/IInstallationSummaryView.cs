/*
 * Write-only summary page that takes key/value parameters and the planned package list.
 */
using System.Collections.Generic;

namespace ProxyInstallerWizardUI
{
  public interface IInstallationSummaryView : IWizardPageView
  {
    List<KeyValuePair<string, string>> SummaryParameters { set; }
    List<PackagePlanInfo> PackagesToInstall { set; }
  }
}
