using System;

namespace ProxyInstallerWizardUI
{
  /// <summary>
  /// A page failed validation and has already told the user why; the wizard stays on the page
  /// without another message.
  /// </summary>
  public class ValidationSilentFailException : Exception
  {
  }
}
