using System;
using System.Collections.Generic;
using Proxy;
using System.Net.NetworkInformation;
using Microsoft.Win32;


namespace AuthServer
{
    public class BadPasswordDelay
    {
        public readonly int    nBadPasswords;
        public readonly TimeSpan nDelay;

        public BadPasswordDelay(int _nBadPasswords, TimeSpan _nDelay )
        {
            nBadPasswords = _nBadPasswords;
            nDelay        = _nDelay;
        }
    };

    public class BadPasswordStruct
    {
        /// <summary>
        /// Ring size; it must be at least the largest nBadPasswords in the delay table, or the
        /// lookback index wraps onto newer entries.
        /// </summary>
        public const int MAX_NUM_BAD_PASSWORDS = 32;

        public string username;
        public string passwordHash;
        public int nBadPasswordIndex;
        public DateTime[] timeBadPasswords = new DateTime[MAX_NUM_BAD_PASSWORDS];

        public BadPasswordStruct(string _username, string _passwordHash)
        {
            username         = _username;
            passwordHash     = _passwordHash;
            nBadPasswordIndex= 0;

            for(int i = 0; i < MAX_NUM_BAD_PASSWORDS; i++)
            {
                // MinValue marks an unused slot; every check skips such slots, so a new entry
                // never blocks.
                timeBadPasswords[i] = DateTime.MinValue;
            }
        }
    }

    public class BadPasswordManager
    {
        /// <summary>
        /// Kept equal to the longest delay in the table; entries are pruned only after this has
        /// passed.
        /// </summary>
        private static readonly TimeSpan maxBadPasswordDelay = TimeSpan.FromSeconds(3840);

        //4 invalid password attempts within 20 seconds lock the account for up to 20 seconds
        //8 invalid password attempts within 4 minutes lock the account for up to 4 minutes
        //16 invalid password attempts within 16 minutes lock the account for up to 16 minutes 
        //32 invalid password attempts within 64 minutes lock the account for up to 64 minutes
        
        private BadPasswordDelay[]             _badPasswordDelay      = 
            { 
              new BadPasswordDelay(  4, TimeSpan.FromSeconds(   20)),
              new BadPasswordDelay(  8, TimeSpan.FromSeconds(  240)), 
              new BadPasswordDelay( 16, TimeSpan.FromSeconds(  960)),
              new BadPasswordDelay( 32, TimeSpan.FromSeconds( 3840)),
              new BadPasswordDelay(  0, TimeSpan.FromSeconds(    0)),
            };

        //NOTE: This Dictionary uses a key of username so there can only be one entry per user. For most cases this is fine
        private Dictionary<string,BadPasswordStruct> _badPasswordCollection = new Dictionary<string,BadPasswordStruct>();
        
        DateTime _lastPruneTime = DateTime.MinValue;


        public BadPasswordManager()
        {
        }

        public void PruneUnneededBadPasswordEntries(ProxyNameValuePairCollection uiCollection = null)
        {
            //Without a collection to fill, pruning runs at most once every 5 minutes.
            //Entries are removed once their oldest recorded bad password is older than the longest delay.

            DateTime timeNow = DateTime.UtcNow;

            lock(_badPasswordCollection)
            {
                // A caller asking for the listing always gets a full pass; the throttle applies
                // only to background pruning.
                if( uiCollection == null && ( DateTime.UtcNow < _lastPruneTime.AddMinutes(5) ))
                {
                    return;
                }

                //Use a temporary list to not invalidate inspection of the dictionary.
                List<string> removalCollection = new List<string>();
                foreach(var item in _badPasswordCollection)
                {
                    // This is the slot just before the write position. Example: an index of 0
                    // gives slot 31.
                    int oldestEntry = (item.Value.nBadPasswordIndex + BadPasswordStruct.MAX_NUM_BAD_PASSWORDS - 1) % BadPasswordStruct.MAX_NUM_BAD_PASSWORDS;
                    if( item.Value.timeBadPasswords[oldestEntry] != DateTime.MinValue && (timeNow - item.Value.timeBadPasswords[oldestEntry]) >= maxBadPasswordDelay )
                    {
                        removalCollection.Add( item.Key );
                    }
                    else if( uiCollection != null ) 
                    {
                        DateTime np = DateTime.MinValue;
                        for( int i = 0; _badPasswordDelay[i].nBadPasswords != 0; i++ )
                        {
                            BadPasswordDelay bed = _badPasswordDelay[i];
                            // This is the slot holding the nBadPasswords-th most recent failure.
                            // Example: an index of 5 with 4 failures gives slot 1.
                            int j = (item.Value.nBadPasswordIndex - bed.nBadPasswords + BadPasswordStruct.MAX_NUM_BAD_PASSWORDS) % BadPasswordStruct.MAX_NUM_BAD_PASSWORDS;

                            if( item.Value.timeBadPasswords[j] != DateTime.MinValue )
                            {
                                DateTime nextPossible = item.Value.timeBadPasswords[j] + bed.nDelay;
                                if( nextPossible > np )
                                    np = nextPossible;
                            }
                        }
                        // If no tier still blocks, the account is listed as watched until the
                        // pruning deadline.
                        if( np != DateTime.MinValue && np >= timeNow )
                        {
                            uiCollection.Add( new ProxyNameValuePair( item.Key, np.ToString() ) );
                        }
                        else
                        {
                            np = item.Value.timeBadPasswords[oldestEntry] + maxBadPasswordDelay;
                            uiCollection.Add( new ProxyNameValuePair( item.Key, "Account on watchlist until " + np.ToString() ) );
                        }
                    }
                }

                // Removal happens after enumeration, because changing the dictionary during
                // foreach throws.
                foreach( var item in removalCollection )
                {
                    _badPasswordCollection.Remove( item );
                }

                _lastPruneTime = DateTime.UtcNow;
            }
        }
        

