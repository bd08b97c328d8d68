/*
 * Reads a gateway's settings through the ProxySDKv10 interfaces and copies them into web entity
 * objects for a console view. TranslateSettings is the main path. It first fills fixed Min/Max
 * bounds, then reads each settings area only when the caller's access mask has that area's bit
 * set. It hands protocols, user mode profiles and the certificate to private translators.
 * GetPollSchedules and GetPollSchedule both run each gateway poll schedule through
 * PopulatePollSchedule. The public methods share one error pattern: derive an HRESULT from the
 * exception, log a ProxySDKException carrying it and the gateway error info, then rethrow, so a
 * caller gets either a complete result or an exception.
 */
using System;

namespace Proxy.SDK
{
    /// <summary>
    /// Besides the data manager made in the constructor, the helper keeps no state between calls;
    /// every public method receives the gateway settings object and the browser locale as
    /// arguments.
    /// </summary>
    public class SettingHelper : HelperBase
    {
        #region private members
        /// <summary>
        /// Created once per helper instance by the constructor.
        /// </summary>
        private Proxy.Data.PrxSettingDataManager m_SettingnDataMgr;
        #endregion
        #region constructor
        public SettingHelper()
        {
            m_SettingnDataMgr = new Proxy.Data.PrxSettingDataManager();
        }
        #endregion

        internal void ImportSettings( ProxySDKv10.IProxyGWSettings settings )
        {

        }

        /// <summary>
        /// Builds a web collection with one entry per poll schedule the gateway returns, in the
        /// gateway's enumeration order; an empty gateway list gives an empty collection, not null.
        /// Any exception from the gateway or from translation aborts the whole call, so no partly
        /// filled collection is returned.
        /// </summary>
        public Entity.Web.GatewayPollScheduleCollection GetPollSchedules(
            ProxySDKv10.IProxyGWSettings settings,
            string locale)
        {
            Entity.Web.GatewayPollScheduleCollection schedules =
                new Entity.Web.GatewayPollScheduleCollection();
            try
            {
                foreach (ProxySDKv10.IProxyGWPollSchedule schedule in
                    settings.getPollSchedules())
                {
                    // PopulatePollSchedule absorbs failures only for the running state; failures
                    // reading address, key, protocol or the nested schedule reach the catch below.
                    schedules.Add(this.PopulatePollSchedule(schedule, locale));

                }
            }
            catch (Exception e)
            {
                // Marshal.GetHRForException maps the exception to an HRESULT. That HRESULT tags
                // the logged ProxySDKException and also selects the gateway error info through
                // GatewayHelper.GetProxyErrorInfo.
                int hr = System.Runtime.InteropServices.Marshal.GetHRForException(e);

                // The failure is logged before the rethrow, so it is recorded even if the caller
                // later handles the exception quietly.
                PrxLog.WriteException(
                    new PrxException.ProxySDKException("Exception while reading polling schedules(s) from gateway. ", e, hr, GatewayHelper.GetProxyErrorInfo(hr)));

                // throw the exception
                throw e;
            }
            // Reached only when every schedule translated without an exception escaping.
            return schedules;
        }

