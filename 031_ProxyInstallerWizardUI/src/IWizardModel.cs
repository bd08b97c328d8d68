using System;

namespace ProxyInstallerWizardUI
{
  /// <summary>
  /// Interface for wizard models that have base properties.
  /// </summary>
  public interface IWizardModel
  {
    /// <summary>
    /// True if the user canceled out of the wizard.
    /// </summary>
    bool WizardWasCanceled { get; set; }

    /// <summary>
    /// Exception that caused the wizard to die, if applicable.
    /// </summary>
    Exception InstallationException { get; set; }
  }
}
