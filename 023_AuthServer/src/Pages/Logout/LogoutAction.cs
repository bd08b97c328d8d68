/*
 * Logout scope choices; no member is zero, so default(LogoutAction) matches neither.
 */
namespace AuthServer.Pages.Logout
{
    public enum LogoutAction
    {
        AuthMgrOnly = 1,
        Both = 2,
    }
}
