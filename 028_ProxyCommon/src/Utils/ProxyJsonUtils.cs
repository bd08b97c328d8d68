using System;
using System.Collections.Specialized;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Proxy.Common.Enums;

namespace Proxy.Common.Utils
{
    /// <summary>
    /// Class <c>ProxyJsonUtils</c> provides common utility functions for the Web Console to
    /// interact with the Proxy server.
    /// </summary>
    public class ProxyJsonUtils
    {
        /// <summary>
        /// Cap on the gateways taken from the additional configs; internal and external gateways do
        /// not count toward it.
        /// </summary>
        private const int kMaxAdditionalGateways_ = 8;

        /// <summary>
        /// Creates a properly formatted JSON object for the session configuration file.
        /// </summary>
        /// <param name="mode"> Indicates whether we are in debug mode or release mode </param>
        /// <param name="stationName"> Name of the station </param>
        /// <param name="connPerm"> Connection permission for host </param>
        /// <param name="connPermTimeout"> Connection timeout for permission request </param>
        /// <param name="lockWksOnDef"> Flag to enable host computer locking when connection permissions set to Deny by Default </param>
        /// <param name="extensionTags"> Extension tags for host to report to Proxy </param>
        /// <param name="gatewaySpecifierInternal"> Internal (private) gateway hostname or IPv4 address with port number </param>
        /// <param name="gatewayprotocolInternal"> Internal (private) gateway protocol </param>
        /// <param name="gatewaySpecifierExternal"> External (public) gateway hostname or IPv4 address with port number </param>
        /// <param name="gatewayprotocolExternal"> External (public) gateway protocol </param>
        /// <param name="additionalGatewayConfigs"> Collection of additional gateway configs formatted as a JSON string </param>
        /// <param name="hstSvcsEnabled"> Enables or disables Host Services (such as Remote Control, Reverse Connect, and Check Host) </param>
        /// <param name="gatewayId"> The hosted gateway virtual entity guid </param>
        /// <param name="subscriptionName"> If the session is hosted, the name of the subscription. Otherwise, empty. </param>
        /// <param name="currentUserModeProfile">The default profile id to use for user mode negotiation</param>
        /// <param name="customProfileDef">Custom profile definitions if currentUserModeProfile is "0"</param>
        /// <param name="isAddressLocal">Indicates whether the connecting address is local or not</param>
        /// <returns>Returns a string containing a JSON object</returns>
        public string CreateJsonString(HODFileDeliveryMode mode, string stationName, int connPerm, int connPermTimeout, int lockWksOnDef, NameValueCollection extensionTags, 
            string gatewaySpecifierInternal, string gatewayprotocolInternal, string gatewaySpecifierExternal, string gatewayprotocolExternal, string additionalGatewayConfigs, int hstSvcsEnabled, string gatewayId,
            string subscriptionName, string currentUserModeProfile, string customProfileDef,  bool isAddressLocal)
        {
            // The string form differs by mode only; the JSON content is the same either way.
            JObject jsonObj = CreateJsonObject(stationName, connPerm, connPermTimeout, lockWksOnDef, extensionTags, gatewaySpecifierInternal, gatewayprotocolInternal,
                gatewaySpecifierExternal, gatewayprotocolExternal, additionalGatewayConfigs, hstSvcsEnabled, gatewayId, subscriptionName, currentUserModeProfile, customProfileDef, isAddressLocal);
            
            // Debug produces indented output for readability, while any other mode produces
            // compact output.
            string jsonString = jsonObj.ToString((mode == HODFileDeliveryMode.Debug) ? Formatting.Indented : Formatting.None);
            return jsonString;
        }