        /// <summary>
        /// Looks up a single poll schedule by key through the collection's Item accessor. It
        /// returns null when Item yields null and otherwise the translated schedule; errors take
        /// the same log-then-rethrow path as GetPollSchedules.
        /// </summary>
        public Entity.Web.GatewayPollSchedule GetPollSchedule(
            ProxySDKv10.IProxyGWSettings settings,
            string key,
            string locale)
        {
            Entity.Web.GatewayPollSchedule schedule = null;
            try
            {
                ProxySDKv10.IProxyGWPollSchedule s =
                    settings.getPollSchedules().Item(key);

                // The null check keeps an absent schedule away from PopulatePollSchedule, which
                // dereferences its argument at once.
                if (s != null)
                {
                    schedule = this.PopulatePollSchedule(s, locale);
                }
            }
            catch (Exception e)
            {
                int hr = System.Runtime.InteropServices.Marshal.GetHRForException(e);

                PrxLog.WriteException(
                    new PrxException.ProxySDKException("Exception while reading polling schedules(s) from gateway. ", e, hr, GatewayHelper.GetProxyErrorInfo(hr)));

                // throw the exception
                throw e;
            }
            // Null when the lookup produced nothing, so callers must check before use.
            return schedule;
        }
        #region Translators
        /// <summary>
        /// Produces one ProxySetting for the view. The access mask from settingsSecurity decides
        /// which areas are read, and a property whose area bit is clear is never assigned here.
        /// Several values are rescaled with integer division on the way out (by 60, 1024 or 3600),
        /// so remainders are dropped.
        /// </summary>
        public Entity.Web.ProxySetting TranslateSettings(ProxySDKv10.IProxyGWSettings3 settings, string locale, string brandName)
        {
            Entity.Web.ProxySetting svrSettings = null;
            // The cast to IProxyGWSettings7 runs before the try, so if it fails the exception
            // reaches the caller without the log entry the catch would write. maxHodAge,
            // globalLoggingInterval, useWebConsoleCertificate, hodAdditionalGateways and
            // hodContextMode are read through this view.
            ProxySDKv10.IProxyGWSettings7 prxSetting = (ProxySDKv10.IProxyGWSettings7)settings;

            try
            {
                // Created inside the try so a failure anywhere in the translation is logged; the
                // method either returns the built object or throws.
                svrSettings = new Entity.Web.ProxySetting(locale, brandName);

                // These Min/Max pairs are constants set before any access check, so they are
                // present whatever the mask allows; they are not read from the gateway. The
                // products below evaluate to 1440 (120 * 12) for the four auto input and auto
                // logout maximums and 43200 (3600 * 12) for CheckpointSecondsMax.
                svrSettings.GatewayNameMaxLength = 31;
                svrSettings.ConfigFilePathMaxLength = 170;
                svrSettings.MaxHostStatusAgeMin = 5;
                svrSettings.MaxHostStatusAgeMax = 35760;
                svrSettings.MaxHostAgeMin = 1;
                svrSettings.MaxHostAgeMax = 73000;
                svrSettings.MaxHodAgeMin = 1;
                svrSettings.MaxHodAgeMax = 672;
                svrSettings.AutoInputTimeoutSecondsMin = 1;
                svrSettings.AutoInputTimeoutSecondsMax = 120 * 12;
                svrSettings.AutoLogoutAdditionalSecondsMin = 1;
                svrSettings.AutoLogoutAdditionalSecondsMax = 120 * 12;
                svrSettings.AutoLogoutReconnectSecondsMin = 1;
                svrSettings.AutoLogoutReconnectSecondsMax = 120 * 12;
                svrSettings.AutoLogoutWarningSecondsMin = 1;
                svrSettings.AutoLogoutWarningSecondsMax = 120 * 12;
                svrSettings.AuditMaxFileAgeMin = 31;
                svrSettings.AuditMaxFileAgeMax = 73000;
                svrSettings.CheckpointSecondsMin = 30;
                svrSettings.CheckpointSecondsMax = 3600 * 12;
                svrSettings.CheckpointBytesMin = 100;
                svrSettings.CheckpointBytesMax = 2097151;
                svrSettings.MinCheckpointBytesMin = 0;
                svrSettings.MinCheckpointBytesMax = 500;
                svrSettings.MaxRecordedSessionAgeMin = 1;
                svrSettings.MaxRecordedSessionAgeMax = 87600;
                svrSettings.MaxRecordedSessionDurationMin = 1;
                svrSettings.MaxRecordedSessionDurationMax = 744;
                svrSettings.MaxRecordedSessionSizeMin = 1024;
                svrSettings.MaxRecordedSessionSizeMax = 2097151;
                svrSettings.AuditTransformIntervalMin = 1;
                svrSettings.AuditTransformIntervalMax = 120;
                svrSettings.GlobalLoggingIntervalMin = 0;
                svrSettings.GlobalLoggingIntervalMax = 120;
                svrSettings.WebConsoleDefaultTableSizeMin = 5;
                svrSettings.WebConsoleDefaultTableSizeMax = 250;

                // maxAccess is a bit mask. Each block below ANDs it with one
                // ProxyGatewaySettingsAccess flag, and Convert.ToBoolean turns any nonzero result
                // into true. For example, a mask with only the General and Audit bits fills the
                // general, audit and SMTP properties and leaves protocol, conference, routing,
                // grouping, web console, reverse connect and HOD properties unassigned.
                int maxAccess = settings.settingsSecurity.maxAccess;

                // The version is read outside every access check, so it is filled for any caller,
                // under the computedSettings group.
                svrSettings.GatewayVersion =
                    new Entity.Web.StringSettingItem(
                        "gatewayVersion",
                        Common.Enums.SettingGroup.computedSettings,
                        settings.gatewayVersion.version);

                if (Convert.ToBoolean(maxAccess & (int)ProxySDKv10.ProxyGatewaySettingsAccess.prxGWSettingsAccessGeneral))
                {
                    svrSettings.GatewayName =
                        new Entity.Web.StringSettingItem(
                            "gatewayName",
                            Common.Enums.SettingGroup.general,
                            settings.gatewayName);
                    svrSettings.HostManagement =
                        new Entity.Web.HostManagementSettingItem()
                        {
                            Name = "hostManagementPolicy",
                            Group = Common.Enums.SettingGroup.general,
                            Value = settings.HostManagementPolicy
                        };
                    // Always false here; no gateway value is read for it.
                    svrSettings.ManageUsers =
                        new Entity.Web.BoolSettingItem(
                            "manageUsers",
                            Common.Enums.SettingGroup.general,
                            false,
                            locale);
                    // For example, a gateway value of 0 becomes true and 1 becomes false; any
                    // other nonzero value also becomes false.
                    svrSettings.ReportUserAuthority =
                        new Entity.Web.BoolSettingItem(
                            "reportUserAuthority",
                            Common.Enums.SettingGroup.general,
                            settings.reportUserAuthority == 0 ? true : false, //0 - Active Directory user details, 1 - settings authority. we need reverse mapping
                            locale);
                    // Integer division by 60 truncates: a gateway value of 150 is shown as 2, and
                    // anything under 60 as 0. The four auto input and auto logout values below use
                    // the same conversion, while maxHostAge and maxHodAge pass through unchanged.
                    svrSettings.MaxHostStatusAge =
                        new Entity.Web.IntSettingItem(
                            "maxHostStatusAge",
                            Common.Enums.SettingGroup.general,
                            settings.maxHostStatusAge / 60);
                    svrSettings.MaxHostAge =
                        new Entity.Web.IntSettingItem(
                            "maxHostAge",
                            Common.Enums.SettingGroup.general,
                            settings.maxHostAge);
                    svrSettings.MaxHodAge =
                        new Entity.Web.IntSettingItem(
                            "maxHodAge",
                            Common.Enums.SettingGroup.general,
                            prxSetting.maxHodAge);
                    // 0 maps to false and any nonzero value to true, the convention for every
                    // BoolSettingItem here except ReportUserAuthority.
                    svrSettings.CleanEmptyADGroups =
                        new Entity.Web.BoolSettingItem(
                            "cleanEmptyADGroups",
                            Common.Enums.SettingGroup.general,
                            settings.cleanEmptyADGroups == 0 ? false : true,
                            locale);
                    svrSettings.AutoInputTimeoutSeconds =
                        new Entity.Web.IntSettingItem(
                            "autoInputTimeoutSeconds",
                            Common.Enums.SettingGroup.general,
                            settings.autoInputTimeoutSeconds / 60);
                    svrSettings.AutoLogoutAdditionalSeconds =
                        new Entity.Web.IntSettingItem(
                            "autoLogoutAdditionalSeconds",
                            Common.Enums.SettingGroup.general,
                            settings.autoLogoutAdditionalSeconds / 60);
                    svrSettings.AutoLogoutReconnectSeconds =
                        new Entity.Web.IntSettingItem(
                            "autoLogoutReconnectSeconds",
                            Common.Enums.SettingGroup.general,
                            settings.autoLogoutReconnectSeconds / 60);
                    svrSettings.AutoLogoutWarningSeconds =
                        new Entity.Web.IntSettingItem(
                            "autoLogoutWarningSeconds",
                            Common.Enums.SettingGroup.general,
                            settings.autoLogoutWarningSeconds / 60);
                    // globalHostGroupingGroup feeds both the id and the name items. It is also
                    // copied into HostGroupingRules when the grouping bit is set.
                    svrSettings.DefaultManagedGroupId =
                        new Entity.Web.StringSettingItem(
                            "defaultManagedGroupId",
                            Common.Enums.SettingGroup.general,
                            settings.globalHostGroupingGroup);
                    svrSettings.DefaultManagedGroupName =
                        new Entity.Web.StringSettingItem(
                            "defaultManagedGroupName",
                            Common.Enums.SettingGroup.general,
                            settings.globalHostGroupingGroup); //just use the id for now
                    // The audit database fields are plain strings on ProxySetting, not setting
                    // items, and are read under the general bit rather than the audit bit.
                    svrSettings.AuditDataSource = settings.databaseServer;
                    svrSettings.AuditDataProvider = settings.databaseDriver;
                    svrSettings.AuditDatabase = settings.databaseName;
                    // A databaseIsOpen of 0 gives an empty state string, and any other value gives
                    // Open.
                    svrSettings.AuditConnectionState = settings.databaseIsOpen == 0 ? String.Empty : "Open";

                    // The cleanup schedule is copied field by field. Its Editable flag tests the
                    // poll access bit, not the general bit, so a mask with General but not Poll
                    // yields the schedule with Editable false.
                    ProxySDKv10.IProxyGWSchedule schedule = settings.cleanupSchedule;
                    //http://msdn.microsoft.com/en-us/library/hh305046.aspx
                    svrSettings.GatewaySchedule = new Entity.Web.GatewaySchedule()
                    {
                        Hours = schedule.hours,
                        Minutes = schedule.minutes,
                        DaysOfMonth = schedule.daysofmonth,
                        DaysOfWeek = schedule.daysofweek,
                        Months = schedule.months,
                        BrowserLocale = locale,
                        Editable = Convert.ToBoolean(maxAccess & (int)ProxySDKv10.ProxyGatewaySettingsAccess.prxGWSettingsAccessPoll)
                    };
                    // These three address lists go into the advanced group even though they are
                    // read under the general access bit.
                    svrSettings.LocalNetworkAddresses =
                        new Entity.Web.StringSettingItem(
                            "localNetworkAddresses",
                            Common.Enums.SettingGroup.advanced,
                            settings.localNetworkAddresses);
                    svrSettings.LocalNetworkAddressExceptions =
                        new Entity.Web.StringSettingItem(
                            "localNetworkAddressExceptions",
                            Common.Enums.SettingGroup.advanced,
                            settings.localNetworkAddressExceptions);
                    svrSettings.TrustedDeviceList =
                        new Entity.Web.StringSettingItem(
                            "trustedDeviceList",
                            Common.Enums.SettingGroup.advanced,
                            settings.trustedDeviceList);
                }
                // Every descriptor from getProtocols is matched by exact, case-sensitive name.
                // Names other than the four cases are skipped, and a name that appeared twice
                // would have its later descriptor replace the earlier one.
                if (Convert.ToBoolean(maxAccess & (int)ProxySDKv10.ProxyGatewaySettingsAccess.prxGWSettingsAccessListeners))
                {
                    foreach (ProxySDKv10.IProxyProtocolDescriptor protocol in
                        settings.getProtocols())
                    {
                        switch (protocol.protocolName)
                        {
                            case "IP":
                                // The descriptor named IP is stored as UDPProtocol. Every protocol
                                // gets the same allLocalNetworkAddresses string passed to
                                // TranslateDescriptor.
                                svrSettings.UDPProtocol =
                                    new Entity.Web.ProtocolSettingItem()
                                    {
                                        Name = protocol.protocolName,
                                        Group = Common.Enums.SettingGroup.protocols,
                                        Value = TranslateDescriptor(
                                            protocol,
                                            settings.allLocalNetworkAddresses,
                                            locale)
                                    };
                                break;
                            case "SSL":
                                // only use the remember to use web console certificate if the override is enabled
                                if (Convert.ToBoolean(maxAccess & (int)ProxySDKv10.ProxyGatewaySettingsAccess.prxGWSettingsAccessOverride))
                                {
                                    // With the override bit, a useWebConsoleCertificate above 0
                                    // sets UseWebConsoleCertificate, and HasCertificate reflects
                                    // whether a gateway certificate exists. Without the bit, both
                                    // are forced false even when a certificate is present.
                                    svrSettings.UseWebConsoleCertificate = prxSetting.useWebConsoleCertificate > 0 ? true : false;
                                    svrSettings.HasCertificate = settings.gatewayCertificate == null ? false : true;
                                }
                                else
                                {
                                    svrSettings.UseWebConsoleCertificate = false; // we have disabled useWebConsoleCertificate
                                    svrSettings.HasCertificate = false; // we have disabled gatewayCertificate
                                }

                                // load up the certificate for the view
                                Entity.Web.GatewayStats certificate = null;
                                // Certificate details are loaded whenever the gateway has a
                                // certificate, whatever the override bit, so CertificateData can
                                // be set while HasCertificate is false. The null check is required
                                // because GetCertificateData reads gatewayCertificate.data
                                // directly.
                                if (settings.gatewayCertificate != null)
                                {
                                    certificate = this.GetCertificateData(settings);
                                }
                                svrSettings.CertificateData = certificate;

                                svrSettings.SSLProtocol =
                                    new Entity.Web.ProtocolSettingItem()
                                    {
                                        Name = protocol.protocolName,
                                        Group = Common.Enums.SettingGroup.protocols,
                                        Value = TranslateDescriptor(
                                            protocol,
                                            settings.allLocalNetworkAddresses,
                                            locale)
                                    };
                                break;
                            case "TCP":
                                svrSettings.TCPProtocol =
                                    new Entity.Web.ProtocolSettingItem()
                                    {
                                        Name = protocol.protocolName,
                                        Group = Common.Enums.SettingGroup.protocols,
                                        Value = TranslateDescriptor(
                                            protocol,
                                            settings.allLocalNetworkAddresses,
                                            locale)
                                    };
                                break;
                            case "HTTPSYS":
                                svrSettings.HTTPSYSProtocol =
                                    new Entity.Web.ProtocolSettingItem()
                                    {
                                        Name = protocol.protocolName,
                                        Group = Common.Enums.SettingGroup.protocols,
                                        Value = TranslateDescriptor(
                                            protocol,
                                            settings.allLocalNetworkAddresses,
                                            locale)
                                    };
                                break;
                            default:
                                break;
                        }
                    }
                }
                // AuditTransformInterval and GlobalLoggingInterval are read under the audit bit
                // but are placed in the general group.
                if (Convert.ToBoolean(maxAccess & (int)ProxySDKv10.ProxyGatewaySettingsAccess.prxGWSettingsAccessAudit))
                {
                    svrSettings.AuditLogToEventLog =
                        new Entity.Web.BoolSettingItem(
                            "auditLogToEventLog",
                            Common.Enums.SettingGroup.audit,
                            settings.auditLogToEventLog == 0 ? false : true,
                            locale);
                    svrSettings.AuditLogToTextFile =
                        new Entity.Web.BoolSettingItem(
                            "auditLogToTextFile",
                            Common.Enums.SettingGroup.audit,
                            settings.auditLogToTextFile == 0 ? false : true,
                            locale);
                    svrSettings.AuditOutputFileName = new Entity.Web.StringSettingItem(
                        "auditOutputFileName",
                        Common.Enums.SettingGroup.audit,
                        settings.auditOutputFileName);
                    svrSettings.AuditFileRollover =
                        new Entity.Web.AuditFileRolloverSettingItem()
                        {
                            BrowserLocale = locale,
                            Name = string.Empty,
                            Group = Common.Enums.SettingGroup.audit,
                            Value = settings.auditFileRollover
                        };
                    svrSettings.AuditOnlyLogFailures =
                        new Entity.Web.BoolSettingItem(
                            string.Empty,
                            Common.Enums.SettingGroup.audit,
                            settings.auditOnlyLogFailures == 0 ? false : true,
                            locale);
                    svrSettings.AuditMaxFileAge =
                        new Entity.Web.IntSettingItem(
                            "auditMaxFileAge",
                            Common.Enums.SettingGroup.audit,
                            settings.auditMaxFileAge);
                    svrSettings.AuditTransformInterval =
                        new Entity.Web.IntSettingItem(
                            "auditTransformInterval",
                            Common.Enums.SettingGroup.general,
                            settings.auditTransformInterval);
                    svrSettings.GlobalLoggingInterval =
                        new Entity.Web.IntSettingItem(
                            "globalLoggingInterval",
                            Common.Enums.SettingGroup.general,
                            prxSetting.globalLoggingInterval);
                }
                // The SMTP block tests the same audit bit as the block above, so the two are
                // either both filled or both skipped.
                if (Convert.ToBoolean(maxAccess & (int)ProxySDKv10.ProxyGatewaySettingsAccess.prxGWSettingsAccessAudit))
                {
                    svrSettings.SMTPFrom = new Entity.Web.StringSettingItem(
                        "smtpFrom",
                        Common.Enums.SettingGroup.smtp,
                        settings.smtpFrom);
                    svrSettings.SMTPHost = new Entity.Web.StringSettingItem(
                        "smtpHost",
                        Common.Enums.SettingGroup.smtp,
                        settings.smtpHost);
                    svrSettings.SMTPUsername = new Entity.Web.StringSettingItem(
                        "smtpUsername",
                        Common.Enums.SettingGroup.smtp,
                        settings.smtpUsername);
                    // Built from name and group only; no password value is read from the gateway.
                    svrSettings.SMTPUserPassword = new Entity.Web.SecureStringSettingItem(
                        "smtpPassword",
                        Common.Enums.SettingGroup.smtp);
                }
                if (Convert.ToBoolean(maxAccess & (int)ProxySDKv10.ProxyGatewaySettingsAccess.prxGWSettingsAccessConference))
                {

                    // Division by 3600 truncates: 7200 becomes 2, and anything under 3600 becomes
                    // 0. MaxRecordedSessionDuration uses the same conversion.
                    svrSettings.MaxRecordedSessionAge =
                        new Entity.Web.IntSettingItem(
                            "maxRecordedSessionAge",
                            Common.Enums.SettingGroup.desktopCapture,
                            settings.maxRecordedSessionAge / 3600);
                    svrSettings.PreventDeleteRecordings =
                        new Entity.Web.BoolSettingItem(
                            "preventDeleteRecordings",
                            Common.Enums.SettingGroup.desktopCapture,
                            settings.preventDeleteRecordings == 0 ? false : true,
                            locale);
                    svrSettings.RecordingFileDirectory =
                        new Entity.Web.StringSettingItem(
                            "recordingDirectory",
                            Common.Enums.SettingGroup.conference,
                            settings.recordingDirectory);
                    svrSettings.CheckpointSeconds =
                        new Entity.Web.IntSettingItem(
                            "checkpointSeconds",
                            Common.Enums.SettingGroup.conference,
                            settings.checkpointSeconds);
                    // checkpointBytes and minCheckpointBytes are divided by 1024 with truncation,
                    // so 3000 becomes 2. checkpointSeconds and maxRecordedSessionSize pass through
                    // unscaled.
                    svrSettings.CheckpointBytes =
                        new Entity.Web.IntSettingItem(
                            "checkpointBytes",
                            Common.Enums.SettingGroup.conference,
                            settings.checkpointBytes / 1024);
                    svrSettings.MinCheckpointBytes =
                        new Entity.Web.IntSettingItem(
                            "minCheckpointBytes",
                            Common.Enums.SettingGroup.conference,
                            settings.minCheckpointBytes / 1024);
                    svrSettings.MaxRecordedSessionDuration =
                        new Entity.Web.IntSettingItem(
                            "maxRecordedSessionDuration",
                            Common.Enums.SettingGroup.conference,
                            settings.maxRecordedSessionDuration / 3600);
                    svrSettings.MaxRecordedSessionSize =
                        new Entity.Web.IntSettingItem(
                            "maxRecordedSessionSize",
                            Common.Enums.SettingGroup.conference,
                            settings.maxRecordedSessionSize);
                    svrSettings.PreferUserModeScrCap =
                        new Entity.Web.BoolSettingItem(
                            "preferUserModeScrCap",
                            Common.Enums.SettingGroup.conference,
                            settings.preferUserModeScrCap == 0 ? false : true,
                            locale);
                    svrSettings.OverrideHostScrCapSettings =
                        new Entity.Web.BoolSettingItem(
                            "overrideHostScrCapSettings",
                            Common.Enums.SettingGroup.conference,
                            settings.overrideHostScrCapSettings == 0 ? false : true,
                            locale);
                    // The current profile is translated separately from the list below, so the
                    // current item and its matching list entry are distinct objects.
                    svrSettings.CurrentUserModeProfile =
                        new Entity.Web.ProfileSettingItem()
                        {
                            Name = "currentUserModeProfile",
                            Group = Common.Enums.SettingGroup.conference,
                            Value = TranslateProfile(settings.currentUserModeProfile)
                        };
                    // The profile list is enumerated here for the conference group. It is fetched
                    // again in the HOD block, where one entry is replaced.
                    ProxySDKv10.IProxyUserModeProfiles profiles = settings.getUserModeProfiles();
                    Entity.Web.GatewayUserModeProfileCollection userModeProfiles =
                        new Entity.Web.GatewayUserModeProfileCollection();

                    foreach (ProxySDKv10.IProxyUserModeProfile profile in profiles)
                    {
                        userModeProfiles.Add(TranslateProfile(profile));
                    }
                    svrSettings.UserModeProfiles = userModeProfiles;
                }
                if (Convert.ToBoolean(maxAccess & (int)ProxySDKv10.ProxyGatewaySettingsAccess.prxGWSettingsAccessRouting))
                {
                    svrSettings.AutoRecordingEnabled =
                        new Entity.Web.BoolSettingItem(
                            "autoRecordingEnabled",
                            Common.Enums.SettingGroup.routing,
                            settings.autoRecordingEnabled == 0 ? false : true,
                            locale);
                    // AutoRecordingEnabled on the groups list repeats the test of the boolean item
                    // above: nonzero means true.
                    svrSettings.AutoRecordingGroups =
                        new Entity.Web.AutoRecordingGroupsList()
                        {
                            Name = "autoRecordingGroups",
                            Group = Common.Enums.SettingGroup.routing,
                            Value = settings.autoRecordingGroups,
                            AutoRecordingEnabled = settings.autoRecordingEnabled != 0 ? true : false
                        };
                    Entity.Web.ProxyAccountCollection autoRecordingUsers =
                        new Entity.Web.ProxyAccountCollection();
                    foreach (ProxySDKv10.IProxyUserAccount user in
                        settings.autoRecordingUsers)
                    {
                        // accountType is cast straight to ProxyAccountType by numeric value. Type
                        // 0 gets the windows-user image, and every other type gets windows-group.
                        autoRecordingUsers.Add(new Entity.Web.ProxyAccount()
                        {
                            AccountName = user.accountName,
                            DisplayName = user.displayName,
                            EmailAddress = user.emailAddress,
                            AccountAuthority = user.accountAuthority,
                            AccountId = user.accountID,
                            AccountType = (Common.Enums.ProxyAccountType)user.accountType,
                            AccountImage = (int)user.accountType == 0 ? "windows-user" : "windows-group"
                        });
                    }
                    // The user list is tagged DataState.original, as are the grouping rules below.
                    svrSettings.AutoRecordingUsers =
                        new Entity.Web.AutoRecordingUsersList()
                        {
                            Name = "autoRecordingUsers",
                            Group = Common.Enums.SettingGroup.routing,
                            Value = autoRecordingUsers,
                            DataState = Common.Enums.DataState.original
                        };
                }
                // Rules are copied in gateway order, each ruleType cast to HostGroupingRuleType by
                // numeric value. The global grouping group and policy travel with the rule list in
                // the same item.
                if (Convert.ToBoolean(maxAccess & (int)ProxySDKv10.ProxyGatewaySettingsAccess.prxGWSettingsAccessGrouping))
                {
                    Entity.Web.HostGroupingRuleCollection rules =
                        new Entity.Web.HostGroupingRuleCollection();
                    foreach (ProxySDKv10.IProxyGWHostGroupingRule rule in
                        settings.getHostGroupingRules())
                    {
                        rules.Add(new Entity.Web.HostGroupingRule()
                        {
                            BrowserLocale = locale,
                            Content = rule.content,
                            Group = rule.group,
                            Key = rule.key,
                            RuleType = (Common.Enums.HostGroupingRuleType)rule.ruleType,
                            DataState = Common.Enums.DataState.original
                        });
                    }
                    svrSettings.HostGroupingRules =
                        new Entity.Web.HostGroupingRuleItem()
                        {
                            BrowserLocale = locale,
                            Value = rules,
                            GlobalHostGroupingGroup = settings.globalHostGroupingGroup,
                            GlobalHostGroupingPolicy = settings.globalHostGroupingPolicy,
                            Group = Common.Enums.SettingGroup.grouping,
                            Name = "hostGroupingRules"
                        };
                }
                if (Convert.ToBoolean(maxAccess & (int)ProxySDKv10.ProxyGatewaySettingsAccess.prxGWSettingsAccessWebConsole))
                {
                    svrSettings.WebConsoleHideInactiveTab =
                        new Entity.Web.BoolSettingItem(
                            "webConsoleHideInactiveTab",
                            Common.Enums.SettingGroup.webConsole,
                            settings.webConsoleHideInactiveTab == 0 ? false : true,
                            locale);
                    svrSettings.WebConsoleGatewayMessage =
                        new Entity.Web.StringSettingItem(
                            "webConsoleGatewayMessage",
                            Common.Enums.SettingGroup.webConsole,
                            settings.webConsoleGatewayMessage);
                    svrSettings.WebConsoleDefaultTableSize =
                        new Entity.Web.IntSettingItem(
                            "webConsoleDefaultTableSize",
                            Common.Enums.SettingGroup.webConsole,
                            settings.webConsoleDefaultTableSize);
                    svrSettings.WebConsoleDisplayCustomStyle =
                        new Entity.Web.BoolSettingItem(
                            "webConsoleDisplayCustomStyle",
                            Common.Enums.SettingGroup.webConsole,
                            settings.webConsoleDisplayCustomStyle == 0 ? false : true,
                            locale);
                    // This cast is inside the try and is reached only with the web console bit. A
                    // failed cast is therefore logged and rethrown like any other error, and
                    // callers without that bit never attempt it.
                    ProxySDKv10.IProxyGWSettings8 prxSetting8 = (ProxySDKv10.IProxyGWSettings8)settings;
                    svrSettings.WebConsoleShowQuickConnect =
                        new Entity.Web.BoolSettingItem(
                            "webConsoleShowQuickConnect",
                            Common.Enums.SettingGroup.webConsole,
                            prxSetting8.webConsoleShowQuickConnect == 0 ? false : true,
                            locale);

                }
                // The same ReverseConnect bit gates this block and the three after it: the
                // external gateway, on demand apps and all HOD settings.
                if (Convert.ToBoolean(maxAccess & (int)ProxySDKv10.ProxyGatewaySettingsAccess.prxGWSettingsAccessReverseConnect))
                {
                    svrSettings.GatewayProtocolInternal =
                        new Entity.Web.StringSettingItem(
                            "gatewayProtocolInternal",
                            Common.Enums.SettingGroup.reverse,
                            settings.gatewayProtocolInternal);
                    svrSettings.GatewaySpecifierInternal =
                        new Entity.Web.StringSettingItem(
                            "gatewaySpecifierInternal",
                            Common.Enums.SettingGroup.reverse,
                            settings.gatewaySpecifierInternal);
                }
                if (Convert.ToBoolean(maxAccess & (int)ProxySDKv10.ProxyGatewaySettingsAccess.prxGWSettingsAccessReverseConnect))
                {
                    svrSettings.GatewayProtocolExternal =
                        new Entity.Web.StringSettingItem(
                            "gatewayProtocolExternal",
                            Common.Enums.SettingGroup.reverseExternal,
                            settings.gatewayProtocolExternal);
                    svrSettings.GatewaySpecifierExternal =
                        new Entity.Web.StringSettingItem(
                            "gatewaySpecifierExternal",
                            Common.Enums.SettingGroup.reverseExternal,
                            settings.gatewaySpecifierExternal);
                }
                if (Convert.ToBoolean(maxAccess & (int)ProxySDKv10.ProxyGatewaySettingsAccess.prxGWSettingsAccessReverseConnect))
                {
                    svrSettings.OnDemandAppsCustomURL =
                        new Entity.Web.StringSettingItem(
                            "onDemandAppsCustomUrl",
                            Common.Enums.SettingGroup.onDemandApps,
                            settings.onDemandAppsCustomURL);
                    svrSettings.OnDemandAppsUrlMode =
                        new Entity.Web.OnDemandAppsUrlSettingItem()
                        {
                            Name = "onDemandAppsUrlMode",
                            Group = Common.Enums.SettingGroup.onDemandApps,
                            Value = settings.onDemandAppsMode
                        };
                }
                if (Convert.ToBoolean(maxAccess & (int)ProxySDKv10.ProxyGatewaySettingsAccess.prxGWSettingsAccessReverseConnect))
                {
                    // The HOD settings are gated by the ReverseConnect bit; there is no separate
                    // HOD check.
                    svrSettings.HodStationName =
                        new Entity.Web.StringSettingItem(
                            "hodStationName",
                            Common.Enums.SettingGroup.hod,
                            settings.hodStationName);
                    svrSettings.HodPermissionToConnect =
                        new Entity.Web.HostPermissionSettingItem()
                        {
                            Name = "hodPermissionToConnect",
                            Group = Common.Enums.SettingGroup.hod,
                            Value = settings.hodPermissionToConnect
                        };
                    svrSettings.HodPermissionToConnectTimeout =
                        new Entity.Web.IntSettingItem(
                            "hodPermissionToConnectTimeout",
                            Common.Enums.SettingGroup.hod,
                            settings.hodPermissionToConnectTimeout);
                    svrSettings.HodLockWorkstationOnDefault =
                        new Entity.Web.BoolSettingItem(
                            "hodLockWorkstationOnDefault",
                            Common.Enums.SettingGroup.hod,
                            settings.hodLockWorkstationOnDefault == 0 ? false : true,
                            locale);

                    // JSON delivery mode
                    svrSettings.HodJsonDeliveryMode =
                        new Entity.Web.HODFileDeliveryModeSettingItem()
                        {
                            Name = "hodJsonDeliveryMode",
                            Group = Common.Enums.SettingGroup.hod,
                            Value = settings.hodJsonDeliveryMode
                        };

                    //extension tag for browser
                    svrSettings.HodExtensionTag =
                        new Entity.Web.HodExtensionTagSettingItem()
                        {
                            Name = "hodExtensionTag",
                            Group = Common.Enums.SettingGroup.hod,
                            Value = settings.hodExtensionTag
                        };
                    //host services
                    svrSettings.HodHostServicesEnabled =
                        new Entity.Web.HostServicesEnabledSettingItem()
                        {
                            Name = "hodHostServicesEnabled",
                            Group = Common.Enums.SettingGroup.hod,
                            Value = settings.hodHostServicesEnabled
                        };

                    // The custom profile comes from parsing the hodCustomProfile string with
                    // ProfileSettingItem.Parse, not from an SDK profile object.
                    svrSettings.HodCustomProfile =
                        new Entity.Web.ProfileSettingItem()
                        {
                            Name = "hodCustomProfile",
                            Group = Common.Enums.SettingGroup.hod,
                            Value = Entity.Web.ProfileSettingItem.Parse(
                                settings.hodCustomProfile)
                        };

                    // Builds the HOD profile list from a fresh enumeration. The entry whose
                    // profileKey is exactly "0" is replaced by the parsed custom profile, every
                    // other entry is translated normally, and gateway order is kept.
                    ProxySDKv10.IProxyUserModeProfiles profiles = settings.getUserModeProfiles();
                    Entity.Web.GatewayUserModeProfileCollection hodUserModeProfiles =
                        new Entity.Web.GatewayUserModeProfileCollection();

                    foreach (ProxySDKv10.IProxyUserModeProfile profile in profiles)
                    {
                        if (profile.profileKey.Equals("0"))
                        {
                            hodUserModeProfiles.Add(svrSettings.HodCustomProfile.Value);
                        }
                        else
                        {
                            hodUserModeProfiles.Add(TranslateProfile(profile));
                        }
                    }
                    svrSettings.HodUserModeProfiles = hodUserModeProfiles;
                    // Picks the first profile whose ProfileId equals hodUserModeProfile. When that
                    // entry is the substituted custom profile, the current item refers to the same
                    // parsed object held in HodCustomProfile.
                    Entity.Web.GatewayUserModeProfile currentProfile =
                    svrSettings.HodUserModeProfiles.Find(
                        (Entity.Web.GatewayUserModeProfile p) =>
                    {
                        return p.ProfileId.Equals(settings.hodUserModeProfile);
                    });

                    svrSettings.HodCurrentUserModeProfile =
                        new Entity.Web.ProfileSettingItem()
                        {
                            Name = "hodCurrentUserModeProfile",
                            Group = Common.Enums.SettingGroup.hod,
                            Value = currentProfile
                        };
                    // hodAdditionalGateways and hodContextMode are read through the
                    // IProxyGWSettings7 view cast at the top.
                    svrSettings.HodAdditionalGateways =
                        new Entity.Web.StringSettingItem(
                            "hodAdditionalGateways",
                            Common.Enums.SettingGroup.hod,
                            prxSetting.hodAdditionalGateways);
                    svrSettings.HodContextMode =
                        new Entity.Web.HodContextModeSettingItem()
                        {
                            Name = "hodContextMode",
                            Group = Common.Enums.SettingGroup.hod,
                            Value = prxSetting.hodContextMode
                        };
                }
            }
            catch (Exception ex)
            {
                // Same HRESULT logging and rethrow as the poll schedule methods; nothing is
                // returned on failure.
                int hr = System.Runtime.InteropServices.Marshal.GetHRForException(ex);

                PrxLog.WriteException(
                    new PrxException.ProxySDKException("Exception while reading setting(s) from gateway. ", ex, hr, GatewayHelper.GetProxyErrorInfo(hr)));

                // throw the exception
                throw ex;
            }
            return svrSettings;
        }

