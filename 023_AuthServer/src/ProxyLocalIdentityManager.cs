/*
 * Checks a Windows username and password through a COM directory library, throttles repeated
 * failures, and turns a successful login into an ApplicationUser carrying the claims the rest of
 * the server reads. ValidateCredentials runs the blocking AuthenticateUser on a worker thread and
 * records or checks bad-password state in the shared GlobalState.BadPasswordManager. It then asks
 * the database for the user's category and token id, and pads failed attempts to two seconds.
 * AutoProvisionUser builds a user for an external provider, taking the username from the first
 * non-empty claim in a fixed order. A small string helper joins sequences with spaces for logging.
 */
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using AuthServer.Providers;
using Proxy;

namespace AuthServer
{
    static class StringExtensions
    {
        /// <summary>
        /// Null input gives an empty string rather than throwing, so it can be called on optional
        /// collections such as requested claim types.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        public static string ToSpaceSeparatedString(this IEnumerable<string> list)
        {
            if (list == null)
            {
                return string.Empty;
            }
            else
            {
                return string.Join(' ', list);
            }
        }
    }

    public class ProxyLocalIdentityManager
    {
        /// <summary>
        /// When this is null, AuthenticateUser returns null, so every login fails.
        /// </summary>
        private WindowsProviderSettingsModel? settings;
        public ProxyLocalIdentityManager(WindowsProviderSettingsModel? settings)
        {
            this.settings = settings;
        }

        /// <summary>
        /// Returns null on any failure. On success groupList holds whatever the library returned,
        /// filtered when it is long.
        /// </summary>
        private Proxy.Identity.PIMInterfaceAbstract.PIMAccount? AuthenticateUser(string username, string password, out string groupList)
        {
            // Assigned first because it is an out parameter and the early returns below must leave
            // it set.
            groupList = "";

            if (settings == null)
            {
                return null;
            }

            string accountIdDN = "";
            string acctName = "", emailAddress = "", UPNname = "", szAccountPwd = "", authority = "";
            try
            {
                PrxADLib.ProxyADAuthentication ADAuthentication = new PrxADLib.ProxyADAuthenticationClass();
                // The first argument is -1 when RequireLDAPS is set and 0 otherwise, and the
                // library fills every ref string. Any exception it throws is logged and turned
                // into a null result.
                ADAuthentication.AuthenticateUser(settings.RequireLDAPS ? -1 : 0, username, password, ref accountIdDN, ref acctName, ref UPNname, ref emailAddress, ref szAccountPwd, ref groupList, ref authority);
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteException(e);
                return null;
            }

            string account = acctName;
            // The library's account name is used unless PreferUPNname is set and a UPN came back,
            // in which case the UPN wins. An empty UPN always falls back to the account name.
            if (settings.PreferUPNname && !string.IsNullOrEmpty(UPNname))
            {
                account = UPNname;
            }

            // Only lists longer than 300 characters are filtered: a 450-character list goes
            // through FilterGroupMemberships, while a 300-character one is kept as is.
            if (!string.IsNullOrEmpty(groupList) && groupList.Length > 300)
            {
                LogManager.PrxLog.WriteInfo("LocalUser:AuthenticateUser({0}) => accountId={1} filtering groups:", username, accountIdDN);
                groupList = ProxyFilterGroupMemberships.FilterGroupMemberships(groupList);
            }

            // The chosen account becomes the name and the directory DN becomes the account ID,
            // which ValidateCredentials turns into the sub claim.
            return new Proxy.Identity.PIMInterfaceAbstract.PIMAccount(account, authority, emailAddress, UPNname, accountIdDN);
        }

