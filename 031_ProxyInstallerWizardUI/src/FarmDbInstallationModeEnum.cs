namespace ProxyInstallerWizardUI
{
  /// <summary>
  /// What the installation does with the farm database. A new farm's database is created (the
  /// database pages call that NewFarmDatabase); otherwise an existing farm is joined.
  /// </summary>
  public enum FarmDbInstallationModeEnum
  {
    Create,
    Join,
    NewFarmDatabase = Create,
  }
}