        /// <summary>
        /// Copies one SDK profile field by field. It serves the conference current profile, the
        /// conference list and every HOD list entry except key "0". profileKey becomes ProfileId,
        /// which the HOD lookup compares with hodUserModeProfile.
        /// </summary>
        private Entity.Web.GatewayUserModeProfile TranslateProfile(
            ProxySDKv10.IProxyUserModeProfile profile )
        {
            return new Entity.Web.GatewayUserModeProfile()
            {
                ProfileId = profile.profileKey,
                GatewayBandWidthLimit = profile.bandwidthLimit,
                BgPollingFrequency = profile.bgPollingFrequency,
                CaptureFrequency = profile.captureFrequency,
                Description = profile.description,
                FgPollingFrequency = profile.fgPollingFrequency,
                ImageType = profile.imageType,
                ImageQuality = profile.imageQuality
            };
        }

        /// <summary>
        /// Passes the certificate's raw data, with null as the second argument, to
        /// GenerateCertificateData. Callers must check that gatewayCertificate is not null first.
        /// </summary>
        private Entity.Web.GatewayStats GetCertificateData( ProxySDKv10.IProxyGWSettings settings )
        {
            return this.GenerateCertificateData(settings.gatewayCertificate.data, null);
        }

        private Entity.Web.GatewayProtocolDescriptor TranslateDescriptor(
            ProxySDKv10.IProxyProtocolDescriptor protocol,
            string allLocalIpAddresses,
            string locale)
        {
            // The Orig fields take the same gateway values as their working counterparts, so the
            // two sets start equal.
            Entity.Web.GatewayProtocolDescriptor retDesc = new Entity.Web.GatewayProtocolDescriptor()
            {
                BrowserLocale = locale,
                ActualPort = protocol.actualPort,
                FullAddress = protocol.fullAddress,
                IsEnabled = protocol.isEnabled == 0 ? false : true,
                Port = protocol.port,
                PrimaryAddress = protocol.primaryAddress,
                ProtocolName = protocol.protocolName,
                ServerAccessMode = protocol.serverAccessMode,
                ServerAccessModeOrig = protocol.serverAccessMode,
                ServerAccessModeHost = protocol.serverAccessModeHost,
                ServerAccessModeHostOrig = protocol.serverAccessModeHost,
                ServerRestrictionsList = protocol.serverRestrictions,
                ServerRestrictionsHostList = protocol.serverRestrictionsHost,
                ServerRestrictionsListOrig = protocol.serverRestrictions, // store away a copy so that we can later report these when updating causing a purge and only all allowed ports to be re-opened
                ServerRestrictionsHostListOrig = protocol.serverRestrictionsHost
            };

            // Restrictions are split on ServerAccessMode. For a granted mode they go to the
            // Granted property and Denied is null, for a denied mode the reverse, and for any
            // other mode both are null. The host lists are split on the same ServerAccessMode
            // value, not on ServerAccessModeHost.
            retDesc.ServerRestrictionsListGranted =
                (retDesc.ServerAccessMode == (int)Common.Enums.AccessMode.granted) ? protocol.serverRestrictions : null;
            retDesc.ServerRestrictionsListDenied =
                (retDesc.ServerAccessMode == (int)Common.Enums.AccessMode.denied) ? protocol.serverRestrictions : null;
            retDesc.ServerRestrictionsHostListGranted =
                (retDesc.ServerAccessMode == (int)Common.Enums.AccessMode.granted) ? protocol.serverRestrictionsHost : null;
            retDesc.ServerRestrictionsHostListDenied =
                (retDesc.ServerAccessMode == (int)Common.Enums.AccessMode.denied) ? protocol.serverRestrictionsHost : null;

            // startupPort is turned into text, while Port and ActualPort are copied as they are.
            retDesc.StartupPort = protocol.startupPort.ToString();
            retDesc.Status = protocol.status;
            retDesc.AddressBindingList = protocol.listenerAddressBindings;

            // The gateway-wide address string is attached to each descriptor, so every protocol
            // carries the same value.
            retDesc.AllLocalIpAddressesList = allLocalIpAddresses;

            return retDesc;
        }