        public async Task<ApplicationUser?> ValidateCredentials(string username, string password)
        {
            // Start time for the two-second padding applied to failed logins below.
            var startTime = DateTime.UtcNow;
            // Stale throttle entries are pruned before this attempt is judged.
            GlobalState.BadPasswordManager.PruneUnneededBadPasswordEntries();

            string? groupList = null;

            // Put blocking call on a separate thread
            Proxy.Identity.PIMInterfaceAbstract.PIMAccount? user = await Task.Run(() => AuthenticateUser(username, password, out groupList));

            // On failure the password is recorded in the bad-password list, next to the username,
            // only as a Base64 SHA-256 digest of its UTF-8 bytes.
            if (user == null)
            {
                // if user login failed, increment the background count.
                byte[] hash = Encoding.UTF8.GetBytes(password);
                using (SHA256 shaM = SHA256.Create())
                {
                    byte[] hashValue = shaM.ComputeHash(hash);
                    GlobalState.BadPasswordManager.UpdateBlacklistOnFailedAuthentication(username, Convert.ToBase64String(hashValue));
                }
            }
            else if (user != null)
            {
                // A correct password can still be refused here when the throttle says the username
                // is blocked. Setting user to null sends the request down the failure path,
                // including the delay.
                if (GlobalState.BadPasswordManager.BlockConnectionOnSuccessfulAuthentication(username))
                {
                    // the counter exceeded and did not expire yet. We want to block the account here.
                    LogManager.PrxLog.WriteDebug("ValidateCredentials successfully authenticated {0} [user entered={1}], but is rejecting login due to bad password throttle", user.name, username);
                    user = null; // prevents user from being logged in.
                }
            }

            /////////////////////////////////////////////////////////
            // check if we found the user and if the password matches
            /////////////////////////////////////////////////////////
            if (user != null)
            {
                // Missing fields are only logged, and the user is still built from them.
                if (string.IsNullOrEmpty(user.accountID) || string.IsNullOrEmpty(user.name) || string.IsNullOrEmpty(user.authority))
                {
                    LogManager.PrxLog.WriteDebug("ValidateCredentials({0}) succeeded, but produced bad data!", username);
                    LogManager.PrxLog.WriteDebug("ValidateCredentials({0}) : accountID = {1}", username, user.accountID);
                    LogManager.PrxLog.WriteDebug("ValidateCredentials({0}) : name      = {1}", username, user.name);
                    LogManager.PrxLog.WriteDebug("ValidateCredentials({0}) : authority = {1}", username, user.authority);
                }

                // The display name falls back to the account name when no friendly name was
                // returned.
                string displayName = string.IsNullOrEmpty(user.friendlyName) ? user.name : user.friendlyName;

                // The subject ID is the directory DN from AuthenticateUser and the provider is
                // fixed as windows, with the account name as the provider-side ID.
                ApplicationUser appUser = new ApplicationUser
                {
                    SubjectId = user.accountID,
                    Username = user.name,
                    ProviderName = "windows",
                    ProviderSubjectId = user.name
                };

                // A null email or group list becomes an empty string, so every claim gets a value.
                var claims = new List<Claim>{
                  new Claim("sub", user.accountID),
                  new Claim(Config.claimTypesAccountName, user.name),
                  new Claim(Config.claimTypesPIMauthority, user.authority),
                  new Claim(Config.claimTypesDisplayName, displayName),
                  new Claim(Config.claimTypesEmailaddress, user.emailAddress ?? string.Empty),
                  new Claim(Config.claimTypesGroups, groupList ?? string.Empty)
                };

                // check if the user's access is defined. We do not want to add this to our database until we are
                // able to know it is enabled.
                int userTokenId = -1;
                // The category lookup uses the same identity values as the claims and also returns
                // a token id. A Denied category throws, so the caller gets an exception rather
                // than a null user, and no delay is applied.
                ProxyUserCategory ucCategory = GlobalState.theDatabase.GetUserCategory(user.accountID, user.name, user.emailAddress ?? string.Empty, displayName, groupList??string.Empty, user.authority, out userTokenId);
                if (ProxyUserCategory.Denied == ucCategory)
                    throw new Exception("Authentication successful, but access to the system is denied. Make sure your account or a group your account belongs to has been imported into the system.");

                // add in the ucCategory now
                claims.Add(new Claim(Config.claimTypesProxyUserCategory, ((int)ucCategory).ToString()));
                // The category is stored as its integer value and the token id from the lookup as
                // text.
                claims.Add(new Claim(Config.claimTypesProxyTokenID, userTokenId.ToString()));


                //Need this claim with MicroSoftUserName to support upgrade to v9, which changed OIDC value to FriendlyName
                claims.Add(new Claim(Config.claimTypesMicrosoftUniqueName, user.name));

                claims.Add(new Claim(Config.claimTypesOIDCName, displayName));


                // Claims are attached only after the category check passed, so a returned user
                // always carries the category and token id claims.
                appUser.Claims = claims;

                return appUser;
            }

            // Reached both for a failed login and for a throttled one.
            LogManager.PrxLog.WriteWarning("ValidateCredentials failed to authenticate {0}", username);


            // Make sure login takes exactly 2 seconds
            var endTime = startTime.AddSeconds(2);
            // If the attempt took 0.5 s, remainingTime is 1.5 s and the method sleeps that long.
            // If it took 3 s the value is negative and no delay happens.
            var remainingTime = endTime - DateTime.UtcNow;

            if (remainingTime > TimeSpan.Zero)
                await Task.Delay((int)remainingTime.TotalMilliseconds);

            return null;
        }



