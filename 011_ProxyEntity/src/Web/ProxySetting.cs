/*
 * Holds a gateway's configuration values, permission flags and numeric bounds for an admin view,
 * and turns them into localized, grouped rows for display. Callers fill the public properties
 * first, then read DisplaySettings or DisplayNetworkSettings. Each of those getters builds its
 * dictionary on first read from the property values present at that moment, then caches it;
 * ClearDisplay drops only the main cache. View flags decide which groups appear, and the matching
 * edit flag is copied onto every row of that group. Helper getters format certificate, timeout and
 * additional-gateway text, and ParseNetwork splits comma-separated address lists into entries
 * numbered from 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;
using Proxy.Common.Enums;
using Proxy.Common.Resources;
using Proxy.Common.Utils;
using Proxy.Entity.Gateway;
using Proxy.Entity.Web.UserModeProfiles;
using Proxy.Log;
using static Proxy.Log.LogManager;

namespace Proxy.Entity.Web
{
    /*******************************************************************************
     * File: ProxySetting.cs
     ******************************************************************************/

    /// <summary>
    /// Class containing the Gateway settings for Admin view.
    /// </summary>
    public class ProxySetting
    {
        #region member variables

        /// <summary>
        /// Cache for the main grouped view. It is null until DisplaySettings is first read, and
        /// null again after ClearDisplay, which makes the next read rebuild it from current values.
        /// </summary>
        private Dictionary<SettingGroup, SettingItemCollection> displaySettings;
        /// <summary>
        /// Cache for the network and access view, filled on the first read of
        /// DisplayNetworkSettings. Nothing in this class sets it back to null, so once built it
        /// keeps the values it was built from for the life of the instance.
        /// </summary>
        private Dictionary<SettingGroup, SettingItemCollection> displayNetworkSettings;
        /// <summary>
        /// Locale passed to every LocalizeString call in both builders. Only the two-argument
        /// constructor assigns it, so with the parameterless constructor every lookup receives null
        /// as the locale.
        /// </summary>
        private string browserLocale;
        /// <summary>
        /// Text substituted for the ~ProductName~ token in the gateway version label, both in the
        /// General group and in the Information group. Like the locale, only the two-argument
        /// constructor sets it.
        /// </summary>
        private string brandName;

        #endregion

        #region Constructor/Destructor functions

        /// <summary>
        /// Default constructor for this class.
        /// </summary>
        public ProxySetting() { }
        /// <summary>
        /// Constructor for this class.
        /// </summary>
        /// <param name="locale"></param>
        /// <param name="brand"></param>
        public ProxySetting(string locale, string brand)
        {
            // Neither value has a setter, so both stay fixed for the life of the instance;
            // rendering for another locale or brand needs a new instance rather than a change to
            // this one.
            browserLocale = locale;
            brandName = brand;
        }
        #endregion

        #region Public Functions

        /// <summary>
        /// Browser locale string.
        /// </summary>
        public string BrowserLocale
        {
            // Read-only access to the stored locale. The builders use the field directly, except
            // for the HTTP.SYS not-available text, which reads it through this property.
            get { return browserLocale; }
        }

        /// <summary>
        /// Clear cached DisplaySetting.
        /// </summary>
        public void ClearDisplay()
        {
            // Only the main cache is dropped. Call this after changing setting values or
            // permission flags so that the next DisplaySettings read reflects them. The network
            // dictionary cached by DisplayNetworkSettings is left as it is.
            displaySettings = null;
        }
        /// <summary>
        /// Settings to display in the view.
        /// </summary>
        public Dictionary<SettingGroup, SettingItemCollection> DisplaySettings
        {
            get
            {
                // Lazy build: the first read runs PopulateDisplaySettrigs against the current
                // properties and stores the result, and later reads return that same dictionary
                // instance until ClearDisplay resets the field. Changes made to properties in
                // between do not show until then.
                if (displaySettings == null)
                {
                    displaySettings = PopulateDisplaySettrigs();
                }
                return displaySettings;
            }
        }

        /// <summary>
        /// Network, internal-access and external-access groups, built lazily the same way as
        /// DisplaySettings, but by a separate builder and with a separate cache.
        /// </summary>
        public Dictionary<SettingGroup, SettingItemCollection> DisplayNetworkSettings
        {
            get
            {
                if (displayNetworkSettings == null)
                {
                    displayNetworkSettings = PopulateDisplayNetworkSettrigs();
                }
                return displayNetworkSettings;
            }
        }

        /// <summary>
        /// Get the description of the Cert selected.
        /// </summary>
        public string GetCertificateDescription
        {
            get
            {
                // Without the encryption view permission, a fixed placeholder is returned before
                // HasCertificate or CertificateData is looked at, even when a certificate is
                // selected.
                if (!ViewEncryptionPermission)
                {
                    return "< unknown >";
                }

                // retval is always overwritten by one of the two branches below; name and
                // expiration start empty, so any lookup that fails falls through to the
                // no-certificate text.
                string retval = null;
                string name = string.Empty;
                string expiration = string.Empty;
                // CertificateData is read only when HasCertificate is true. In that case it and
                // its Items must be non-null, because neither is checked before the LINQ lookups.
                if (HasCertificate)
                {
                    var items = CertificateData.Items;
                    // Takes the value of the first item whose description is exactly "Common
                    // Name". A missing item gives null through the ?. operator, and an empty value
                    // is treated the same way, so both leave name empty.
                    var temp = items.Where(x => x.SettingDescription == "Common Name").FirstOrDefault()?.SettingValue;
                    if (!string.IsNullOrEmpty(temp))
                    {
                        name = temp;
                    }
                    // Same lookup for the item described as "Valid to", which supplies the expiry
                    // text shown in parentheses.
                    temp = items.Where(x => x.SettingDescription == "Valid to").FirstOrDefault()?.SettingValue;
                    if (!string.IsNullOrEmpty(temp))
                    {
                        expiration = temp;
                    }
                }
                // Both parts are required. For example, a common name of X and an expiry of Y give
                // "Certificate common name: X (expires Y)". If either part is missing, the
                // no-certificate text is returned even though HasCertificate was true.
                if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(expiration))
                {
                    retval = "Certificate common name: " + name + " (expires " + expiration + ")";
                }
                else
                {
                    retval = "< no certificate selected >";
                }
                return retval;
            }
        }

        #endregion

        #region Private Functions
        /// <summary>
        /// Populate DisplaySettings from Settings.
        /// </summary>
        /// <returns></returns>
        private Dictionary<SettingGroup, SettingItemCollection> PopulateDisplaySettrigs()
        {
            // Builds a new dictionary of setting groups in a fixed sequence, adding a group only
            // when its view flag is set; the recording and auto-recording groups also need their
            // support flag. Each row carries a localized label, the shared edit text, the group's
            // edit flag and a display string of the value. Every setting item read inside a
            // visible group must be non-null, because its Value or display member is read
            // directly.
            PrxLog.WriteDebug("ProxySetting::PopulateDisplaySettrigs");
            var localize = LocalizeManager.Localize;
            string groupDisp;
            // One localized edit-action label is fetched once and reused as Text on every row of
            // every group, so all rows share the same link text.
            var groupText = localize.LocalizeString("IDS_ACTION_EDIT", browserLocale);

            // Reassigned at the start of each group before any row is added, so each row carries
            // its own group's edit flag. The initial false is never copied to a row, and the
            // Information group sets it to null.
            bool? groupEditPermission = false;

            // This local shadows the displaySettings field. The DisplaySettings getter is what
            // stores the returned dictionary into the field.
            var displaySettings = new Dictionary<SettingGroup, SettingItemCollection>();
            // The General group is shown and edited under the general flags. Its rows are the
            // version, name, host management, default group, user authority, age limits and the
            // auto-logout and input timers.
            if (ViewGeneralPermission)
            {
                PrxLog.WriteDebug("ProxySetting::SettingGroup - General");
                var generalSettingGroup = new SettingItemCollection();
                groupDisp = localize.LocalizeString("IDS_GENERAL", browserLocale);
                groupEditPermission = EditGeneralPermission;
                generalSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_GATEWAY_SERVER_VERSION", browserLocale).Replace("~ProductName~", brandName),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = GatewayVersion.Value,
                    GroupId = 0,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                generalSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_STATION_NAME", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = GatewayName.Value,
                    GroupId = 0,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                // The boolean is shown as a localized yes or no rather than as True or False.
                // CleanEmptyADGroups further down uses the same pattern.
                generalSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_AUTO_MANAGE_HOSTS", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = HostManagement.AutoMoveHosts ? localize.LocalizeString("IDS_YES", browserLocale) : localize.LocalizeString("IDS_NO", browserLocale),
                    GroupId = 0,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                generalSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_DEFAULT_GROUP", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = DefaultManagedGroupName.Value,
                    GroupId = 0,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                // Boolean setting items here and below supply their own DisplayValue text, so the
                // yes/no formatting for them lives in the item type rather than in this builder.
                generalSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_USERAUTHORITY", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = ReportUserAuthority.DisplayValue,
                    GroupId = 0,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                // Integer items are shown with ToString on their Value; the three age rows that
                // follow do the same. The Min and Max bound properties of this class are not
                // consulted when building these rows.
                generalSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_MAX_HOSTSTATUSAGE", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = MaxHostStatusAge.Value.ToString(),
                    GroupId = 0,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                generalSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_MAX_HOSTAGE", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = MaxHostAge.Value.ToString(),
                    GroupId = 0,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                generalSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_MAX_HODAGE", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = MaxHodAge.Value.ToString(),
                    GroupId = 0,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                // Unlike ReportUserAuthority, which uses DisplayValue, this boolean item is
                // formatted here from its raw Value into localized yes or no text.
                generalSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_DELETE_EMPTY_AD_GROUPS", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = CleanEmptyADGroups.Value ? localize.LocalizeString("IDS_YES", browserLocale) : localize.LocalizeString("IDS_NO", browserLocale),
                    GroupId = 0,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                // The four timer rows, for the warning, additional, reconnect and input-timeout
                // seconds, are raw integers formatted with ToString; no unit text is appended.
                generalSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_LOGOUT_WARNING", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = AutoLogoutWarningSeconds.Value.ToString(),
                    GroupId = 0,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                generalSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_LOGOUT_ADDITIONAL", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = AutoLogoutAdditionalSeconds.Value.ToString(),
                    GroupId = 0,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                generalSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_LOGOUT_RECONNECT", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = AutoLogoutReconnectSeconds.Value.ToString(),
                    GroupId = 0,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                generalSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_INPUT_TIMEOUT", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = AutoInputTimeoutSeconds.Value.ToString(),
                    GroupId = 0,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                // Dictionary.Add throws on a duplicate key. Each SettingGroup key is added at most
                // once per build, so a fresh dictionary never collides.
                displaySettings.Add(SettingGroup.General, generalSettingGroup);
            }
            // The Web Console group has its own view flag, separate from the general one, and its
            // rows use EditWebConsoleSettingPermission.
            if (ViewWebConsoleSettingPermission)
            {
                PrxLog.WriteDebug("ProxySetting::SettingGroup - Web Console");
                var webConsoleSettingGroup = new SettingItemCollection();
                groupDisp = localize.LocalizeString("IDS_GROUP_WEBCONSOLE", browserLocale);
                groupEditPermission = EditWebConsoleSettingPermission;
                // From here on, rows use their SettingGroup value as GroupId, whereas the General
                // rows above use the literal 0.
                webConsoleSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("LBL_DEFAULT_TABLE_ROWS", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = WebConsoleDefaultTableSize.Value.ToString(),
                    GroupId = SettingGroup.WebConsole,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                webConsoleSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("LBL_DISPLAY_CUSTOM", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = WebConsoleDisplayCustomStyle.DisplayValue,
                    GroupId = SettingGroup.WebConsole,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                webConsoleSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("LBL_HIDE_NAV_TABS", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = WebConsoleHideInactiveTab.DisplayValue,
                    GroupId = SettingGroup.WebConsole,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                // The gateway message is shown as its stored string value, with no localization or
                // formatting.
                webConsoleSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("LBL_WEBCONSOLE_MESSAGE", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = WebConsoleGatewayMessage.Value,
                    GroupId = SettingGroup.WebConsole,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                webConsoleSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("LBL_SHOW_QUICK_CONNECT", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = WebConsoleShowQuickConnect.DisplayValue,
                    GroupId = SettingGroup.WebConsole,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                displaySettings.Add(SettingGroup.WebConsole, webConsoleSettingGroup);
            }
            // The periodic tasks group is gated by the general view flag, because there is no
            // schedule view flag in this class. Editing it uses EditSchedulePermission, so a user
            // can see the schedule without being able to change it.
            if (ViewGeneralPermission)
            {
                PrxLog.WriteDebug("ProxySetting::SettingGroup - Periodic Tasks");
                var periodicTasksSettingGroup = new SettingItemCollection();
                groupDisp = localize.LocalizeString("IDS_PERIODIC_TASKS_LISTNAME", browserLocale);
                groupEditPermission = EditSchedulePermission;
                // GatewaySchedule provides its own formatted text through DisplaySchedule. The
                // group key is the enum member spelled Scheduele.
                periodicTasksSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_PERIODIC_TASKS_SCHEDULE", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = GatewaySchedule.DisplaySchedule,
                    GroupId = SettingGroup.Scheduele,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                displaySettings.Add(SettingGroup.Scheduele, periodicTasksSettingGroup);
            }
            // The Protocols group has one row per listener protocol, followed by one certificate
            // row.
            if (ViewProtocolPermission)
            {
                PrxLog.WriteDebug("ProxySetting::SettingGroup - Protocols");
                var protocolSettingGroup = new SettingItemCollection();
                groupDisp = localize.LocalizeString("IDS_PAGETITLE_PROTOCOLS", browserLocale);
                groupEditPermission = EditProtocolPermission;
                // The UDP, TCP and SSL items are read without a null check, so each must be set,
                // with a non-null Value, whenever ViewProtocolPermission is true.
                protocolSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_NETWORK_PROTOCOLS_IP", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = UDPProtocol.Value.PrimaryAddressDisplay,
                    GroupId = SettingGroup.Protocol,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                protocolSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_NETWORK_PROTOCOLS_TCP", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = TCPProtocol.Value.PrimaryAddressDisplay,
                    GroupId = SettingGroup.Protocol,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                protocolSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_NETWORK_PROTOCOLS_SSL", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = SSLProtocol.Value.PrimaryAddressDisplay,
                    GroupId = SettingGroup.Protocol,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                // HTTP.SYS is the only protocol item allowed to be null. In that case a localized
                // not-available string replaces the address text instead of throwing.
                protocolSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_NETWORK_PROTOCOLS_HTTPSYS", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = HTTPSYSProtocol == null ? LocalizeManager.Localize.LocalizeString("IDS_PROTOCOL_NOTAVAILABLE", BrowserLocale) : HTTPSYSProtocol.Value.PrimaryAddressDisplay,
                    GroupId = SettingGroup.Protocol,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });

                // Reuses the certificate description getter, which applies its own encryption view
                // check. A user who can see protocols but not encryption therefore gets "< unknown
                // >" in this row.
                string description = GetCertificateDescription;
                // The synchronization note is appended to whatever description came back,
                // including the placeholder texts. For example, "< unknown >" becomes "< unknown
                // >; Gateway synchronizes with Web Console certificate".
                if (UseWebConsoleCertificate)
                {
                    description += "; Gateway synchronizes with Web Console certificate";
                }

                // The label of the certificate row is fixed English text and is not passed through
                // LocalizeString like the other protocol labels.
                protocolSettingGroup.Add(new SettingItem
                {
                    Description = "SSL/TLS Certificate",
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = description,
                    GroupId = SettingGroup.Protocol,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                displaySettings.Add(SettingGroup.Protocol, protocolSettingGroup);
            }
            // The Audit group covers the output targets, the file name, age and rollover, and the
            // transform and global logging intervals, all editable under EditAuditPermission.
            if (ViewAuditPermission)
            {
                PrxLog.WriteDebug("ProxySetting::SettingGroup - Audits");
                var auditSettingGroup = new SettingItemCollection();
                groupDisp = localize.LocalizeString("IDS_TITLE_AUDIT", browserLocale);
                groupEditPermission = EditAuditPermission;
                auditSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_AUDIT_LOGTOEVENTLOG", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = AuditLogToEventLog.DisplayValue,
                    GroupId = SettingGroup.Audit,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                auditSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_AUDIT_LOGTOTEXTFILE", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = AuditLogToTextFile.DisplayValue,
                    GroupId = SettingGroup.Audit,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                auditSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_AUDIT_ONLYLOGFAILURES", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = AuditOnlyLogFailures.DisplayValue,
                    GroupId = SettingGroup.Audit,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                auditSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_AUDIT_OUTPUTFILENAME", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = AuditOutputFileName.Value,
                    GroupId = SettingGroup.Audit,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                // The audit file age and the two interval rows below are shown as raw integers,
                // with the same ToString formatting used for the General group timers.
                auditSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_AUDIT_MAXFILEAGE", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = AuditMaxFileAge.Value.ToString(),
                    GroupId = SettingGroup.Audit,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                auditSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_AUDIT_FILEROLLOVER", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = AuditFileRollover.DisplayValue,
                    GroupId = SettingGroup.Audit,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                auditSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_AUDIT_TRANSFORM", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = AuditTransformInterval.Value.ToString(),
                    GroupId = SettingGroup.Audit,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                auditSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_GLOBAL_LOGGING", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = GlobalLoggingInterval.Value.ToString(),
                    GroupId = SettingGroup.Audit,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                displaySettings.Add(SettingGroup.Audit, auditSettingGroup);
            }
            // Recording must be both supported and viewable. This one check produces two groups,
            // Data Retention and Recording, and both use EditRecordingPermission for their rows.
            if (RecordingSupported && ViewRecordingPermission)
            {
                PrxLog.WriteDebug("ProxySetting::SettingGroup - Data Retention");
                var dataRetentionSettingGroup = new SettingItemCollection();
                groupDisp = localize.LocalizeString("IDS_DATA_RETENTION", browserLocale);
                groupEditPermission = EditRecordingPermission;
                dataRetentionSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_AUTO_DELETE_SESSIONS", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = MaxRecordedSessionAge.Value.ToString(),
                    GroupId = SettingGroup.DataRetention,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                dataRetentionSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_PREVENT_DELETE_SESSIONS", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = PreventDeleteRecordings.DisplayValue,
                    GroupId = SettingGroup.DataRetention,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                // Data Retention is added as its own dictionary entry before the Recording group
                // is built, even though both come from the same permission check.
                displaySettings.Add(SettingGroup.DataRetention, dataRetentionSettingGroup);

                PrxLog.WriteDebug("ProxySetting::SettingGroup - Recording");
                var recordingSettingGroup = new SettingItemCollection();
                groupDisp = localize.LocalizeString("IDS_TITLE_RECORDING", browserLocale);
                // Reassigned to the same recording edit flag already in use, so the two groups
                // behave alike for editing.
                groupEditPermission = EditRecordingPermission;
                recordingSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_RECORDING_DIRECTORY", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = RecordingFileDirectory.Value,
                    GroupId = SettingGroup.Recording,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                // The size, duration and checkpoint rows are raw integers formatted with ToString;
                // no unit is attached in this builder.
                recordingSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_MAX_RECORDED_SESSION_SIZE", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = MaxRecordedSessionSize.Value.ToString(),
                    GroupId = SettingGroup.Recording,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                recordingSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_MAX_RECORDED_SESSION_DURATION", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = MaxRecordedSessionDuration.Value.ToString(),
                    GroupId = SettingGroup.Recording,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                recordingSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_CHECKPOINT_MIN_BYTES", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = MinCheckpointBytes.Value.ToString(),
                    GroupId = SettingGroup.Recording,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                recordingSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_CHECKPOINT_BYTES", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = CheckpointBytes.Value.ToString(),
                    GroupId = SettingGroup.Recording,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                recordingSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_CHECKPOINT_SECONDS", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = CheckpointSeconds.Value.ToString(),
                    GroupId = SettingGroup.Recording,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                recordingSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_OVERRIDE_HOSTSCRCAPSETTINGS", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = OverrideHostScrCapSettings.DisplayValue,
                    GroupId = SettingGroup.Recording,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                recordingSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_PREFER_USERMODESCRCAP", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = PreferUserModeScrCap.DisplayValue,
                    GroupId = SettingGroup.Recording,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                // The profile row reads Value.DescriptionDisplay, so CurrentUserModeProfile and
                // its Value must both be set whenever the recording groups are shown.
                recordingSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_PREFER_CURRENTUSERMODEPROFILE", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = CurrentUserModeProfile.Value.DescriptionDisplay,
                    GroupId = SettingGroup.Recording,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                displaySettings.Add(SettingGroup.Recording, recordingSettingGroup);
            }

            // Auto-recording has its own pair of support and view flags and is checked
            // independently of the recording groups, so either one can appear without the other.
            if (AutoRecordingSupported && ViewAutoRecordingPermission)
            {
                PrxLog.WriteDebug("ProxySetting::SettingGroup - Auto Recording");
                var autoRecordingSettingGroup = new SettingItemCollection();
                groupDisp = localize.LocalizeString("IDS_TITLE_AUTORECORDING", browserLocale);
                groupEditPermission = EditAutoRecordingPermission;
                autoRecordingSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_ENABLE_AUTORECORDING", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = AutoRecordingEnabled.DisplayValue,
                    GroupId = SettingGroup.AutoRecording,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                // The group and user lists provide their own joined display text, through
                // GroupsDisplayList and UsersDisplayList.
                autoRecordingSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_GROUPS", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = AutoRecordingGroups.GroupsDisplayList,
                    GroupId = SettingGroup.AutoRecording,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                autoRecordingSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_USERS", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = AutoRecordingUsers.UsersDisplayList,
                    GroupId = SettingGroup.AutoRecording,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                displaySettings.Add(SettingGroup.AutoRecording, autoRecordingSettingGroup);
            }

            // The Host Grouping Rules group has a policy row first, then one row per rule, so its
            // row count varies with the rule list.
            if (ViewGroupingPermission)
            {
                PrxLog.WriteDebug("ProxySetting::SettingGroup - Host Grouping Rules");
                var groupingSettingGroup = new SettingItemCollection();
                groupDisp = localize.LocalizeString("IDS_TITLE_HOSTGROUPINGRULES", browserLocale);
                groupEditPermission = EditGroupingPermission;
                groupingSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_GROUPING_POLICY", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = HostGroupingRules.GroupPolicyDisplay,
                    GroupId = SettingGroup.Grouping,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                // Rules whose DataState is Deleted are skipped. Each remaining rule uses its type
                // text as the label and its rule text as the value. For example, with three rules
                // of which one is marked Deleted, the group has three rows: the policy row and two
                // rule rows.
                foreach (var rule in HostGroupingRules.Value.Where(p => p.DataState != DataState.Deleted))
                {
                    groupingSettingGroup.Add(new SettingItem {
                        Description = rule.RuleTypeDisplay,
                        Text = groupText,
                        EditPermission = groupEditPermission,
                        SettingValue = rule.RuleDisplay,
                        GroupId = SettingGroup.Grouping,
                        GroupName = groupDisp,
                        SettingType = SettingType.Display
                    });
                }
                displaySettings.Add(SettingGroup.Grouping, groupingSettingGroup);
            }
            // Host On Demand settings are gated by their own flags. Its timeout row and
            // additional-gateways row come from formatting getters further down in this class.
            if (ViewHodSettingPermission)
            {
                PrxLog.WriteDebug("ProxySetting::SettingGroup - Host On Demand");
                var connectAppSettingGroup = new SettingItemCollection();
                groupDisp = localize.LocalizeString("IDS_HOST_ON_DEMAND", browserLocale);
                groupEditPermission = EditHodSettingPermission;
                connectAppSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("LBL_JSON_DELIVERY_MODE", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = HodJsonDeliveryMode.DisplayValue,
                    GroupId = SettingGroup.HostOnDemand,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                connectAppSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("LBL_HOD_CONTEXT_MODE", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = HodContextMode.DisplayValue,
                    GroupId = SettingGroup.HostOnDemand,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                connectAppSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("LBL_HOD_STATIONNAME", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = HodStationName.Value,
                    GroupId = SettingGroup.HostOnDemand,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                connectAppSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDC_GRPBOX_CONNECT_PERM", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = HodPermissionToConnect.DisplayValue,
                    GroupId = SettingGroup.HostOnDemand,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                // The timeout is shown as friendly text from HodPermissionToConnectTimeoutDisplay
                // rather than as the raw seconds, so 120 appears as "2 minutes".
                connectAppSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("LBL_CONN_PERM_TIMEOUT", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = HodPermissionToConnectTimeoutDisplay,
                    GroupId = SettingGroup.HostOnDemand,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                connectAppSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("LBL_LOCK_WORKSTATION", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = HodLockWorkstationOnDefault.DisplayValue,
                    GroupId = SettingGroup.HostOnDemand,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                connectAppSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("LBL_HOST_EXTN_TAG", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = HodExtensionTag.Value,
                    GroupId = SettingGroup.HostOnDemand,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                connectAppSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("LBL_HOST_SVCS_ENABLED", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = HodHostServicesEnabled.DisplayValue,
                    GroupId = SettingGroup.HostOnDemand,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                // Get the current profile
                connectAppSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_PREFER_CURRENTUSERMODEPROFILE", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = HodCurrentUserModeProfile.Value.DescriptionDisplay,
                    GroupId = SettingGroup.HostOnDemand,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                // A comma-separated summary built from the stored JSON by
                // HodAdditionalGatewaysSummary; it is an empty string when no entries are parsed.
                connectAppSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_ADDITIONAL_GATEWAYS", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = HodAdditionalGatewaysSummary,
                    GroupId = SettingGroup.HostOnDemand,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                displaySettings.Add(SettingGroup.HostOnDemand, connectAppSettingGroup);
            }
            // The Information group appears whenever a version item exists, regardless of
            // permission flags. Only the database rows inside it additionally need the general
            // view flag.
            if (GatewayVersion != null)
            {
                PrxLog.WriteDebug("ProxySetting::SettingGroup - Information");
                var informationGroup = new SettingItemCollection();
                groupDisp = localize.LocalizeString("IDS_INFORMATION", browserLocale);
                // EditPermission is set to null for this group, while every other group passes a
                // true or false edit flag.
                groupEditPermission = null;
                informationGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_GATEWAY_SERVER_VERSION", browserLocale).Replace("~ProductName~", brandName),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = GatewayVersion.Value,
                    GroupId = SettingGroup.Information,
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                if (ViewGeneralPermission)
                {
                    // The four database rows take their text from static
                    // PROXYDatabaseConfiguration calls made at build time. Their labels are fixed
                    // English text, not localized.
                    informationGroup.Add(new SettingItem
                    {
                        Description = "Database Server Instance",
                        Text = groupText,
                        EditPermission = groupEditPermission,
                        SettingValue = PROXYDatabaseConfiguration.GetDatabaseInstanceDescription(),
                        GroupId = SettingGroup.Information,
                        GroupName = groupDisp,
                        SettingType = SettingType.Display
                    });
                    informationGroup.Add(new SettingItem
                    {
                        Description = "Database Server Database",
                        Text = groupText,
                        EditPermission = groupEditPermission,
                        SettingValue = PROXYDatabaseConfiguration.GetDatabaseDatabaseDescription(),
                        GroupId = SettingGroup.Information,
                        GroupName = groupDisp,
                        SettingType = SettingType.Display
                    });
                    informationGroup.Add(new SettingItem
                    {
                        Description = "Database Server Authentication",
                        Text = groupText,
                        EditPermission = groupEditPermission,
                        SettingValue = PROXYDatabaseConfiguration.GetDatabaseServiceAuthenticationDescription(),
                        GroupId = SettingGroup.Information,
                        GroupName = groupDisp,
                        SettingType = SettingType.Display
                    });
                    informationGroup.Add(new SettingItem
                    {
                        Description = "Database Server Version",
                        Text = groupText,
                        EditPermission = groupEditPermission,
                        SettingValue = PROXYDatabaseConfiguration.GetDatabaseVersionDescription(),
                        GroupId = SettingGroup.Information,
                        GroupName = groupDisp,
                        SettingType = SettingType.Display
                    });
                }
                displaySettings.Add(SettingGroup.Information, informationGroup);
            }

            // Groups with a false view flag are simply absent from the result, so with no
            // permissions and no GatewayVersion the dictionary is empty rather than null.
            return displaySettings;
        }

        private Dictionary<SettingGroup, SettingItemCollection> PopulateDisplayNetworkSettrigs()
        {
            // Builds the network view by the same pattern as the main builder, but with three
            // groups and no debug logging. Every row also gets a GroupPrefix letter, A, B or C, in
            // the order the rows are added within its group.
            var localize = LocalizeManager.Localize;
            string groupDisp;
            var groupText = localize.LocalizeString("IDS_ACTION_EDIT", browserLocale);

            bool? groupEditPermission = false;

            var displayNetworkSettings = new Dictionary<SettingGroup, SettingItemCollection>();
            if (ViewNetworkPermission)
            {
                // Local network group: address ranges, exceptions and trusted devices, each passed
                // through as the raw comma-separated string rather than the parsed dictionaries
                // exposed further down.
                var localNetworkSettingGroup = new SettingItemCollection();
                groupDisp = localize.LocalizeString("IDS_TITLE_NETWORK", browserLocale);
                groupEditPermission = EditNetworkPermission;
                localNetworkSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("IDS_NETWORK_LOCAL_NET_ADDRESSES", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = LocalNetworkAddresses.Value,
                    GroupId = SettingGroup.Network,
                    GroupPrefix = "A",
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                // The labels for the exceptions and trusted-device rows are fixed English text,
                // while the first row of this group is localized.
                localNetworkSettingGroup.Add(new SettingItem
                {
                    Description = "\"Local Network\" address range exceptions",
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = LocalNetworkAddressExceptions.Value,
                    GroupId = SettingGroup.Network,
                    GroupPrefix = "B",
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                localNetworkSettingGroup.Add(new SettingItem
                {
                    Description = "Trusted Device list",
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = TrustedDeviceList.Value,
                    GroupId = SettingGroup.Network,
                    GroupPrefix = "C",
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                displayNetworkSettings.Add(SettingGroup.Network, localNetworkSettingGroup);
            }
            // The internal and external access groups have the same shape: a specifier row labeled
            // A and a protocol row labeled B, each with its own pair of view and edit flags.
            if (ViewAccessInternalPermission)
            {
                var internalAccessSettingGroup = new SettingItemCollection();
                groupDisp = localize.LocalizeString("IDS_INTERNAL_ACCESS", browserLocale);
                groupEditPermission = EditAccessInternalPermission;
                // The localized specifier text is used as a composite format string, and the
                // localized network name is passed as argument 0. Any brace in the template that
                // is not a valid placeholder would make string.Format throw.
                internalAccessSettingGroup.Add(new SettingItem
                {
                    Description = string.Format(localize.LocalizeString("LBL_GATEWAY_SPECIFIER", browserLocale), localize.LocalizeString("LBL_INTERNAL_NETWORK", browserLocale)),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = GatewaySpecifierInternal.Value,
                    GroupId = SettingGroup.InternalAccess,
                    GroupPrefix = "A",
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                internalAccessSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("LBL_GATEWAY_PROTOCOL", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = GatewayProtocolInternal.Value,
                    GroupId = SettingGroup.InternalAccess,
                    GroupPrefix = "B",
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                displayNetworkSettings.Add(SettingGroup.InternalAccess, internalAccessSettingGroup);
            }
            if (ViewAccessExternalPermission)
            {
                var externalAccessSettingGroup = new SettingItemCollection();
                groupDisp = localize.LocalizeString("IDS_EXTERNAL_ACCESS", browserLocale);
                groupEditPermission = EditAccessExternalPermission;
                // Same label construction as the internal group, with the external network name
                // inserted into the shared specifier template.
                externalAccessSettingGroup.Add(new SettingItem
                {
                    Description = string.Format(localize.LocalizeString("LBL_GATEWAY_SPECIFIER", browserLocale), localize.LocalizeString("LBL_EXTERNAL_NETWORK", browserLocale)),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = GatewaySpecifierExternal.Value,
                    GroupId = SettingGroup.ExternalAccess,
                    GroupPrefix = "A",
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                externalAccessSettingGroup.Add(new SettingItem
                {
                    Description = localize.LocalizeString("LBL_GATEWAY_PROTOCOL", browserLocale),
                    Text = groupText,
                    EditPermission = groupEditPermission,
                    SettingValue = GatewayProtocolExternal.Value,
                    GroupId = SettingGroup.ExternalAccess,
                    GroupPrefix = "B",
                    GroupName = groupDisp,
                    SettingType = SettingType.Display
                });
                displayNetworkSettings.Add(SettingGroup.ExternalAccess, externalAccessSettingGroup);
            }
            // The result is stored by DisplayNetworkSettings and is not rebuilt later, because no
            // method clears that cache.
            return displayNetworkSettings;
        }

        #endregion

        #region Setting Items

        #region Genreal Settings

        /// <summary>
        /// MaxLength for Gateway Name.
        /// </summary>
        public int GatewayNameMaxLength
        {
            // A plain length limit stored alongside the settings. No member of this class checks
            // GatewayName against it, so any enforcement happens elsewhere.
            get;
            set;
        }
        /// <summary>
        /// MaxLength for config file path.
        /// </summary>
        public int ConfigFilePathMaxLength
        {
            get;
            set;
        }
        /// <summary>
        /// Settings min value for MaxHostStatusAge property.
        /// </summary>
        public int MaxHostStatusAgeMin
        {
            // The Min/Max pairs below are plain stored bounds, one pair per numeric setting.
            // Neither the builders nor any other member here compares a setting value against
            // them.
            get;
            set;
        }
        /// <summary>
        /// Settings max value for MaxHostStatusAge property.
        /// </summary>
        public int MaxHostStatusAgeMax
        {
            get;
            set;
        }
        /// <summary>
        /// Settings min value for MaxHostAge property.
        /// </summary>
        public int MaxHostAgeMin
        {
            get;
            set;
        }
        /// <summary>
        /// Settings max value for MaxHostAge property.
        /// </summary>
        public int MaxHostAgeMax
        {
            get;
            set;
        }

        /// <summary>
        /// Settings min value for MaxHodAge property.
        /// </summary>
        public int MaxHodAgeMin
        {
            // Bounds for MaxHodAge, kept separate from the host age bounds above even though the
            // display formats the three ages the same way.
            get;
            set;
        }
        /// <summary>
        /// Settings max value for MaxHodAge property.
        /// </summary>
        public int MaxHodAgeMax
        {
            get;
            set;
        }
        /// <summary>
        /// Settings min value for auto input timeout seconds property.
        /// </summary>
        public int AutoInputTimeoutSecondsMin
        {
            get;
            set;
        }
        /// <summary>
        /// Settings max value for auto input timeout seconds property.
        /// </summary>
        public int AutoInputTimeoutSecondsMax
        {
            get;
            set;
        }
        /// <summary>
        /// Settings min value for auto logout add sec property.
        /// </summary>
        public int AutoLogoutAdditionalSecondsMin
        {
            get;
            set;
        }
        /// <summary>
        /// Settings max value for auto logout add sec property.
        /// </summary>
        public int AutoLogoutAdditionalSecondsMax
        {
            get;
            set;
        }
        /// <summary>
        /// Settings min value for auto logout recon sec property.
        /// </summary>
        public int AutoLogoutReconnectSecondsMin
        {
            get;
            set;
        }
        /// <summary>
        /// Settings max value for auto logout recon sec property.
        /// </summary>
        public int AutoLogoutReconnectSecondsMax
        {
            get;
            set;
        }
        /// <summary>
        /// Settings min value for audit max file age property.
        /// </summary>
        public int AuditMaxFileAgeMin
        {
            get;
            set;
        }
        /// <summary>
        /// Settings max value for audit max file age property.
        /// </summary>
        public int AuditMaxFileAgeMax
        {
            get;
            set;
        }
        /// <summary>
        /// Settings min value for checkpoint seconds.
        /// </summary>
        public int CheckpointSecondsMin
        {
            // The checkpoint bounds come in three pairs, for seconds, bytes and minimum bytes,
            // matching the three checkpoint rows of the Recording group.
            get;
            set;
        }
        /// <summary>
        /// Setting max value for checkpoint seconds.
        /// </summary>
        public int CheckpointSecondsMax
        {
            get;
            set;
        }
        /// <summary>
        /// Setting min value for checkpoint bytes.
        /// </summary>
        public int CheckpointBytesMin
        {
            get;
            set;
        }
        /// <summary>
        /// Setting max value for checkpoint bytes.
        /// </summary>
        public int CheckpointBytesMax
        {
            get;
            set;
        }
        /// <summary>
        /// Setting min value for minimum checkpoint bytes.
        /// </summary>
        public int MinCheckpointBytesMin
        {
            get;
            set;
        }
        /// <summary>
        /// Setting max value for minimum checkpoint bytes.
        /// </summary>
        public int MinCheckpointBytesMax
        {
            get;
            set;
        }

        /// <summary>
        /// Setting min value for MaxRecordedSessionAge
        /// </summary>
        public int MaxRecordedSessionAgeMin
        {
            // Bounds for the data retention age. The retention row itself shows
            // MaxRecordedSessionAge as a raw integer.
            get;
            set;
        }
        /// <summary>
        /// Setting max value for MaxRecordedSessionAge
        /// </summary>
        public int MaxRecordedSessionAgeMax
        {
            get;
            set;
        }

        /// <summary>
        /// Setting min value for MaxRecordedSessionDuration
        /// </summary>
        public int MaxRecordedSessionDurationMin
        {
            get;
            set;
        }
        /// <summary>
        /// Setting max value for MaxRecordedSessionDuration
        /// </summary>
        public int MaxRecordedSessionDurationMax
        {
            get;
            set;
        }
	
        /// <summary>
        /// Setting min value for MaxRecordedSessionSize
        /// </summary>
        public int MaxRecordedSessionSizeMin
        {
            get;
            set;
        }
        /// <summary>
        /// Setting max value for MaxRecordedSessionSize
        /// </summary>
        public int MaxRecordedSessionSizeMax
        {
            get;
            set;
        }

        /// <summary>
        /// Settings min value for  audit transform interval property.
        /// </summary>
        public int AuditTransformIntervalMin
        {
            // Interval bounds for the audit transform and global logging rows, both shown in the
            // Audit group.
            get;
            set;
        }
        /// <summary>
        /// Settings max value for  audit transform interval property.
        /// </summary>
        public int AuditTransformIntervalMax
        {
            get;
            set;
        }
        /// <summary>
        /// Settings min value for global logging interval property.
        /// </summary>
        public int GlobalLoggingIntervalMin
        {
            get;
            set;
        }
        /// <summary>
        /// Settings max value for global logging interval property.
        /// </summary>
        public int GlobalLoggingIntervalMax
        {
            get;
            set;
        }

        /// <summary>
        /// Range bounds for the default table size. The drop-down list in DefaultTableSizeItems is
        /// a fixed list and does not read these values.
        /// </summary>
        public int WebConsoleDefaultTableSizeMin
        {
            get;
            set;
        }
        public int WebConsoleDefaultTableSizeMax
        {
            get;
            set;
        }

        /// <summary>
        /// Gateway Version
        /// </summary>
        public StringSettingItem GatewayVersion
        {
            // Besides filling the version row, this item decides whether the Information group
            // exists at all, because that group is built only when it is non-null.
            get;
            set;
        }
        /// <summary>
        /// Gateway Name
        /// </summary>
        public StringSettingItem GatewayName { get; set; }
        /// <summary>
        /// Manage Users value
        /// </summary>
        public BoolSettingItem ManageUsers { get; set; }

        /// <summary>
        /// User Authority
        /// </summary>
        public BoolSettingItem ReportUserAuthority
        {
            get;
            set;
        }
        /// <summary>
        /// Host managment enum.
        /// </summary>
        public HostManagementSettingItem HostManagement
        {
            get;
            set;
        }
        /// <summary>
        /// Default managed group Id.
        /// </summary>
        public StringSettingItem DefaultManagedGroupId
        {
            // The Id and name of the default group are held as separate items; the General group
            // shows only the name.
            get;
            set;
        }
        /// <summary>
        /// Default managed group name.
        /// </summary>
        public StringSettingItem DefaultManagedGroupName
        {
            get;
            set;
        }
        /// <summary>
        /// Max host status age object
        /// </summary>
        public IntSettingItem MaxHostStatusAge
        {
            get;
            set;
        }
        /// <summary>
        /// Max host age value.
        /// </summary>
        public IntSettingItem MaxHostAge
        {
            get;
            set;
        }
        /// <summary>
        /// Max hod age value.
        /// </summary>
        public IntSettingItem MaxHodAge
        {
            get;
            set;
        }

        /// <summary>
        /// Clean empty AD groups value.
        /// </summary>
        public BoolSettingItem CleanEmptyADGroups
        {
            get;
            set;
        }

        /// <summary>
        /// Audit transform interval value.
        /// </summary>
        public IntSettingItem AuditTransformInterval
        {
            get;
            set;
        }
        /// <summary>
        /// Global logging interval value.
        /// </summary>
        public IntSettingItem GlobalLoggingInterval
        {
            get;
            set;
        }

        /// <summary>
        /// Determines if we should display the Max Host Status Age field or not
        /// </summary>
        public bool DisplayMaxHostStatusAgeDisabled
        {
            get
            {
                // True whenever the age is nonzero, and false only when the value is exactly 0.
                // The two age properties below follow the same rule.
                return (MaxHostStatusAge.Value != 0);
            }
        }
        /// <summary>
        /// Determines if we should display the Max Host Age field or not
        /// </summary>
        public bool DisplayMaxHostAgeDisabled
        {
            get
            {
                return (MaxHostAge.Value != 0);
            }
        }
        /// <summary>
        /// Determines if we should display the Max Hod Age field or not
        /// </summary>
        public bool DisplayMaxHodAgeDisabled
        {
            get
            {
                return (MaxHodAge.Value != 0);
            }
        }

        /// <summary>
        /// Determines if general group should display or not
        /// </summary>
        public bool ViewGeneralPermission { get; set; }
        /// <summary>
        /// Determines if general group is editable or not.
        /// </summary>
        public bool EditGeneralPermission { get; set; }

        /// <summary>
        /// Auto Input Timeout Seconds item.
        /// </summary>
        public IntSettingItem AutoInputTimeoutSeconds { get; set; }
        /// <summary>
        /// Auto Logout Additional Seconds item.
        /// </summary>
        public IntSettingItem AutoLogoutAdditionalSeconds { get; set; }
        /// <summary>
        /// Auto Logout Reconnect Seconds item.
        /// </summary>
        public IntSettingItem AutoLogoutReconnectSeconds { get; set; }
        /// <summary>
        /// Auto Logout Warning Seconds item.
        /// </summary>
        public IntSettingItem AutoLogoutWarningSeconds { get; set; }
        /// <summary>
        /// Settings min value for logout warning seconds property.
        /// </summary>
        public int AutoLogoutWarningSecondsMin
        {
            // Bounds for the logout warning seconds, declared after the other auto-logout bounds
            // but used the same way: stored only, never checked here.
            get;
            set;
        }
        /// <summary>
        /// Settings max value for auto logout warning seconds property.
        /// </summary>
        public int AutoLogoutWarningSecondsMax
        {
            get;
            set;
        }
        #endregion

        #region Audit
        /// <summary>
        /// Audit log to event log item.
        /// </summary>
        public BoolSettingItem AuditLogToEventLog { get; set; }
        /// <summary>
        /// Audit log to text file item.
        /// </summary>
        public BoolSettingItem AuditLogToTextFile { get; set; }
        /// <summary>
        /// Audit output file name item.
        /// </summary>
        public StringSettingItem AuditOutputFileName { get; set; }
        /// <summary>
        /// Audit file rollover item.
        /// </summary>
        public AuditFileRolloverSettingItem AuditFileRollover { get; set; }
        /// <summary>
        /// Audit max file age item.
        /// </summary>
        public IntSettingItem AuditMaxFileAge { get; set; }
        /// <summary>
        /// Audit only log failures item.
        /// </summary>
        public BoolSettingItem AuditOnlyLogFailures { get; set; }
        /// <summary>
        /// The datasource used for auditing.
        /// </summary>
        public string AuditDataSource
        {
            // The audit data source, provider, database and connection state are plain strings,
            // and none of them appears in the display groups built by this class.
            get;
            set;
        }
        /// <summary>
        /// The dataprovider used for auditing.
        /// </summary>
        public string AuditDataProvider
        {
            get;
            set;
        }
        /// <summary>
        /// The database used for auditing.
        /// </summary>
        public string AuditDatabase
        {
            get;
            set;
        }
        /// <summary>
        /// Current DB connection state.
        /// </summary>
        public string AuditConnectionState
        {
            get;
            set;
        }
        /// <summary>
        /// Determines if user can view audit tab.
        /// </summary>
        public bool ViewAuditPermission { get; set; }
        /// <summary>
        /// Determines if user can edit audit tab.
        /// </summary>
        public bool EditAuditPermission { get; set; }
        /// <summary>
        /// Determines if user can view SMTP tab.
        /// </summary>
        public bool ViewSMTPPermission { get; set; }
        /// <summary>
        /// Determines if user can edit SMTP tab.
        /// </summary>
        public bool EditSMTPPermission { get; set; }
        #endregion

        #region Schedule
        /// <summary>
        /// Gateway Schedule item.
        /// </summary>
        public GatewaySchedule GatewaySchedule { get; set; }
        /// <summary>
        /// Determines if user can edit schedule.
        /// </summary>
        public bool EditSchedulePermission { get; set; }
        #endregion

        #region Protocol
        /// <summary>
        /// Protocol UDP item.
        /// </summary>
        public ProtocolSettingItem UDPProtocol { get; set; }
        /// <summary>
        /// Protocol TCP item.
        /// </summary>
        public ProtocolSettingItem TCPProtocol { get; set; }
        /// <summary>
        /// Protocol SSL item.
        /// </summary>
        public ProtocolSettingItem SSLProtocol { get; set; }
        /// <summary>
        /// Protocol HTTP.SYS item.
        /// </summary>
        public ProtocolSettingItem HTTPSYSProtocol { get; set; }
        /// <summary>
        /// Determines if protocol tab is visible.
        /// </summary>
        public bool ViewProtocolPermission { get; set; }
        /// <summary>
        /// Determines if protocol tab is editable.
        /// </summary>
        public bool EditProtocolPermission { get; set; }
        /// <summary>
        /// Determines if encryption settings are visible.
        /// </summary>
        public bool ViewEncryptionPermission { get; set; }
        /// <summary>
        /// Determines if encryption settings are editable.
        /// </summary>
        public bool EditEncryptionPermission { get; set; }
        /// <summary>
        /// If Gateway uses Web Console Cert.
        /// </summary>
        public bool UseWebConsoleCertificate
        {
            // Affects the certificate row, which gets a synchronization suffix, and
            // SyncCertificateLinkClass.
            get;
            set;
        }
        /// <summary>
        /// Class attribute for Cert Link for Sync .
        /// </summary>
        public string SyncCertificateLinkClass
        {
            get
            {
                if (!UseWebConsoleCertificate)
                {
                    // Returns literal HTML attribute text meant to be placed inside a tag; when
                    // the Web Console certificate is in use, an empty string leaves the link
                    // enabled.
                    return "disabled=\"disabled\"";
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// If Server Cert is selected.
        /// </summary>
        public bool HasCertificate
        {
            // Gates both the reading of CertificateData in GetCertificateDescription and the
            // attribute text returned by CertificateLinkClass.
            get;
            set;
        }
        /// <summary>
        /// Class attribute for Cert Link.
        /// </summary>
        public string CertificateLinkClass
        {
            get
            {
                if (!HasCertificate)
                {
                    // The same disabled-attribute pattern as SyncCertificateLinkClass, but keyed
                    // on whether a certificate is selected.
                    return "disabled=\"disabled\"";
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Data for certificate.
        /// </summary>
        public GatewayStats CertificateData
        {
            // Its Items are searched by exact description text, "Common Name" and "Valid to", so
            // those descriptions must match exactly for the certificate text to appear.
            get;
            set;
        }
        #endregion

        #region Recording settings

        /// <summary>
        /// Settings for maximum age of recorded sessions before being deleted
        /// </summary>
        public IntSettingItem MaxRecordedSessionAge
        {
            get;
            set;
        }

        /// <summary>
        /// Settings for whether to prevent session deletion
        /// </summary>
        public BoolSettingItem PreventDeleteRecordings
        {
            get;
            set;
        }

        /// <summary>
        /// Whether recording is supported
        /// </summary>
        public bool RecordingSupported
        {
            // Combined with ViewRecordingPermission, this decides whether the Data Retention and
            // Recording groups are built.
            get;
            set;
        }

        /// <summary>
        /// Settings for recording directory.
        /// </summary>
        public StringSettingItem RecordingFileDirectory
        {
            get;
            set;
        }
        /// <summary>
        /// Settings for checkpoint seconds.
        /// </summary>
        public IntSettingItem CheckpointSeconds
        {
            get;
            set;
        }
        /// <summary>
        /// Settings for checkpoint bytes.
        /// </summary>
        public IntSettingItem CheckpointBytes
        {
            get;
            set;
        }
        /// <summary>
        /// Settings for minimum checkpoint bytes.
        /// </summary>
        public IntSettingItem MinCheckpointBytes
        {
            get;
            set;
        }
        /// <summary>
        /// Settings for max recorded session duration.
        /// </summary>
        public IntSettingItem MaxRecordedSessionDuration
        {
            get;
            set;
        }
        /// <summary>
        /// Settings for max recorded session size.
        /// </summary>
        public IntSettingItem MaxRecordedSessionSize
        {
            get;
            set;
        }
        /// <summary>
        /// Settings for preferring user mode screen capture settings.
        /// </summary>
        public BoolSettingItem PreferUserModeScrCap
        {
            get;
            set;
        }
        /// <summary>
        /// Settings for overriding host screen capture settings
        /// </summary>
        public BoolSettingItem OverrideHostScrCapSettings
        {
            get;
            set;
        }
        /// <summary>
        /// Setting for current user mode profile.
        /// </summary>
        public ProfileSettingItem CurrentUserModeProfile
        {
            get;
            set;
        }
        /// <summary>
        /// Setting for gateway user mode profiles
        /// </summary>
        public GatewayUserModeProfileCollection UserModeProfiles
        {
            // The two profile collections are stored for callers; the display builders read only
            // the current-profile items, not these collections.
            get;
            set;
        }
        /// <summary>
        /// Setting for host on demand user mode profiles
        /// </summary>
        public GatewayUserModeProfileCollection HodUserModeProfiles
        {
            get;
            set;
        }
        /// <summary>
        /// Determines if recording capabilities are shown.
        /// </summary>
        public bool ViewRecordingPermission { get; set; }
        /// <summary>
        /// Determines if recording settings can be edited
        /// </summary>
        public bool EditRecordingPermission { get; set; }
        #endregion

        #region AutoRecording settings
        /// <summary>
        /// Settings whether auto-recording is supported
        /// </summary>
        public bool AutoRecordingSupported
        {
            // Combined with ViewAutoRecordingPermission, this decides whether the auto-recording
            // group is built.
            get;
            set;
        }

        /// <summary>
        /// Settings for whether to enable AutoRecording
        /// </summary>
        public BoolSettingItem AutoRecordingEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Setting for auto-recording groups
        /// </summary>
        public AutoRecordingGroupsList AutoRecordingGroups
        {
            get;
            set;
        }

        /// <summary>
        /// Setting for auto-recording users
        /// </summary>
        public AutoRecordingUsersList AutoRecordingUsers
        {
            get;
            set;
        }

        /// <summary>
        /// Determines if auto-recording settings are shown.
        /// </summary>
        public bool ViewAutoRecordingPermission
        {
            get;
            set;
        }
        /// <summary>
        /// Determines if auto-recording settings can be edited
        /// </summary>
        public bool EditAutoRecordingPermission
        {
            get;
            set;
        }
        #endregion [End: AutoRecording settings]

        #region Miscellaneous data
        /// <summary>
        /// Setting items for \Local\ Network addresses.
        /// </summary>
        public StringSettingItem LocalNetworkAddresses
        {
            // Stored as one comma-separated string. The display shows it raw, and
            // LocalNetworkAddrressList gives it split into numbered entries.
            get;
            set;
        }
        /// <summary>
        /// A dictionary of local network address strings.
        /// </summary>
        public Dictionary<int, string> LocalNetworkAddrressList
        {
            get
            {
                // Parsed again on every read, so callers receive a new dictionary each time.
                // LocalNetworkAddresses must be non-null, because its Value is read directly.
                return ParseNetwork(LocalNetworkAddresses.Value);
            }
        }

        /// <summary>
        /// Setting items for \Local\ Network address exceptions.
        /// </summary>
        public StringSettingItem LocalNetworkAddressExceptions
        {
            get;
            set;
        }
        /// <summary>
        /// A dictionary of local network address exceptions strings.
        /// </summary>
        public Dictionary<int, string> LocalNetworkAddrressExceptionsList
        {
            get
            {
                // The same parsing for the exception ranges. For example, a value of "a, b" gives
                // entry 1 as a and entry 2 as b.
                return ParseNetwork(LocalNetworkAddressExceptions.Value);
            }
        }

        /// <summary>
        /// Setting items for trusted devices.
        /// </summary>
        public StringSettingItem TrustedDeviceList
        {
            get;
            set;
        }
        /// <summary>
        /// A dictionary of trusted device strings.
        /// </summary>
        public Dictionary<int, string> TrustedDeviceListList
        {
            get
            {
                // The same parsing applied to the trusted device string.
                return ParseNetwork( TrustedDeviceList.Value );
            }
        }

        /// <summary>
        /// Determines if IP table is displayed.
        /// </summary>
        public bool ViewNetworkPermission { get; set; }
        /// <summary>
        /// Determines if IP table is editable.
        /// </summary>
        public bool EditNetworkPermission { get; set; }
        
        /// <summary>
        /// Host grouping rule object.
        /// </summary>
        public HostGroupingRuleItem HostGroupingRules { get; set; }
        /// <summary>
        /// Determines if host grouping tab is visible.
        /// </summary>
        public bool ViewGroupingPermission { get; set; }
        /// <summary>
        /// Determines if host grouping tab is editable.
        /// </summary>
        public bool EditGroupingPermission { get; set; }
        #endregion
        #region Web Console settings
        /// <summary>
        /// Settings for hiding inactive tab
        /// </summary>
        public BoolSettingItem WebConsoleHideInactiveTab
        {
            get;
            set;
        }

        /// <summary>
        /// Settings for Gateway custom text to show Web Console
        /// </summary>
        public StringSettingItem WebConsoleGatewayMessage
        {
            get;
            set;
        }

        /// <summary>
        /// Setting for table hight rows.
        /// </summary>
        public IntSettingItem WebConsoleDefaultTableSize 
        { 
            get; 
            set; 
        }
        
        /// <summary>
        /// A collection containing sort list items for the default table size drop down
        /// </summary>
        public SortListItemCollection DefaultTableSizeItems
        {
            get
            {
                // Built once per instance on first access, then the same collection is returned on
                // every later read.
                if (_ddlValues == null)
                {
                    var items = new SortListItemCollection();
                    // Nine fixed choices, from 5 to 250, where each item's Text equals its Value.
                    items.Add(new SortListItem { Text = "5", Value = "5" });
                    items.Add(new SortListItem { Text = "10", Value = "10" });
                    items.Add(new SortListItem { Text = "15", Value = "15" });
                    items.Add(new SortListItem { Text = "20", Value = "20" });
                    items.Add(new SortListItem { Text = "25", Value = "25" });
                    items.Add(new SortListItem { Text = "50", Value = "50" });
                    items.Add(new SortListItem { Text = "100", Value = "100" });
                    items.Add(new SortListItem { Text = "150", Value = "150" });
                    items.Add(new SortListItem { Text = "250", Value = "250" });
                    _ddlValues = items;
                }
                return _ddlValues;
            }
        }

        /// <summary>
        /// Setting for Display Custom Style.
        /// </summary>
        public BoolSettingItem WebConsoleDisplayCustomStyle { get; set; }
        /// <summary>
        /// Setting for Show Quick Connect.
        /// </summary>
        public BoolSettingItem WebConsoleShowQuickConnect { get; set; }
        /// <summary>
        /// Determines if WebConsole Setting tab is visible.
        /// </summary>
        public bool ViewWebConsoleSettingPermission { get; set; }
        /// <summary>
        /// Determines if WebConsole Setting group tab is editable.
        /// </summary>
        public bool EditWebConsoleSettingPermission { get; set; }
        #endregion

        #region GatewayAccess
        // Internal Access
        /// <summary>
        /// Gateway Protocol Internal item.
        /// </summary>
        public StringSettingItem GatewayProtocolInternal { get; set; }
        /// <summary>
        /// Gateway Specifier Internal item.
        /// </summary>
        public StringSettingItem GatewaySpecifierInternal { get; set; }
        /// <summary>
        /// Determines if InternalAccess tab is visible.
        /// </summary>
        public bool ViewAccessInternalPermission { get; set; }
        /// <summary>
        /// Determines if InternalAccess tab is editable.
        /// </summary>
        public bool EditAccessInternalPermission { get; set; }
        
        //External Access
        /// <summary>
        /// Gateway Protocol External item.
        /// </summary>
        public StringSettingItem GatewayProtocolExternal { get; set; }
        /// <summary>
        /// Gateway Specifier External item.
        /// </summary>
        public StringSettingItem GatewaySpecifierExternal { get; set; }
        /// <summary>
        /// Determines if ExternalAccess tab is visible.
        /// </summary>
        public bool ViewAccessExternalPermission { get; set; }
        /// <summary>
        /// Determines if ExternalAccess tab is editable.
        /// </summary>
        public bool EditAccessExternalPermission { get; set; }
        /// <summary>
        /// Use a custom URL instead of Web Console
        /// </summary>
        public StringSettingItem OnDemandAppsCustomURL { get; set; }
        /// <summary>
        /// Determines how the dropdown Self-Service page fetches Web App from the server
        /// </summary>
        public OnDemandAppsUrlSettingItem OnDemandAppsUrlMode { get; set; }
        
        #endregion
        /// <summary>
        /// Determines if on-demand apps mode is visible.
        /// </summary>
        public bool ViewOnDemandAppsModePermission { get; set; }
        /// <summary>
        /// Determines if on-demand apps mode is editable.
        /// </summary>
        public bool EditOnDemandAppsModePermission { get; set; }

        #region HOD Setting
        /// <summary>
        /// HOD station name item.
        /// </summary>
        public StringSettingItem HodStationName { get; set; }
        /// <summary>
        /// Host permission to connect setting item.
        /// </summary>
        public HostPermissionSettingItem HodPermissionToConnect { get; set; }
        /// <summary>
        /// Settings for timeout of host to respond to permission-to-connect requests.
        /// </summary>
        public IntSettingItem HodPermissionToConnectTimeout { get; set; }

        /// <summary>
        /// Turns the stored seconds into the text shown in the Host On Demand group. Values are
        /// matched to the choices offered by HodPermissionToConnectDurationItems, and anything else
        /// is approximated.
        /// </summary>
        private string HodPermissionToConnectTimeoutDisplay
        {
            get
            {
                // The fallback text covers values the branches below do not match: 1 through 9 and
                // any negative number all show as "10 seconds".
                string value = "10 seconds";
                int seconds = HodPermissionToConnectTimeout.Value;

                // For example, 30 gives "30 seconds", and 45 gives "45 seconds" even though 45 is
                // not one of the drop-down choices.
                if (seconds >= 10 && seconds < 60)
                {
                    value = seconds.ToString() + " seconds";
                }
                else if (seconds == 60)
                {
                    value = "1 minute";
                }
                else if (seconds > 60)
                {
                    // Integer division drops the remainder. For example, 300 gives "5 minutes",
                    // and 150 gives "2 minutes" rather than two and a half.
                    value = (seconds / 60).ToString() + " minutes";
                }
                else if (seconds == 0)
                {
                    // Zero is treated as no time limit, which matches the "Unlimited" item whose
                    // value is "0" in the duration list.
                    value = "Unlimited";
                }

                return value;
            }
        }

        /// <summary>
        /// A collection containing sort list items for the permission-to-connect timeout drop down
        /// </summary>
        public SortListItemCollection HodPermissionToConnectDurationItems
        {
            get
            {
                // Built once per instance. Its seven values, 10, 30, 60, 120, 300, 900 and 0, are
                // each formatted by HodPermissionToConnectTimeoutDisplay exactly as this list's
                // own text.
                if (_ddlDurationValues == null)
                {
                    var items = new SortListItemCollection();
                    items.Add(new SortListItem { Text = "10 seconds", Value = "10" });
                    items.Add(new SortListItem { Text = "30 seconds", Value = "30" });
                    items.Add(new SortListItem { Text = "1 minute", Value = "60" });
                    items.Add(new SortListItem { Text = "2 minutes", Value = "120" });
                    items.Add(new SortListItem { Text = "5 minutes", Value = "300" });
                    items.Add(new SortListItem { Text = "15 minutes", Value = "900" });
                    items.Add(new SortListItem { Text = "Unlimited", Value = "0" });
                    _ddlDurationValues = items;
                }
                return _ddlDurationValues;
            }
        }
        /// <summary>
        /// Settings for whether to lock workstation at session completion
        /// </summary>
        public BoolSettingItem HodLockWorkstationOnDefault
        {
            get;
            set;
        }
        /// <summary>
        /// Setting for json delivery mode.
        /// </summary>
        public HODFileDeliveryModeSettingItem HodJsonDeliveryMode
        {
            get;
            set;
        }
        /// <summary>
        /// Setting for host extension tag.
        /// </summary>
        public HodExtensionTagSettingItem HodExtensionTag
        {
            get;
            set;
        }
        /// <summary>
        /// Setting for host services enabled.
        /// </summary>
        public HostServicesEnabledSettingItem HodHostServicesEnabled
        {
            get;
            set;
        }
        /// <summary>
        /// Determines if HOD setting tab is visible.
        /// </summary>
        public bool ViewHodSettingPermission { get; set; }
        /// <summary>
        /// Determines if HOD setting tab is editable.
        /// </summary>
        public bool EditHodSettingPermission { get; set; }
        /// <summary>
        /// Setting for current user mode profile.
        /// </summary>
        public ProfileSettingItem HodCurrentUserModeProfile
        {
            get;
            set;
        }

        /// <summary>
        /// Setting for custom profile.
        /// </summary>
        public ProfileSettingItem HodCustomProfile
        {
            get;
            set;
        }

        /// <summary>
        /// Setting for additional gateways.
        /// </summary>
        public StringSettingItem HodAdditionalGateways
        {
            get;
            set;
        }

        /// <summary>
        /// Setting for context mode.
        /// </summary>
        public HodContextModeSettingItem HodContextMode
        {
            get;
            set;
        }
        #endregion HOD Setting

        /// <summary>
        /// Builds a one-line summary of the additional gateways held as JSON in
        /// HodAdditionalGateways. HodAdditionalGateways must be non-null, because its Value is read
        /// directly.
        /// </summary>
        public string HodAdditionalGatewaysSummary
        {
            get
            {
                string jsonString = HodAdditionalGateways.Value;
                JArray result = new JArray();
                int invalidGateways = 0;
                // The parser fills result through the ref argument; the summary is built only from
                // the entries placed in result.
                new ProxyJsonUtils().ParseAdditionalGateways(jsonString, ref result, ref invalidGateways);
                string html = "";

                // Each element is cast to JObject by the foreach, so a non-object element in
                // result would throw InvalidCastException.
                foreach(JObject entry in result)
                {
                    // A separator goes before every entry except the first, so the summary has no
                    // leading or trailing comma.
                    if(html.Length > 0)
                    {
                        html += ", ";
                    }
                    // For example, two entries give "A on TCP, B on SSL". A missing key yields
                    // null through ?., which concatenates as empty text, so an entry without a
                    // protocol becomes "A on ".
                    html += entry["stationspecifier"]?.ToString() + " on " + entry["protocol"]?.ToString();
                }

                return html;
            }
        }

        #region SMTP Setting
        /// <summary>
        /// Setting SMTP email from
        /// </summary>
        public StringSettingItem SMTPFrom { get; set; }
        /// <summary>
        /// Setting SMTP email host
        /// </summary>
        public StringSettingItem SMTPHost { get; set; }
        /// <summary>
        /// Setting SMTP email set username
        /// </summary>
        public StringSettingItem SMTPUsername { get; set; }
        /// <summary>
        /// Setting SMTP email set password
        /// </summary>
        public SecureStringSettingItem SMTPUserPassword { get; set; }
        #endregion SMTP Setting

        /// <summary>
        /// Lazily filled drop-down lists for the table size and timeout choices; they stay null
        /// until their getters first run.
        /// </summary>
        private SortListItemCollection _ddlValues;
        private SortListItemCollection _ddlDurationValues;

        /// <summary>
        /// Turns a comma-separated list into a dictionary keyed 1, 2, 3 and so on, in the order the
        /// entries appear in the string.
        /// </summary>
        public static Dictionary<int, string> ParseNetwork(string addressList)
        {
            Dictionary<int, string> retval = new Dictionary<int, string>();
            // Null or empty input gives an empty dictionary rather than null, so callers can
            // enumerate the result without a check.
            if (!string.IsNullOrEmpty(addressList))
            {
                int i = 1;
                // The split is on commas only, and each piece is trimmed. Empty pieces are kept,
                // so "a,,b" gives 1 as a, 2 as an empty string and 3 as b. Add never collides,
                // because the counter increases on every piece.
                foreach (var temp in addressList.Split(','))
                {
                    retval.Add(i++, temp.Trim());
                }
            }
            return retval;
        }
        #endregion Setting Items
    }
}
