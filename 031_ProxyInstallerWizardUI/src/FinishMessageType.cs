namespace ProxyInstallerWizardUI
{
  /// <summary>
  /// The message of the finish page.
  /// </summary>
  public enum FinishMessageType
  {
    Complete,
    CompleteRebootRequired,
    ResumeRebootRequired,
  }
}
