/*
 * Holds directory account records and a list-backed collection that finds them by name or by
 * position. PIMAccount is a plain property bag that can be built from its six values or copied
 * from the abstract-layer PIMAccount of the same shape. PIMAccountCollectionNet wraps a
 * List<PIMAccount> and implements IPIMAccountCollection. Item and isItem share one lookup order,
 * name first and then integer index, and turn any failure into null or false rather than an
 * exception.
 */
using System;
using System.Collections;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Collections.Generic;
using Proxy.Identity.PIMInterfaceAbstract;

namespace Proxy.Identity.PIMInterfaceLib
{
    public class PIMAccount : IPIMAccount
    {
        public PIMAccount()
        {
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

        /// <summary>
        /// Copies the six values one by one from the abstract-layer type, giving an object of this
        /// namespace's type.
        /// </summary>
        public PIMAccount(Proxy.Identity.PIMInterfaceAbstract.PIMAccount obj)
        {
            name = obj.name;
            authority = obj.authority;
            friendlyName = obj.friendlyName;
            emailAddress = obj.emailAddress;
            accountID = obj.accountID;
            isGroup = obj.isGroup;
        }

        public string name { get; set; }
        public string authority { get; set; }
        public string friendlyName { get; set; }
        public string emailAddress { get; set; }
        public string accountID { get; set; }
        public bool isGroup { get; set; }
    }

    public class PIMAccountCollectionNet : IPIMAccountCollection
    {
        private List<PIMAccount> accounts_;

        public PIMAccountCollectionNet()
        {
            accounts_ = [];
        }

        public PIMAccountCollectionNet(IEnumerable<PIMAccount> Init)
        {
            // Copies the sequence into a new list, so later changes to the source do not affect
            // this collection; a null sequence makes the List constructor throw
            // ArgumentNullException.
            accounts_ = new List<PIMAccount>(Init);
        }

        // IPIMAccountCollection
        public IEnumerator _NewEnum()
        {
            return accounts_.GetEnumerator();
        }

        public IPIMAccount Item(object varIndex)
        {
            try
            {
                // The key is compared as text against name first. An int key 3 matches an account
                // named "3" and falls back to position 3 only when no such name exists; with
                // duplicate names, Find returns the first.
                var strIndex = varIndex.ToString();
                var account = accounts_.Find(account => { return account.name == strIndex; });
                if (account != null)
                {
                    return account;
                }

                // Only a boxed Int32 is treated as a position; a long or a numeric string is not.
                if (varIndex.GetType() == typeof(Int32))
                {
                    int iIndex = (int)varIndex;
                    if ((iIndex >= 0) && (iIndex < Count))
                    {
                        return accounts_[(int)varIndex];
                    }
                }
            }
            catch (Exception)
            {
            }

            // Reached when nothing matched, when the index is out of range, or when an exception
            // such as one from a null key was swallowed.
            return null;
        }

        public bool isItem(object varIndex)
        {
            // Uses the same lookup order and error handling as Item and reports whether Item would
            // find an account.
            try
            {
                var strIndex = varIndex.ToString();
                var account = accounts_.Find(account => { return account.name == strIndex; });
                if (account != null)
                {
                    return true;
                }

                if (varIndex.GetType() == typeof(Int32))
                {
                    Int32 iIndex = (int)varIndex;
                    if ((iIndex >= 0) && (iIndex < Count))
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        // IPIMAccountCollection
        // ICollection
        public Int32 Count { get { return accounts_.Count; } }

        // ICollection
        // IEnumerable
        public IEnumerator GetEnumerator() { return accounts_.GetEnumerator(); }

        public void Add(PIMAccount item) { accounts_.Add(item); }
        /// <summary>
        /// List.Remove drops the first entry equal to item; PIMAccount does not override Equals, so
        /// this matches by reference and an equal-looking copy is not removed.
        /// </summary>
        public void Remove(PIMAccount item) { accounts_.Remove(item); }
    }
}
