using System.Collections.Generic;

namespace Proxy.Identity.PIMInterfaceAbstract
{
    /// <summary>
    /// A user or group account of a directory authority, as searches return it. The member names are
    /// the JSON names that the client library reads back.
    /// </summary>
    public class PIMAccount
    {
        public PIMAccount()
        {
        }

        /// <summary>
        /// An account that a credential check returned: its name, authority, mail, UPN and id
        /// (the directory's distinguished name).
        /// </summary>
        public PIMAccount(string Name, string Authority, string EmailAddress, string UserPrincipalName, string AccountID)
        {
            name = Name;
            authority = Authority;
            emailAddress = EmailAddress;
            userPrincipalName = UserPrincipalName;
            accountID = AccountID;
        }

        public PIMAccount(string Name, string Authority, string FriendlyName, string EmailAddress, string AccountID, bool IsGroup)
        {
            name = Name;
            authority = Authority;
            friendlyName = FriendlyName;
            emailAddress = EmailAddress;
            accountID = AccountID;
            isGroup = IsGroup;
        }

        public string name { get; set; }
        public string authority { get; set; }
        public string friendlyName { get; set; }
        public string emailAddress { get; set; }
        public string accountID { get; set; }
        public bool isGroup { get; set; }
        public string userPrincipalName { get; set; }
    }

    /// <summary>
    /// The accounts a search found; written to JSON as a plain array.
    /// </summary>
    public class PIMAccountCollection : List<PIMAccount>
    {
    }

    /// <summary>
    /// What a search looks for. Each bit has the names its callers use: the client library sends
    /// Users and Groups, the directory classes test the other names.
    /// </summary>
    [System.Flags]
    public enum PIMSearchFlags
    {
        None = 0,
        Users = 0x00000001,
        Groups = 0x00000002,
        ePIMSearchFlag_Users = Users,
        ePIMSearchFlag_Groups = Groups,
        SearchUsers = Users,
        SearchGroups = Groups,
    }

    /// <summary>
    /// Local access options; the values are those of the client library's COM enum, which casts to it.
    /// </summary>
    [System.Flags]
    public enum PIMLocalAccessFlags
    {
        None = 0,
        UseLDAPS = 0x00000001,
        PreferSAMAccountName = 0x00000002
    }

    /// <summary>
    /// How a client reaches the Authentication Manager: its URL (ending in '/'), the API client id
    /// and key for the client-credentials token, and the local access options.
    /// </summary>
    public class PIMConfiguration
    {
        public PIMLocalAccessFlags localAccessFlags { get; set; }
        public string serverURL { get; set; }
        public string PIMAPIClient { get; set; }
        public string PIMAPIKey { get; set; }
    }
}
