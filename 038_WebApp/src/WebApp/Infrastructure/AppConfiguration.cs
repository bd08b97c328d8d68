/*
 * Loads PIM settings, two component API keys and three network configuration strings from the
 * database into static fields, then serves them through getters. InitializeAppConfigurationFromDb
 * must run first: until it completes, every getter returns an empty string or an empty collection
 * instead of the stored value. Each of its three load stages logs a warning and the exception,
 * then rethrows. Because the flag is set only after the last stage, a failure on a first call
 * leaves the class uninitialized.
 */
using System;
using System.Linq;
using Proxy.Log;

using static Proxy.Debug;

namespace WebApp.Infrastructure
{
    public static class AppConfiguration
    {
        /// <summary>
        /// Set to true only at the end of a fully successful load. Every getter checks it before
        /// reading the cached fields.
        /// </summary>
        private static bool _isFullyInitialized = false;

        /// <summary>
        /// Shared database accessor that the loader uses for all three queries.
        /// </summary>
        public static DatabaseAccess theDatabase = new DatabaseAccess();

        private static string _pimAPIKey = string.Empty;
        private static string _pimGWSAPIKey = string.Empty;
        private static string _networkAddress = string.Empty;
        private static string _networkAddressExceptions = string.Empty;
        private static string _trustedDeviceList = string.Empty;
        private static Proxy.ProxyNameValuePairCollection _pimSettings = new Proxy.ProxyNameValuePairCollection();

        public static bool InitializeAppConfigurationFromDb ()
        {
            /** Populate _pimSettings from AllPIMSettings table */
            try
            {
                // Replaces the whole settings collection. The collection's Count is logged once
                // all three stages succeed.
                _pimSettings = theDatabase.GetAllPIMSettings();
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteWarning("AppConfiguration.InitializeAppConfigurationFromDb - Error getting AllPIMSettings");
                LogManager.PrxLog.WriteException(e);
                throw;
            }

            /** Populate all API Keys */
            try
            {
                Proxy.ProxyNameValuePairCollection ApiKeys = theDatabase.GetComponentAPIKeys();
				// First() throws InvalidOperationException if no key named "2" (or "0" on the next
				// line) exists. The catch below logs it and rethrows, so the missing key aborts
				// initialization.
				_pimAPIKey  = ApiKeys.Where(t => t.Name == "2").First().Value;
                _pimGWSAPIKey = ApiKeys.Where(t => t.Name == "0").First().Value;
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteWarning("AppConfiguration.InitializeAppConfigurationFromDb - Error getting ComponentAPIKeys");
                LogManager.PrxLog.WriteException(e);
                throw;
            }

            /** Populate Network Configuration */
            try 
            { 
                // The out arguments write straight into the static fields, so the values are
                // stored as soon as this call returns.
                theDatabase.GetNetworkConfigStrings(out _networkAddress, out _networkAddressExceptions, out _trustedDeviceList);
            }
            catch (Exception e)
            {
                LogManager.PrxLog.WriteWarning("AppConfiguration.InitializeAppConfigurationFromDb - Error getting Network Config strings");
                LogManager.PrxLog.WriteException(e);
                throw;
            }

            LogManager.PrxLog.WriteInfo("AppConfiguration.InitializeAppConfigurationFromDb - {0} items in AllPIMSettings", _pimSettings.Count);
            // The assignment expression evaluates to true, so a successful load both sets the flag
            // and returns true.
            return _isFullyInitialized = true;
        }

        public static bool IsFullyInitialized() { return _isFullyInitialized; }

        public static string GetPIMAPIKey()
        {
            if (!_isFullyInitialized) return string.Empty;
            return _pimAPIKey;
        }

        public static string GetGatewayServerPIMAPIKey()
        {
            if (!_isFullyInitialized) return string.Empty;
            return _pimGWSAPIKey;
        }

        public static void GetNetworkConfigStrings(out string networkAddress, out string networkAddressExceptions, out string trustedDeviceList)
        {
            if (!_isFullyInitialized)
            {
                networkAddress = networkAddressExceptions = trustedDeviceList = string.Empty;
                return;
            }
            networkAddress = _networkAddress;
            networkAddressExceptions = _networkAddressExceptions;
            trustedDeviceList = _trustedDeviceList;
        }

        public static Proxy.ProxyNameValuePairCollection GetAllPIMSettings()
        {
            if (!_isFullyInitialized)
                return new Proxy.ProxyNameValuePairCollection();
            return _pimSettings;
        }

        public static string GetPIMConfigHash()
        {
            if (!_isFullyInitialized || _pimSettings == null)
                return string.Empty;

            // The guard covers only an uninitialized or null collection. If no "PIMConfigHash"
            // entry exists, First() throws, and nothing here catches it.
            return _pimSettings.Where(t => t.Name == "PIMConfigHash").First().Value;
        }

        public static string GetPIMAuthority()
        {
            // Fetching Identity Manager URL from AllPIMSettings
            if (!_isFullyInitialized || _pimSettings == null)
                return string.Empty;

            // As above: a missing "IdentityManagerRoot" entry makes First() throw to the caller.
            return _pimSettings.Where(t => t.Name == "IdentityManagerRoot").First().Value;
        }
    }
}
