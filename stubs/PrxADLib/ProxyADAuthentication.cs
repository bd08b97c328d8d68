// Stand-in for the product's native Active Directory sign-in COM object (PrxADLib). There is no
// directory here: the accounts it accepts are listed in a JSON settings file, named by the
// PRXADLIB_ACCOUNTS environment variable, else PrxADLib.json beside the program. A user name (or UPN)
// and password that the file lists sign in and return the account's directory data; every other
// pair is refused as the directory refuses a bad logon.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace PrxADLib
{
    public interface ProxyADAuthentication
    {
        void AuthenticateUser(int ldapsFlag, string userName, string password, ref string distinguishedName, ref string accountName,
            ref string userPrincipalName, ref string emailAddress, ref string accountPassword, ref string groupList, ref string authority);
    }

    public class ProxyADAuthenticationClass : ProxyADAuthentication
    {
        /// <summary>
        /// HRESULT of ERROR_LOGON_FAILURE, what a directory bind answers to a wrong user or password.
        /// </summary>
        public const int E_LOGON_FAILURE = unchecked((int)0x8007052E);

        public class Account
        {
            public string User { get; set; }
            public string Password { get; set; }
            public string DistinguishedName { get; set; }
            public string AccountName { get; set; }
            public string UserPrincipalName { get; set; }
            public string Mail { get; set; }
            public string Groups { get; set; }
            public string Authority { get; set; }
        }

        public static string SettingsPath =>
            Environment.GetEnvironmentVariable("PRXADLIB_ACCOUNTS") ?? Path.Combine(AppContext.BaseDirectory, "PrxADLib.json");

        public void AuthenticateUser(int ldapsFlag, string userName, string password, ref string distinguishedName, ref string accountName,
            ref string userPrincipalName, ref string emailAddress, ref string accountPassword, ref string groupList, ref string authority)
        {
            List<Account> accounts = File.Exists(SettingsPath)
                ? JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(SettingsPath)) ?? new List<Account>()
                : new List<Account>();
            Account account = accounts.FirstOrDefault(a =>
                (string.Equals(a.User, userName, StringComparison.OrdinalIgnoreCase) || string.Equals(a.UserPrincipalName, userName, StringComparison.OrdinalIgnoreCase))
                && a.Password == password);
            if (account == null)
            {
                throw new COMException("The user name or password is incorrect.", E_LOGON_FAILURE);
            }
            distinguishedName = account.DistinguishedName ?? string.Empty;
            accountName = account.AccountName ?? account.User;
            userPrincipalName = account.UserPrincipalName ?? string.Empty;
            emailAddress = account.Mail ?? string.Empty;
            groupList = account.Groups ?? string.Empty;
            authority = account.Authority ?? string.Empty;
        }
    }
}
