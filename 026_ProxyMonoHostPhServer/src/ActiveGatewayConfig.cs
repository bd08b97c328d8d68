/*
 * Holds one gateway configuration after it has been resolved against its settings context, plus
 * connection state that is filled in later. StoreConfig copies the config's fields and takes the
 * workstation id and host PIN either from a named SettingsContext or from the machine-wide
 * WorkstationConfig; an empty context becomes "Root". TestGatewayConfigForEquivalence compares a
 * candidate GatewayConfig with the stored copy and resolves the candidate's context again, so a
 * caller can tell whether this entry still matches or must be stored again.
 */
using System;
using Proxy.Mono.Host.PhSettings;
using Proxy.Mono.Utility;
using Proxy.Mono.Utility.PrxCom;
using Proxy.Mono.Utility.PrxConfig;
using Proxy.Mono.Utility.PrxLog;

namespace Proxy.Mono.Host.PhServer
{
    /// <summary>
    /// Encapsulates a resolved GatewayConfig
    /// </summary>
    public class ActiveGatewayConfig
    {
        /// <summary>
        /// Starts unresolved, with an empty context, an empty PIN and empty ids until StoreConfig
        /// runs.
        /// </summary>
        public ActiveGatewayConfig()
        {
            state = ActiveGatewayConfigState.not_resolved;
            lastReport = 0;
            consecutiveFailures = 0;
            isConnectionActive = false;
            isCtrlConnection = false;
            msgServerKey = Guid.Empty;
            settingsContext = "";
            workstationID = Guid.Empty;
            hostPIN = "";
        }

        /// <summary>
        /// Copies all information that's derivable from the GatewayConfig structure for the GWS, and
        /// stores it internally.
        /// </summary>
        public void StoreConfig(GatewayConfig Config)
        {
            // A null Config is stored as is, and every copied field keeps its previous value.
            config = Config;
            if (Config != null)
            {
                key = config.Key;
                stationSpecifier = config.StationSpecifier;
                protocol = config.Protocol;
                port = config.Port;
                controlMode = config.ControlMode;
                securityModel = config.SecurityModel;
                statusReportingProtocol = config.StatusReportingProtocol;

            // Only a named context other than "" or "Root" is looked up; any other value uses the
            // machine-wide workstation values.
            if (Config.SettingsContext != "" && Config.SettingsContext != "Root")
                {
                    SettingsContext sc = SettingsContextManager.Instance.GetContext(Config.SettingsContext);
                    if (sc != null)
                    {
                        settingsContext = Config.SettingsContext;
                        // Guid.Parse throws if the context's WorkstationID is not a GUID string.
                        workstationID = Guid.Parse(sc.Settings.WorkstationID);
                        hostPIN = sc.Settings.HostPIN;
                    }
                    else
                    {
                        Debug.Log.WriteError("ActiveGatewayConfig.StoreConfig ERROR attempting to store GatewayConfig - context {0} is missing!", config.SettingsContext);
                        // config is the caller's object, so clearing the missing context here also
                        // clears it on the GatewayConfig that was passed in.
                        config.SettingsContext = "";
                        settingsContext = "";
                        workstationID = WorkstationConfig.Instance.WorkstationId;
                        hostPIN = WorkstationConfig.Instance.HostPIN;
                    }
                }
                else
                {
                    // An empty context is set to "Root" on both the stored object and the caller's
                    // object.
                    config.SettingsContext = "Root";
                    settingsContext = "Root";
                    workstationID = WorkstationConfig.Instance.WorkstationId;
                    hostPIN = WorkstationConfig.Instance.HostPIN;
                }
            }
        }

        /// <summary>
        /// Returns true only if every resolved field matches. Key uses ordinary string equality,
        /// and station specifier, protocol and context use EqualsNoCase. The numeric fields must
        /// match exactly. The workstation id is resolved again from the candidate's context.
        /// statusReportingProtocol and hostPIN are not compared.
        /// </summary>
        public bool TestGatewayConfigForEquivalence(GatewayConfig Config)
        {
            if (key != Config.Key)
            {
                return false;
            }

            if (!stationSpecifier.EqualsNoCase(Config.StationSpecifier))
            {
                return false;
            }

            if (!protocol.EqualsNoCase(Config.Protocol))
            {
                return false;
            }

            if (port != Config.Port)
            {
                return false;
            }

            if (controlMode != Config.ControlMode)
            {
                return false;
            }

            if (securityModel != Config.SecurityModel)
            {
                return false;
            }

            if (!settingsContext.EqualsNoCase(Config.SettingsContext))
            {
                return false;
            }

            Guid checkWorkstationID;
            // A named context must still exist and hold a parseable id; otherwise the two configs
            // count as different.
            if (Config.SettingsContext != "" && Config.SettingsContext != "Root")
            {
                SettingsContext sc = SettingsContextManager.Instance.GetContext(Config.SettingsContext);
                if (sc == null)
                {
                    return false;
                }
                if (!Guid.TryParse(sc.Settings.WorkstationID, out checkWorkstationID))
                {
                    return false;
                }
            }
            else
            {
                // For "" or "Root", a failed parse leaves checkWorkstationID as Guid.Empty, and
                // that value is then compared like any other id.
                Guid.TryParse(Settings.Instance.WorkstationID, out checkWorkstationID);
            }
            if (workstationID != checkWorkstationID)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// The same object that was passed to StoreConfig, not a copy.
        /// </summary>
        public GatewayConfig config;
        public string         key;
        public string         stationSpecifier;
        public string         protocol;
        public int            port;
        public int            controlMode;
        public int            securityModel;
        public int            statusReportingProtocol;
        public string         settingsContext;
        public Guid           workstationID;
        public string         hostPIN;
        public ActiveGatewayConfigState state;

        // dynamically filled fields:
        public uint           lastReport;
        /// <summary>
        /// These runtime fields are set only by the constructor here; StoreConfig does not touch
        /// them, so storing a config again keeps them.
        /// </summary>
        public uint           consecutiveFailures;
        public bool           isConnectionActive;
        public bool           isCtrlConnection;
        public Guid           msgServerKey;
    }
}