        /// <summary>
        /// Parses and Formats Additional Gateway Configurations and returns a JSON array of additional gateway configurations.
        /// A Max of 8 is allowed.
        /// </summary>
        /// <param name="additionalGatewayConfigs">Collection of additional gateway configs formatted as a JSON string</param>
        /// <param name="gateways">Gateways list</param>
        /// <param name="ordinal">Order in which the gateways are tried</param>
        public void ParseAdditionalGateways(string additionalGatewayConfigs, ref JArray gateways, ref int ordinal)
        {
            // Only JsonException is swallowed, so invalid JSON adds nothing and leaves ordinal
            // unchanged; other exceptions still propagate.
            try
            {
                if (!String.IsNullOrEmpty(additionalGatewayConfigs))
                {
                    JToken jtoken = JToken.Parse(additionalGatewayConfigs);
                    if (jtoken != null)
                    {
                        JArray tempGateways = null;

                        // Accepts either {"gatewayConfigs":[...]} or a bare array; any other shape
                        // is ignored.
                        if (jtoken.Type == JTokenType.Object)
                        {
                            JToken token = jtoken["gatewayConfigs"];
                            if (token != null && token.Type == JTokenType.Array)
                            {
                                tempGateways = (JArray)token;
                            }
                        }
                        else if (jtoken.Type == JTokenType.Array)
                        {
                            tempGateways = (JArray)jtoken;
                        }

                        if (tempGateways != null)
                        {
                            int additionalConfigCount = 0;
                            //Add Additional Configs
                            foreach (var gateway in tempGateways)
                            {
                                // Renumbers continuing from the caller's ordinal, overwriting any
                                // ordinal in the input. For example, if internal and external took
                                // 0 and 1, the additional gateways get 2, 3 and so on.
                                gateway["ordinal"] = ordinal++; //Update Ordinal

                                // Items are not checked, so a non-object element makes the indexer
                                // assignment above throw a non-JSON exception.
                                gateways.Add(gateway);

                                //Stop if the Max is reached
                                if (++additionalConfigCount == kMaxAdditionalGateways_)
                                {
                                    // Elements after the eighth are dropped, and ordinal advances
                                    // only for the elements that were added.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (JsonException)
            {
                //Ignore the invalid AdditionalGatewayConfigs json string
            }
        }

        /// <summary>
        /// Builds the host configuration object. gatewayId, both internal gateway strings,
        /// currentUserModeProfile and extensionTags must be non-null, or the calls on them below
        /// throw.
        /// </summary>
        private JObject CreateJsonObject(string stationName, int connPerm, int connPermTimeout, int lockWksOnDef, NameValueCollection extensionTags,
            string gatewaySpecifierInternal, string gatewayprotocolInternal, string gatewaySpecifierExternal, string gatewayprotocolExternal, string additionalGatewayConfigs, int hstSvcsEnabled, string gatewayId, string subscriptionName, string currentUserModeProfile, string customProfileDef, bool isAddressLocal)
        {
            JObject jsonObj = new JObject();

            /*
             * General Host configuration to be sent to Broker
             */
            // Station Name
            jsonObj["stationName"] = stationName;

            // Connection Permission
            jsonObj["permission"] = connPerm;

            // Grant Time
            jsonObj["grantTime"] = connPermTimeout;

            // Request Time
            jsonObj["requestTime"] = connPermTimeout;

            // Lock Workstation on Deny by Default
            jsonObj["lockWorkstationOnDefault"] = lockWksOnDef;

            // Host Services Enabled
            jsonObj["hostServicesEnabled"] = hstSvcsEnabled;

            // Legacy setting, force to 0 (false)
            jsonObj["lockWorkstationOnDisconnect"] = 0;

            /*
             * Extension Tags
             */
            JArray extTags = new JArray();

            // Add Hosted tag
            if (!String.IsNullOrEmpty(subscriptionName))
            {
                // The subscription name always goes in first as the Hosted tag, ahead of the
                // caller's tags.
                JObject hostedTag = new JObject();
                hostedTag["Key"] = "Hosted";
                hostedTag["Value"] = subscriptionName;
                extTags.Add(hostedTag);
            }

            // Add other tags
            foreach (string key in extensionTags.AllKeys)
            {
                // skip Hosted key if we added hosted tag with subscription name
                if (!String.IsNullOrEmpty(subscriptionName) && string.Equals(key, "Hosted", StringComparison.InvariantCultureIgnoreCase)) continue;

                // Each tag is written as an object with Key and Value; a key that has several
                // values yields them comma-joined.
                JObject kv = new JObject();
                kv["Key"] = key;
                kv["Value"] = extensionTags[key];
                extTags.Add(kv);
            }

            jsonObj["extensiontags"] = extTags;

            /*
             * Gateway Configurations
             */
            JArray gateways = new JArray();
            // Ordinals follow insertion order: internal, then external, then the additional
            // gateways.
            int ordinal = 0;

            // Internal Gateway Configuration
            if (!String.IsNullOrEmpty(gatewayprotocolInternal) && !String.IsNullOrEmpty(gatewaySpecifierInternal))
            {
                // GUID is written as w={ID} with the id in uppercase, for example "abc" becomes
                // "w={ABC}".
                JObject intgateway = new JObject()
                {
                    ["protocol"] = gatewayprotocolInternal,
                    ["stationspecifier"] = gatewaySpecifierInternal,
                    ["GUID"] = string.Format("w={{{0}}}", gatewayId.ToUpper()),
                    ["ordinal"] = ordinal++
            };
                gateways.Add(intgateway);
            }

            // External Gateway Configuration (don't add if the same as internal)
            if (!gatewayprotocolInternal.Equals(gatewayprotocolExternal, StringComparison.CurrentCultureIgnoreCase) ||
                !gatewaySpecifierInternal.Equals(gatewaySpecifierExternal, StringComparison.CurrentCultureIgnoreCase))
            {
                // The external gateway is skipped when it is incomplete or matches the internal
                // one ignoring case, so no duplicate entry is written.
                if (!String.IsNullOrEmpty(gatewayprotocolExternal) && !String.IsNullOrEmpty(gatewaySpecifierExternal))
                {
                    JObject extgateway = new JObject()
                    {
                        ["protocol"] = gatewayprotocolExternal,
                        ["stationspecifier"] = gatewaySpecifierExternal,
                        ["GUID"] = string.Format("w={{{0}}}", gatewayId.ToUpper()),
                        ["ordinal"] = ordinal++
                    };
                    gateways.Add(extgateway);
                }
            }

            //Add Additional Gateways
            ParseAdditionalGateways(additionalGatewayConfigs, ref gateways, ref ordinal);

            // Stored after ParseAdditionalGateways returns, so the extra gateways are already
            // included.
            jsonObj["gatewayConfigs"] = gateways;

            /*
             * Preferred Gateway Configuration
             */
            JObject preferredConfig = new JObject()
            {
                ["protocol"] = isAddressLocal ? gatewayprotocolInternal : gatewayprotocolExternal,
                ["stationspecifier"] = isAddressLocal ? gatewaySpecifierInternal : gatewaySpecifierExternal
            };

            // The preferred gateway is chosen from isAddressLocal alone and may hold null or empty
            // values even when no matching gateway entry was written.
            jsonObj["preferredGatewayConfig"]= preferredConfig;

            jsonObj["currentUserModeProfile"] = currentUserModeProfile;
            // Profile "0" means custom definitions; customProfileDef must then be one valid JSON
            // object, which is wrapped in a single-element array. Parse errors propagate here.
            if (currentUserModeProfile.Equals("0"))
            {
                var userModeProfiles = new JArray(JObject.Parse(customProfileDef));
                jsonObj["userModeProfiles"] = userModeProfiles;
            }
            return jsonObj;
        }
    }
}
