/*
 * Exposes named localized strings as static properties, each reading its entry from the class's
 * ResourceManager under resourceCulture on every access. Each getter passes a literal key spelled
 * the same as its property name, so callers use compile-time names while the lookup itself stays
 * string-based. The keys fall into groups by prefix: session, settings, the *_PERMISSION_EXISTS
 * keys, and a few standalone ones. When a key has no entry, GetString returns null, so callers
 * receive null rather than an exception.
 */
namespace Resources {
    internal partial class ProxyWeb {
        
        /// <summary>
        /// With resourceCulture null, ResourceManager uses the thread's current UI culture;
        /// otherwise it looks in that culture and falls back through parent cultures to the neutral
        /// resources.
        /// </summary>
        internal static string SCREENRESOLUTION_DISPLAYMODE_TEXT {
            get {
                // The key literal is matched case-sensitively against resource entry names, so
                // renaming the property leaves the key unchanged, while editing the literal alone
                // makes the getter return null.
                return ResourceManager.GetString("SCREENRESOLUTION_DISPLAYMODE_TEXT", resourceCulture);
            }
        }
        
        /// <summary>
        /// The lower-camel session keys start here; their exact casing must match the stored
        /// entries, because this lookup does not ignore case.
        /// </summary>
        internal static string sessionDeleteGeneral {
            get {
                return ResourceManager.GetString("sessionDeleteGeneral", resourceCulture);
            }
        }
        
        internal static string sessionEditSecurityGeneral {
            get {
                return ResourceManager.GetString("sessionEditSecurityGeneral", resourceCulture);
            }
        }

        internal static string sessionFullControlGeneral {
            get {
                return ResourceManager.GetString("sessionFullControlGeneral", resourceCulture);
            }
        }

        internal static string sessionFullUserGeneral {
            get {
                return ResourceManager.GetString("sessionFullUserGeneral", resourceCulture);
            }
        }

        internal static string sessionModify {
            get {
                return ResourceManager.GetString("sessionModify", resourceCulture);
            }
        }

        internal static string sessionPlay {
            get {
                return ResourceManager.GetString("sessionPlay", resourceCulture);
            }
        }

        internal static string sessionRead {
            get {
                return ResourceManager.GetString("sessionRead", resourceCulture);
            }
        }

        /// <summary>
        /// SessionRights starts with a capital S unlike its neighbours; what must match the
        /// resources is the literal, not the property's naming style.
        /// </summary>
        internal static string SessionRights {
            get {
                return ResourceManager.GetString("SessionRights", resourceCulture);
            }
        }
        
        /// <summary>
        /// Upper snake-case key; it is its own entry, unrelated to the session* keys despite the
        /// shared word.
        /// </summary>
        internal static string SESSION_PERMISSION_EXISTS {
            get {
                return ResourceManager.GetString("SESSION_PERMISSION_EXISTS", resourceCulture);
            }
        }
        
        /// <summary>
        /// The settings keys run from here to settingsWriteWebConsoleUI, mostly as Read and Write
        /// keys that share the same suffixes such as Accounts, AuditSettings and Encryption.
        /// </summary>
        internal static string settingsEditSecurityGeneral {
            get {
                return ResourceManager.GetString("settingsEditSecurityGeneral", resourceCulture);
            }
        }

        internal static string settingsFullControlGeneral {
            get {
                return ResourceManager.GetString("settingsFullControlGeneral", resourceCulture);
            }
        }

        internal static string settingsModifySettingsGeneral {
            get {
                return ResourceManager.GetString("settingsModifySettingsGeneral", resourceCulture);
            }
        }

        /// <summary>
        /// settingsRead has no suffix and is a separate entry from the suffixed settingsRead* keys
        /// that follow.
        /// </summary>
        internal static string settingsRead {
            get {
                return ResourceManager.GetString("settingsRead", resourceCulture);
            }
        }

        /// <summary>
        /// Each suffixed Read key from here to settingsReadWebConsoleUI has a Write key with the
        /// same suffix further down; a new suffix needs a resource entry for each key that reads
        /// it.
        /// </summary>
        internal static string settingsReadAccounts {
            get {
                return ResourceManager.GetString("settingsReadAccounts", resourceCulture);
            }
        }

        internal static string settingsReadAuditSettings {
            get {
                return ResourceManager.GetString("settingsReadAuditSettings", resourceCulture);
            }
        }

        internal static string settingsReadEncryption {
            get {
                return ResourceManager.GetString("settingsReadEncryption", resourceCulture);
            }
        }

        internal static string settingsReadHostGroupingRules {
            get {
                return ResourceManager.GetString("settingsReadHostGroupingRules", resourceCulture);
            }
        }

        internal static string settingsReadIdentities {
            get {
                return ResourceManager.GetString("settingsReadIdentities", resourceCulture);
            }
        }

        internal static string settingsReadLicenses {
            get {
                return ResourceManager.GetString("settingsReadLicenses", resourceCulture);
            }
        }

