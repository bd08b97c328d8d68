namespace ProxyInstallerWizardUI
{
  /// <summary>
  /// List of pages that can be displayed as part of the wizard.
  /// </summary>
  public enum WizardPages
  {
    /// <summary>
    /// Members are in alphabetical order, not display order; wizardPageOrder sets the sequence.
    /// </summary>
    CertificateSelection,
    DatabaseParamsAdmin,
    DatabaseParamsService,
    DatabaseUpgrade,
    Detection,
    Execute,
    ExistingInstallationSummary,
    Finish,
    FinishWithError,
    GatewayLicenseEntry,
    GatewayUserEntry,
    /// <summary>
    /// Name kept as spelled, since other code refers to it.
    /// </summary>
    IntallationMode,
    Layout,
    LicenseAgreement,
    OnDemandApplicationConfiguration,
    PIMUserEntry,
    PortSelectionEntry,
    PreferredFQDNEntry,
    ReadyToInstall,
    SecretCertificateEntry,
    UpgradeAzureADWarningEntry,
    WebConsoleUserEntry,
    Welcome,
    WelcomeUninstall,
  }
}
