/*
 * Enumeration with two members, which take the default values 0 and 1.
 */
namespace ProxyInstallerWizardUI
{
  public enum TestFeature
  {
    OSVersion,
    PreviousVersions
  }


}