        internal static string settingsReadPollSettings {
            get {
                return ResourceManager.GetString("settingsReadPollSettings", resourceCulture);
            }
        }

        internal static string settingsReadProtocols {
            get {
                return ResourceManager.GetString("settingsReadProtocols", resourceCulture);
            }
        }

        internal static string settingsReadRecordingSettings {
            get {
                return ResourceManager.GetString("settingsReadRecordingSettings", resourceCulture);
            }
        }

        internal static string settingsReadWebConsoleApps {
            get {
                return ResourceManager.GetString("settingsReadWebConsoleApps", resourceCulture);
            }
        }

        internal static string settingsReadWebConsoleUI {
            get {
                return ResourceManager.GetString("settingsReadWebConsoleUI", resourceCulture);
            }
        }
        
        /// <summary>
        /// Capitalised like SessionRights; the literal here is the only thing tied to the resource
        /// entry name.
        /// </summary>
        internal static string SettingsRights {
            get {
                return ResourceManager.GetString("SettingsRights", resourceCulture);
            }
        }

        internal static string settingsSubscriptionAdminGeneral {
            get {
                return ResourceManager.GetString("settingsSubscriptionAdminGeneral", resourceCulture);
            }
        }
        
        internal static string settingsViewSettingsGeneral {
            get {
                return ResourceManager.GetString("settingsViewSettingsGeneral", resourceCulture);
            }
        }
        
        /// <summary>
        /// settingsWrite, like settingsRead, is a bare key distinct from the suffixed Write keys
        /// below it.
        /// </summary>
        internal static string settingsWrite {
            get {
                return ResourceManager.GetString("settingsWrite", resourceCulture);
            }
        }

        /// <summary>
        /// Write counterparts of the suffixed Read keys, in the same suffix order from Accounts to
        /// WebConsoleUI.
        /// </summary>
        internal static string settingsWriteAccounts {
            get {
                return ResourceManager.GetString("settingsWriteAccounts", resourceCulture);
            }
        }

        internal static string settingsWriteAuditSettings {
            get {
                return ResourceManager.GetString("settingsWriteAuditSettings", resourceCulture);
            }
        }

        internal static string settingsWriteEncryption {
            get {
                return ResourceManager.GetString("settingsWriteEncryption", resourceCulture);
            }
        }

        internal static string settingsWriteHostGroupingRules {
            get {
                return ResourceManager.GetString("settingsWriteHostGroupingRules", resourceCulture);
            }
        }

        internal static string settingsWriteIdentities {
            get {
                return ResourceManager.GetString("settingsWriteIdentities", resourceCulture);
            }
        }

        internal static string settingsWriteLicenses {
            get {
                return ResourceManager.GetString("settingsWriteLicenses", resourceCulture);
            }
        }

        internal static string settingsWritePollSettings {
            get {
                return ResourceManager.GetString("settingsWritePollSettings", resourceCulture);
            }
        }

        internal static string settingsWriteProtocols {
            get {
                return ResourceManager.GetString("settingsWriteProtocols", resourceCulture);
            }
        }

        internal static string settingsWriteRecordingSettings {
            get {
                return ResourceManager.GetString("settingsWriteRecordingSettings", resourceCulture);
            }
        }

        internal static string settingsWriteWebConsoleApps {
            get {
                return ResourceManager.GetString("settingsWriteWebConsoleApps", resourceCulture);
            }
        }

        internal static string settingsWriteWebConsoleUI {
            get {
                return ResourceManager.GetString("settingsWriteWebConsoleUI", resourceCulture);
            }
        }
        
        /// <summary>
        /// The prefix here is SET_, not SETTINGS_; use the literal exactly as written when adding
        /// the resource entry.
        /// </summary>
        internal static string SET_PERMISSION_EXISTS {
            get {
                return ResourceManager.GetString("SET_PERMISSION_EXISTS", resourceCulture);
            }
        }
        
        internal static string specialPermission {
            get {
                return ResourceManager.GetString("specialPermission", resourceCulture);
            }
        }
        
        /// <summary>
        /// Third of the *_PERMISSION_EXISTS keys, with the TSUSER prefix kept as it stands.
        /// </summary>
        internal static string TSUSER_PERMISSION_EXISTS {
            get {
                return ResourceManager.GetString("TSUSER_PERMISSION_EXISTS", resourceCulture);
            }
        }
        
        /// <summary>
        /// WRITE_DAC and WRITE_OWNER carry no group prefix and are looked up by these exact
        /// upper-case keys.
        /// </summary>
        internal static string WRITE_DAC {
            get {
                return ResourceManager.GetString("WRITE_DAC", resourceCulture);
            }
        }
        
        /// <summary>
        /// Last accessor; like the others it returns null, not an empty string, when the entry is
        /// absent in both the chosen culture and the neutral resources.
        /// </summary>
        internal static string WRITE_OWNER {
            get {
                return ResourceManager.GetString("WRITE_OWNER", resourceCulture);
            }
        }
    }
}