        public ApplicationUser? FindByExternalProvider(string provider, string providerUserId)
        {
            return null;
        }

        /// <summary>
        /// The username comes from the first non-empty of these: the WS-Federation upn claim, the
        /// WS-Federation name claim, Config.claimTypesMicrosoftUserPrincipalName,
        /// preferred_username, name, and finally providerUserId itself.
        /// </summary>
        public ApplicationUser AutoProvisionUser(string provider, string providerUserId, List<Claim> claims)
        {
            string? username = null;
            string? value = null;
            if (string.IsNullOrEmpty(username))
            {
                value = claims.FirstOrDefault(x => x.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/upn")?.Value;
                if (!string.IsNullOrEmpty(value))
                {
                    username = value;
                }
            }
            if (string.IsNullOrEmpty(username))
            {
                value = claims.FirstOrDefault(x => x.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name")?.Value;
                if (!string.IsNullOrEmpty(value))
                {
                    username = value;
                }
            }

            if (string.IsNullOrEmpty(username))
            {
                value = claims.FirstOrDefault(x => x.Type == Config.claimTypesMicrosoftUserPrincipalName)?.Value;
                if (!string.IsNullOrEmpty(value))
                {
                    username = value;
                }
            }

            if (string.IsNullOrEmpty(username))
            {
                value = claims.FirstOrDefault(x => x.Type == "preferred_username")?.Value;
                if (!string.IsNullOrEmpty(value))
                {
                    username = value;
                }
            }

            if (string.IsNullOrEmpty(username))
            {
                value = claims.FirstOrDefault(x => x.Type == "name")?.Value;
                if (!string.IsNullOrEmpty(value))
                {
                    username = value;
                }
            }

            if (string.IsNullOrEmpty(username))
            {
                username = providerUserId;
            }

            // The PIM accounts and users are defined seperately. A PIM account references an associated user in the 
            // windows or Azure Active Directory database. However, an account is created in the  proxy
            // database when the user first logs in with that account. That is the purpose of the user and
            // claims stored in the proxy database.

            ApplicationUser user = new ApplicationUser
            {
                SubjectId = providerUserId,
                Username = username,
                ProviderName = provider,
                ProviderSubjectId = providerUserId,
                Claims = new List<Claim>()
            };

            // The returned user has an empty claim list, because the incoming claims are used only
            // to choose the username and are not copied.
            return user;
        }

    }
}
