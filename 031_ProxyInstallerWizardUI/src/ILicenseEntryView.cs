/*
 * Internal page view that passes license keys and a trial-install flag to and from the presenter.
 */
using System.Collections.Generic;

namespace ProxyInstallerWizardUI
{
  interface ILicenseEntryView : IWizardPageView
  {
    List<string> LicenseKeys { get; set; }
    bool isTrialInstall { get; set; }
  }
}
