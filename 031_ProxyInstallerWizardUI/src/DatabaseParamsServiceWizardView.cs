namespace ProxyInstallerWizardUI
{
    /// <summary>
    /// The same page as the administrator's; on it the presenter collects the services' login,
    /// for the server and database the administrator's page chose.
    /// </summary>
    public class DatabaseParamsServiceWizardView : DatabaseParamsAdminWizardView
    {
    }
}
