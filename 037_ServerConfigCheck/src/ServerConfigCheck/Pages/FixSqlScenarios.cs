/*
 * Names six distinct SQL situations, from reconfiguring the user to a missing configured database.
 */
namespace ServerConfigCheck.Pages
{
    public enum FixSqlScenarios
    {
        SqlUserReconfiguration,
        SqlUnreachable,
        SqlAdminAuthenticationFailed,
        SqlAdminAuthToDatabaseFailed,
        SqlServiceAuthenticationFailed,
        SqlConfiguredDatabaseNotPresent
    }
}