        /// <summary>
        /// Address, key and protocol are read outside the local try, so their failures reach the
        /// caller's catch, which logs and rethrows.
        /// </summary>
        private Entity.Web.GatewayPollSchedule PopulatePollSchedule( ProxySDKv10.IProxyGWPollSchedule schedule, string locale )
        {
            Entity.Web.GatewayPollSchedule scheduleToReturn = new Entity.Web.GatewayPollSchedule();

            scheduleToReturn.Address = schedule.address;
            scheduleToReturn.Key = schedule.key;
            scheduleToReturn.Protocol = schedule.protocol;
            // Only the running state is guarded. If reading running or runningAddress throws, the
            // schedule is still returned with Running 0 and an empty RunningAddress. Because
            // Running is assigned first, a failure on runningAddress also resets an already read
            // Running to 0.
            try
            {
                scheduleToReturn.Running = schedule.running;
                scheduleToReturn.RunningAddress = schedule.runningAddress;
            }
            catch (Exception)
            {
                //just eat the exception
                scheduleToReturn.Running = 0;
                scheduleToReturn.RunningAddress = string.Empty;
            }
            scheduleToReturn.BrowserLocale = locale;

            // Copies the nested schedule the same way as the cleanup schedule in
            // TranslateSettings, except that no Editable flag is set here.
            ProxySDKv10.IProxyGWSchedule sched = schedule.schedule;
            scheduleToReturn.PollSchedule = new Entity.Web.GatewaySchedule()
            {
                Hours = sched.hours,
                Minutes = sched.minutes,
                DaysOfMonth = sched.daysofmonth,
                DaysOfWeek = sched.daysofweek,
                Months = sched.months,
                BrowserLocale = locale
            };

            return scheduleToReturn;
        }
        #endregion
    }
}