        private BadPasswordStruct GetBadPasswordEntry(string username, string passwordHash = null, bool bAllocateNewEntry = false)
        {
            BadPasswordStruct bdStruct = null;

            lock(_badPasswordCollection)
            {
                //if the username is not already in our "currently  blacklisted" - this is normal
                if( _badPasswordCollection.TryGetValue( username, out bdStruct ) == false )
                {
                    if(bAllocateNewEntry)
                    {
                        //lazy loading model for anyone who caused an authentication prompt
                        bdStruct = new BadPasswordStruct( username, passwordHash );
                        _badPasswordCollection.Add( username, bdStruct );
                        // The first failure is recorded here with an empty hash, so it counts even
                        // when it matches the stored hash. The caller's own call with the same
                        // hash is then treated as a repeat and not counted.
                        OnBadPassword( bdStruct, "" );
                        return bdStruct;
                    }

                    //We should not track bad password counts for this user
                    return bdStruct;
                }

            } //end lock

            return bdStruct;
        }

        private void OnBadPassword( BadPasswordStruct entry, string passwordHash )
        {
            // Repeating the same wrong password does not add a timestamp; only a change of hash
            // counts.
            bool bIsConsecutive = (entry.passwordHash == passwordHash);
            if( bIsConsecutive == false ) //consecutive entries do not count
            {
                entry.timeBadPasswords[entry.nBadPasswordIndex] = DateTime.UtcNow;
                // The index always points at the next slot to overwrite, so the oldest timestamp
                // is replaced once 32 have been stored.
                entry.nBadPasswordIndex = (entry.nBadPasswordIndex+1) % BadPasswordStruct.MAX_NUM_BAD_PASSWORDS;
            }
        }

        private bool QueryBlockGoodPassword(BadPasswordStruct entry)
        {
            if( entry == null )
            { 
                return false; 
            }

            DateTime timeNow = DateTime.UtcNow;
            for( int i = 0; _badPasswordDelay[i].nBadPasswords != 0; i++ )
            {
                BadPasswordDelay bed = _badPasswordDelay[i];
        
                
                //Check if we blocked this connection - index to the index used for this password delay setting
                int j = (entry.nBadPasswordIndex - bed.nBadPasswords + BadPasswordStruct.MAX_NUM_BAD_PASSWORDS) % BadPasswordStruct.MAX_NUM_BAD_PASSWORDS;


                if(entry.timeBadPasswords[j] != DateTime.MinValue)
                {
                    if( timeNow - entry.timeBadPasswords[j] < bed.nDelay  )
                    {
                        // The first tier that still applies blocks the attempt; the order of tiers
                        // does not change the result.
                        return true;
                    }
                }
            }

            return false;
        }

        public void UpdateBlacklistOnFailedAuthentication(string username, string passwordHash)
        {
            lock(_badPasswordCollection)
            {
                BadPasswordStruct bdStruct = GetBadPasswordEntry(username.ToLower(), passwordHash, true);
                OnBadPassword( bdStruct, passwordHash );
                bdStruct.passwordHash = passwordHash; // the next wrong password is compared with this one
            }
        }

        public bool BlockConnectionOnSuccessfulAuthentication(string username)
        {
            // No entry is allocated here, so users who never failed are not tracked.
            BadPasswordStruct bdStruct = GetBadPasswordEntry(username.ToLower());

            //We didn't have a recorded bad password so ... this still is possible
            if( bdStruct == null )
            {
                return false;
            }

            // Even a correct password is refused while any tier's delay is still running.
            return QueryBlockGoodPassword(bdStruct);
        }
    }
}
