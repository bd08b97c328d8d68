using System;
using ProxyDbHelper;
using ProxyHelperManaged;
using WixToolset.Dtf.WindowsInstaller;

namespace ProxyServerWixHelper
{
    public static class SharedProductHelper
    {
        /// <summary>
        /// Gives a product's service account a login and the rights it needs in the farm
        /// database, connecting with the registered administrator's login. A user principal name
        /// (user@domain) is turned into DOMAIN\user first.
        /// </summary>
        public static ActionResult GrantServiceAccountDatabaseAccess(Session SessionObj, MsiSession msi, string UserAccount, string Password)
        {
            try
            {
                PrxDbConnectionInfo dbInfo = InternalHelperFunctions.CollectDbConnectionInfo(SessionObj) ?? throw new Exception("No database connection information is registered");
                string samAccount = new CommonHelper(msi).UserIdentity2SamAccountName(UserAccount, Password);
                msi.Log("Granting {0} ({1}) access to {2} {3}", UserAccount, samAccount, dbInfo.DbInstanceName, dbInfo.DbName);

                DatabaseInstaller installer = new DatabaseInstaller(DatabaseInstaller.Mode.Grant, dbInfo, false);
                installer.SetParameter("username", UserAccount);
                installer.SetParameter("samusername", samAccount);
                installer.Run();
                return ActionResult.Success;
            }
            catch (Exception e)
            {
                msi.Log(e);
                return ActionResult.Failure;
            }
        }
    }
}
