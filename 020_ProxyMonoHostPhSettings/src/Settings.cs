/*
 * Holds the host's persistent settings as one process-wide object. It covers platform and mode
 * defaults, JSON load, save and merge, change notification, and a few derived read-only values
 * such as the evaluated station name and the local IP list. InitializePlatform must run before
 * InitializeMode, because the mode methods change the protocol list and the supported/locked
 * tables that only the platform methods create. Notifying setters take m_crit, store the value,
 * release the lock and call NotifySettingsChanged. That call raises SettingsChanged at once and
 * wakes a background watcher, which raises SettingsChangedOccasionally after 500 ms with no
 * further change. The loading flag keeps that watcher quiet while defaults or internal data are
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Proxy.Mono.Common.Host;
using Proxy.Mono.Host.Proper;
using Proxy.Mono.Transport.MsgServer;
using Proxy.Mono.Transport.PrxNetClient;
using Proxy.Mono.Transport.PrxNetClient.Asf;
using Proxy.Mono.Utility.PrxCom;
using Proxy.Mono.Utility.PrxConfig;
using Proxy.Mono.Utility.PrxLog;
using Proxy.Mono.Utility.PrxPlatformInfo;
using Debug = Proxy.Mono.Utility.PrxLog.Debug;

namespace Proxy.Mono.Host.PhSettings
{
    // This class is the singleton persistent settings object for the host.
    public class Settings : IHostSettings, IPersistJson, IDisposable
    {
        #region Events

        /// <summary>
        /// Raised synchronously on the caller's thread by NotifySettingsChanged, after the lock is
        /// released, for every notified change. This includes changes made while loading is set and
        /// IDs that the watcher filter ignores.
        /// </summary>
        public event OnSettingsChanged SettingsChanged;

        /// <summary>
        /// Raised by NotifySettingsChangedOccasionally, normally on the watcher task's thread. It
        /// carries the last ID recorded in m_nDispidLast rather than every ID, so a burst of
        /// changes produces one event.
        /// </summary>
        public event OnSettingsChanged SettingsChangedOccasionally;

        /// <summary>
        /// Handlers receive the SettingsID value cast to int, so they must cast it back to compare
        /// against named IDs.
        /// </summary>
        public delegate void OnSettingsChanged(int ID);

        #endregion Events

        #region Fields

        /// <summary>
        /// Backing field for the lazily created singleton; ResetInstance clears it so the next
        /// Instance access builds a fresh, uninitialized object.
        /// </summary>
        private static Settings instance;

        /// <summary>
        /// Lock shared by every notifying setter, the serializers and NotifySettingsChanged.
        /// Setters release it with Unlock before notifying, so the SettingsChanged handlers never
        /// run while it is held.
        /// </summary>
        private PrxCriticalSection m_crit;
        private bool m_EnableNotifications;
        private bool m_RequiresSave;

        /// <summary>
        /// Created by each platform initializer with a SettingsChanged subscription. ResetAll
        /// unsubscribes the old list before the initializer replaces it, so a discarded list stops
        /// forwarding changes.
        /// </summary>
        private GatewayConfigList m_GatewayConfigs;
        private ProtocolDescriptorList m_Protocols;
        /// <summary>
        /// The TCP descriptor inserted by each platform initializer. The mode initializers find it
        /// again by its name "TCP" when they walk the protocol list.
        /// </summary>
        private ProtocolDescriptor m_ProtocolTCP;
        private UserModeProfileList m_Profiles;
        /// <summary>
        /// Stores tags as a flat Record of alternating fields: field 0 is the first key, field 1
        /// its value, field 2 the next key, and so on. Every reader and writer in this class walks
        /// the fields in those pairs.
        /// </summary>
        private Record m_ExtensionTags;

        /// <summary>
        /// Kept as a Guid. WorkstationID formats it with braces on read and parses strings back
        /// into it on write.
        /// </summary>
        private Guid m_WorkstationID;
        private string m_StationName;

        private int m_HostCRC;

        /// <summary>
        /// Created on first use by the Log property rather than in the constructor.
        /// </summary>
        private InstanceLogger instanceLogger;

        /// <summary>
        /// Builds the InstanceLogger on first access, tagged with this object, and reuses it
        /// afterwards.
        /// </summary>
        private InstanceLogger Log
        {
            get
            {
                if (instanceLogger == null)
                    instanceLogger = new InstanceLogger(Debug.Log, this);
                return instanceLogger;
            }
        }

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Creates only the lock and clears the flags. The lists, the support tables and the
        /// strings stay null until InitializePlatform runs, so calls such as IsSettingSupported or
        /// AddGatewayConfig on a bare instance throw NullReferenceException.
        /// </summary>
        public Settings()
        {
            m_crit = new PrxCriticalSection();
            m_EnableNotifications = false;
            m_RequiresSave = false;
        }

        /// <summary>
        /// Runs the managed disposal path, which stops the watcher task if one was started.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Returns at once on a second call. The watcher is only stopped on the disposing path; the
        /// finalizer path just sets the flag, because by then the task and wait handles may already
        /// be collected.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            // SettingsWatcherTask is null until the first notification that is not suppressed, so
            // an object that never changed anything has nothing to stop.
            if (disposing && SettingsWatcherTask != null)
            {
                Log.WriteInfo((ulong)DebugFlag.DebugUnmanaged, "Settings.Dispose: Waiting for Watcher to exit...");
                // Wakes the watcher through its stop handle. Because WaitAny reports the lowest
                // signalled index, stop wins even if a change is signalled at the same moment.
                StopWatchingWaitHandle.Set();
                // Waits at most 30000 ms (30 s). The Boolean result is ignored, so disposal
                // finishes even if the watcher is still flushing its final notification.
                SettingsWatcherTask.Wait(30000);
                Log.WriteInfo((ulong)DebugFlag.DebugUnmanaged, "Settings.Dispose: ...all done!");
            }

            disposed = true;
        }

        /// <summary>
        /// Finalizer path: marks the object disposed without touching the watcher.
        /// </summary>
        ~Settings()
        {
            Dispose(false);
        }

        #endregion Constructors

        #region Init and deinit

        // suppresses change notifications while settings are being initialized or loaded
        private bool loading;

        /// <summary>
        /// Creates the object on first read with no locking around the null check. The new object
        /// still needs Init and InitializePlatform/InitializeMode before most members work.
        /// MergeSettings reads gateway configs and tags through this property, not through this.
        /// </summary>
        public static Settings Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Settings();
                }

                return instance;
            }
        }

        /// <summary>
        /// Only drops the static reference. The previous object is not disposed here, so its
        /// watcher task keeps running until something disposes it.
        /// </summary>
        public static void ResetInstance()
        {
            instance = null;
        }

        /// <summary>
        /// Passes the same directory to each static dataset. None of these calls reads or writes
        /// fields of this object.
        /// </summary>
        public void Init(DbDirectory directory)
        {
            // order not important
            SettingsDataset.Init(directory);
            ProtocolDataset.Init(directory);
            HostInfoForGatewayDataset.Init(directory);
            GatewayConfigDataset.Init(directory);
            UserModeProfileDataset.Init(directory);
            LicenseSummaryDataset.Init(directory);
            LicenseDataset.Init(directory);
        }

        #endregion Init and deinit

        #region Platform-specific settings

        #region Platform Settings Methods

        // call this to initialize all settings at once
        public void InitializePlatform(HostServerPlatform platform)
        {
            // Suppresses watcher wake-ups while defaults are assigned. The platform methods write
            // backing fields directly, so no setter notifications happen anyway.
            loading = true;

            // Writes the backing field because the ServerPlatform property setter has an empty
            // body; assigning through the property would change nothing.
            ServerPlatform_ = platform;
            // A platform value with no case leaves every field as it was. On a fresh object that
            // means null lists and tables; on ResetAll it means the previous values stay.
            switch (ServerPlatform)
            {
                case HostServerPlatform.Macintosh:
                    InitializeSettingsForOSX();
                    break;

                case HostServerPlatform.Windows:
                    InitializeSettingsForDOTNET();
                    break;

                case HostServerPlatform.IPhone:
                    InitializeSettingsForIOS();
                    break;

                case HostServerPlatform.Android:
                    InitializeSettingsForAndroid();
                    break;

                case HostServerPlatform.Linux:
                    InitializeSettingsForLinux();
                    break;
            }

            loading = false;
        }

        /// <summary>
        /// Must follow InitializePlatform: each mode method indexes m_IsSettingSupported and
        /// m_IsSettingLocked and enumerates m_Protocols, which only a platform method creates.
        /// </summary>
        public void InitializeMode(HostServerMode mode)
        {
            loading = true;

            // Written to the backing field for the same reason as the platform: the ServerMode
            // setter discards its value.
            ServerMode_ = mode;
            // HostOnDemand and DaFile share one set of defaults and Mobile has its own. Every
            // other mode value, including any added later, falls to the installed-host defaults.
            if (ServerMode == HostServerMode.HostOnDemand || ServerMode == HostServerMode.DaFile)
                InitializeSettingsForHostOnDemand();
            else if (ServerMode == HostServerMode.Mobile)
                InitializeSettingsForMobileHost();
            else
                InitializeSettingsForInstalledHost();

            loading = false;
        }

        // no change notification, so it can only safely be changed when the process is first created
        private HostServerPlatform ServerPlatform_;

        /// <summary>
        /// The private setter is deliberately empty, so ServerPlatform_ is changed only by
        /// InitializePlatform.
        /// </summary>
        public HostServerPlatform ServerPlatform
        {
            get => ServerPlatform_;
            private set { }
        }

        // no change notification, so it can only safely be changed when the process is first created
        private HostServerMode ServerMode_;

        /// <summary>
        /// As with ServerPlatform, only InitializeMode changes the value, through ServerMode_.
        /// </summary>
        public HostServerMode ServerMode
        {
            get => ServerMode_;
            private set { }
        }

        /// <summary>
        /// Initialize settings for Windows
        /// </summary>
        public void InitializeSettingsForDOTNET()
        {
            // Assigns every platform default straight to the backing fields, bypassing range
            // checks, lock and notification. The capability value is handed to License under 'C';
            // GetApplicationOptions later reads it back with CheckCapability('C') as the first
            // word of its mask. The four other platform methods repeat this body with small
            // differences.
            uint caps1_b = 8209u;

            License.Instance.SetCapability('C', caps1_b);

            // A template; StationNameEvaluated replaces %NAME% with the machine name.
            // InitializeMode later replaces it for installed hosts.
            m_StationName = "%NAME%";

            m_HostNotifications = 0; // HostNotificationOptions.None
            m_Permission = 0;
            m_GrantTime = 30;
            m_RequestTime = 90;

            // A new list is built on every call and subscribed to
            // m_GatewayConfigs_SettingsChanged, so child changes reach this object's
            // notifications.
            m_GatewayConfigs = new GatewayConfigList();
            m_GatewayConfigs.SettingsChanged += m_GatewayConfigs_SettingsChanged;

            m_Protocols = new ProtocolDescriptorList();
            m_ProtocolTCP = new ProtocolDescriptor("TCP");
            // Inserted with ordinal -1, the same ordinal AddGatewayConfig uses by default.
            m_Protocols.Insert(-1, m_ProtocolTCP);
            m_Protocols.SettingsChanged += m_Protocols_SettingsChanged;

            // The mode methods later disable every protocol except the one named "TCP" and adjust
            // its port and bindings.
            m_Profiles = new UserModeProfileList(true);
            m_Profiles.SettingsChanged += m_Profiles_SettingsChanged;

            // Set on the field, so the setter's check that UserModeProfiles.ByKey finds the key is
            // skipped here, and nothing is notified.
            m_CurrentProfileKey = "1";

            m_ExtensionTags = new Record();

            // Empty byte arrays with key 0 rather than null, so readers of Password, AdminPassword
            // and EmergencyPassword get an array.
            m_Password = new byte[0];
            m_PasswordKey = 0;

            m_AdminPassword = new byte[0];
            m_AdminPasswordKey = 0;
            m_AdminPasswordRequired = 0;

            m_EmergencyPassword = new byte[0];
            m_EmergencyPasswordKey = 0;

            m_BeepOnConnect = true;
            m_BeepEvery = 0;

            // Only 0 and 2 pass the IdleAppearance and ConnectAppearance setters; the default uses
            // 2.
            m_IdleAppearance = 2; // AppearanceMinimized
            m_ConnectAppearance = 2; // AppearanceMinimized

            m_Access = 0; // always
            // A zero-filled 42-byte table. The Access setter accepts 0 to 2, and 0 is the default.
            m_AccessTimes = new byte[42];

            m_KeySuppression = 2; // KeySuppressionOn
            m_ScreenBlanking = 2; // ScreenBlankingOn
            m_Reboot = false;
            m_LogoutOnDisconnect = false;
            m_LockWorkstation = false;
            m_Normalize = false;

            // GetApplicationOptions sets its 0x1 bit only when setting 15 is supported,
            // ManageVisualEffects is 1 and VisualEffects is nonzero. The support table below marks
            // 15 unsupported, so with these defaults the bit stays clear.
            m_VisualEffects = 0xff;
            m_ManageVisualEffects = 1;
            m_VisualEffectsDirty = false;

            m_AllowRemoteAdmin = false;
            m_ConfigByGateway = false;
            m_ConnectByGateway = false;
            m_AccessControlPanel = true;
            m_UseWindowsSecurity = false;
            m_SecurityProxy = "";
            // Taken from the platform info handler at initialization time. Later renames of the
            // machine are not reflected until ResetAll runs.
            m_Authority = Proxy.Mono.Utility.PrxPlatformInfo.Global.Handler.MachineName;
            m_UseEncryption = true;

            m_ConnectSound = "";
            m_DisconnectSound = "";
            m_PeriodicSound = "";

            m_PreferredCiphers = "";

            m_PreferUserMode = true;

            // kernel mode settings
            m_LockWorkstationOnDefault = true;
            m_AllowKernelMode = false;
            m_AttachAtStartup = false;
            m_CitrixDesktopOnly = false;
            m_KernelModeWaitTimeoutMS = 0;
            m_KernelModeRingBufferSizeKB = 0;

            // Both values are plain integers here; nothing in this class reads them apart from
            // their properties.
            m_ServicesEnabled = 8;
            m_ServicesAllowed = 8;

            // LAM panel settings
            m_SensitiveToLockScreen = true;
            m_ShowBugPanel = false;
            m_HostConsoleWatermark = 0;

            // get the unchanging ID
            m_WorkstationID = WorkstationConfig.Instance.WorkstationId;

            // pin panel settings
            m_HostPIN = WorkstationConfig.Instance.HostPIN;
            m_ShowPinPanel = false;

            // initialize #supported
            m_IsSettingSupported = new bool[68];
            // The support table has 68 slots used as IDs 1 to 67, with slot 0 left false. The
            // locked table created next has 61 slots, and IsSettingLocked() reports IDs 1 to 60.
            for (int i = 1; i <= 67; ++i)
                m_IsSettingSupported[i] = true;

            // initialize #locked
            m_IsSettingLocked = new bool[61];

            // host doesn't support
            m_IsSettingSupported[50] = false;
            // After this block, IDs such as 7, 11, 13, 16 and 17 remain supported, while 59
            // through 67 are all unsupported until a mode method re-enables 44, 64 or 65.
            m_IsSettingSupported[1] = false;
            m_IsSettingSupported[2] = false;
            m_IsSettingSupported[3] = false;
            m_IsSettingSupported[4] = false;
            m_IsSettingSupported[5] = false;
            m_IsSettingSupported[6] = false;
            m_IsSettingSupported[8] = false;
            m_IsSettingSupported[9] = false;
            m_IsSettingSupported[10] = false;
            m_IsSettingSupported[6] = false;
            m_IsSettingSupported[12] = false;
            m_IsSettingSupported[14] = false;
            m_IsSettingSupported[15] = false;
            m_IsSettingSupported[18] = false;
            m_IsSettingSupported[19] = false;
            m_IsSettingSupported[20] = false;
            m_IsSettingSupported[24] = false;
            m_IsSettingSupported[25] = false;
            m_IsSettingSupported[27] = false;
            m_IsSettingSupported[28] = false;
            m_IsSettingSupported[30] = false;
            m_IsSettingSupported[31] = false;
            m_IsSettingSupported[32] = false;
            m_IsSettingSupported[34] = false;
            m_IsSettingSupported[35] = false;
            m_IsSettingSupported[36] = false;
            m_IsSettingSupported[37] = false;
            m_IsSettingSupported[39] = false;
            m_IsSettingSupported[41] = false;
            m_IsSettingSupported[42] = false;
            m_IsSettingSupported[44] = false;
            m_IsSettingSupported[59] = false;
            m_IsSettingSupported[60] = false;
            m_IsSettingSupported[61] = false;
            m_IsSettingSupported[62] = false;
            m_IsSettingSupported[63] = false;
            m_IsSettingSupported[64] = false;
            m_IsSettingSupported[65] = false;
            m_IsSettingSupported[66] = false;
            m_IsSettingSupported[67] = false;

            // locked
            m_IsSettingLocked[17] = true;
            // Setting 34 ends up both locked and unsupported; the two tables are independent and
            // neither is checked against the other.
            m_IsSettingLocked[34] = true;
        }

        public void InitializeSettingsForOSX()
        {
            // Same defaults as the Windows method apart from the capability value, a station-name
            // template that adds %PIN% and %USER%, and profile 0 getting ImageType 1.
            uint caps1_b = 525085u;

            License.Instance.SetCapability('C', caps1_b);

            m_StationName = "%PIN% (%USER% on %NAME%)";

            m_HostNotifications = 0; // HostNotificationOptions.None
            m_Permission = 0;
            m_GrantTime = 30;
            m_RequestTime = 90;

            m_GatewayConfigs = new GatewayConfigList();
            m_GatewayConfigs.SettingsChanged += m_GatewayConfigs_SettingsChanged;

            m_Protocols = new ProtocolDescriptorList();
            m_ProtocolTCP = new ProtocolDescriptor("TCP");
            m_Protocols.Insert(-1, m_ProtocolTCP);
            m_Protocols.SettingsChanged += m_Protocols_SettingsChanged;

            m_Profiles = new UserModeProfileList(true);
            // Indexes profile 0 directly, so the list from UserModeProfileList(true) must already
            // contain an entry here or this throws.
            m_Profiles[0].ImageType = 1;
            m_Profiles.SettingsChanged += m_Profiles_SettingsChanged;

            m_CurrentProfileKey = "1";

            m_ExtensionTags = new Record();

            m_Password = new byte[0];
            m_PasswordKey = 0;

            m_AdminPassword = new byte[0];
            m_AdminPasswordKey = 0;
            m_AdminPasswordRequired = 0;

            m_EmergencyPassword = new byte[0];
            m_EmergencyPasswordKey = 0;

            m_BeepOnConnect = true;
            m_BeepEvery = 0;

            m_IdleAppearance = 2; // AppearanceMinimized
            m_ConnectAppearance = 2; // AppearanceMinimized

            m_Access = 0; // always
            m_AccessTimes = new byte[42];

            m_KeySuppression = 2; // KeySuppressionOn
            m_ScreenBlanking = 2; // ScreenBlankingOn
            m_Reboot = false;
            m_LogoutOnDisconnect = false;
            m_LockWorkstation = false;
            m_Normalize = false;

            m_VisualEffects = 0xff;
            m_ManageVisualEffects = 1;
            m_VisualEffectsDirty = false;

            m_AllowRemoteAdmin = false;
            m_ConfigByGateway = false;
            m_ConnectByGateway = false;
            m_AccessControlPanel = true;
            m_UseWindowsSecurity = false;
            m_SecurityProxy = "";
            m_Authority = Proxy.Mono.Utility.PrxPlatformInfo.Global.Handler.MachineName;
            m_UseEncryption = true;

            m_ConnectSound = "";
            m_DisconnectSound = "";
            m_PeriodicSound = "";

            m_PreferredCiphers = "";

            m_PreferUserMode = true;

            // kernel mode settings
            m_LockWorkstationOnDefault = true;
            m_AllowKernelMode = false;
            m_AttachAtStartup = false;
            m_CitrixDesktopOnly = false;
            m_KernelModeWaitTimeoutMS = 0;
            m_KernelModeRingBufferSizeKB = 0;

            m_ServicesEnabled = 8;
            m_ServicesAllowed = 8;

            // LAM panel settings
            m_SensitiveToLockScreen = true;
            m_ShowBugPanel = false;
            m_HostConsoleWatermark = 0;

            // get the unchanging ID
            m_WorkstationID = WorkstationConfig.Instance.WorkstationId;

            // pin panel settings
            m_HostPIN = WorkstationConfig.Instance.HostPIN;
            m_ShowPinPanel = false;

            // initialize #supported
            m_IsSettingSupported = new bool[68];
            for (int i = 1; i <= 67; ++i)
                m_IsSettingSupported[i] = true;

            // initialize #locked
            m_IsSettingLocked = new bool[61];

            // host doesn't support
            m_IsSettingSupported[50] = false;
            m_IsSettingSupported[1] = false;
            m_IsSettingSupported[2] = false;
            m_IsSettingSupported[3] = false;
            m_IsSettingSupported[4] = false;
            m_IsSettingSupported[5] = false;
            m_IsSettingSupported[6] = false;
            m_IsSettingSupported[8] = false;
            m_IsSettingSupported[9] = false;
            m_IsSettingSupported[10] = false;
            m_IsSettingSupported[6] = false;
            m_IsSettingSupported[12] = false;
            m_IsSettingSupported[14] = false;
            m_IsSettingSupported[15] = false;
            m_IsSettingSupported[18] = false;
            m_IsSettingSupported[19] = false;
            m_IsSettingSupported[20] = false;
            m_IsSettingSupported[24] = false;
            m_IsSettingSupported[25] = false;
            m_IsSettingSupported[27] = false;
            m_IsSettingSupported[28] = false;
            m_IsSettingSupported[30] = false;
            m_IsSettingSupported[31] = false;
            m_IsSettingSupported[32] = false;
            m_IsSettingSupported[34] = false;
            m_IsSettingSupported[35] = false;
            m_IsSettingSupported[36] = false;
            m_IsSettingSupported[37] = false;
            m_IsSettingSupported[39] = false;
            m_IsSettingSupported[41] = false;
            m_IsSettingSupported[42] = false;
            m_IsSettingSupported[44] = false;
            m_IsSettingSupported[59] = false;
            m_IsSettingSupported[60] = false;
            m_IsSettingSupported[61] = false;
            m_IsSettingSupported[62] = false;
            m_IsSettingSupported[63] = false;
            m_IsSettingSupported[64] = false;
            m_IsSettingSupported[65] = false;
            m_IsSettingSupported[66] = false;
            m_IsSettingSupported[67] = false;

            // locked
            m_IsSettingLocked[17] = true;
            m_IsSettingLocked[34] = true;
        }

        public void InitializeSettingsForLinux()
        {
            // Identical to the macOS method apart from the capability value passed to License.
            uint caps1_b = 524305u;

            License.Instance.SetCapability('C', caps1_b);

            m_StationName = "%PIN% (%USER% on %NAME%)";

            m_HostNotifications = 0; // HostNotificationOptions.None
            m_Permission = 0;
            m_GrantTime = 30;
            m_RequestTime = 90;

            m_GatewayConfigs = new GatewayConfigList();
            m_GatewayConfigs.SettingsChanged += m_GatewayConfigs_SettingsChanged;

            m_Protocols = new ProtocolDescriptorList();
            m_ProtocolTCP = new ProtocolDescriptor("TCP");
            m_Protocols.Insert(-1, m_ProtocolTCP);
            m_Protocols.SettingsChanged += m_Protocols_SettingsChanged;

            m_Profiles = new UserModeProfileList(true);
            m_Profiles[0].ImageType = 1;
            m_Profiles.SettingsChanged += m_Profiles_SettingsChanged;

            m_CurrentProfileKey = "1";

            m_ExtensionTags = new Record();

            m_Password = new byte[0];
            m_PasswordKey = 0;

            m_AdminPassword = new byte[0];
            m_AdminPasswordKey = 0;
            m_AdminPasswordRequired = 0;

            m_EmergencyPassword = new byte[0];
            m_EmergencyPasswordKey = 0;

            m_BeepOnConnect = true;
            m_BeepEvery = 0;

            m_IdleAppearance = 2; // AppearanceMinimized
            m_ConnectAppearance = 2; // AppearanceMinimized

            m_Access = 0; // always
            m_AccessTimes = new byte[42];

            m_KeySuppression = 2; // KeySuppressionOn
            m_ScreenBlanking = 2; // ScreenBlankingOn
            m_Reboot = false;
            m_LogoutOnDisconnect = false;
            m_LockWorkstation = false;
            m_Normalize = false;

            m_VisualEffects = 0xff;
            m_ManageVisualEffects = 1;
            m_VisualEffectsDirty = false;

            m_AllowRemoteAdmin = false;
            m_ConfigByGateway = false;
            m_ConnectByGateway = false;
            m_AccessControlPanel = true;
            m_UseWindowsSecurity = false;
            m_SecurityProxy = "";
            m_Authority = Proxy.Mono.Utility.PrxPlatformInfo.Global.Handler.MachineName;
            m_UseEncryption = true;

            m_ConnectSound = "";
            m_DisconnectSound = "";
            m_PeriodicSound = "";

            m_PreferredCiphers = "";

            m_PreferUserMode = true;

            // kernel mode settings
            m_LockWorkstationOnDefault = true;
            m_AllowKernelMode = false;
            m_AttachAtStartup = false;
            m_CitrixDesktopOnly = false;
            m_KernelModeWaitTimeoutMS = 0;
            m_KernelModeRingBufferSizeKB = 0;

            m_ServicesEnabled = 8;
            m_ServicesAllowed = 8;

            // LAM panel settings
            m_SensitiveToLockScreen = true;
            m_ShowBugPanel = false;
            m_HostConsoleWatermark = 0;

            // get the unchanging ID
            m_WorkstationID = WorkstationConfig.Instance.WorkstationId;

            // pin panel settings
            m_HostPIN = WorkstationConfig.Instance.HostPIN;
            m_ShowPinPanel = false;

            // initialize #supported
            m_IsSettingSupported = new bool[68];
            for (int i = 1; i <= 67; ++i)
                m_IsSettingSupported[i] = true;

            // initialize #locked
            m_IsSettingLocked = new bool[61];

            // host doesn't support
            m_IsSettingSupported[50] = false;
            m_IsSettingSupported[1] = false;
            m_IsSettingSupported[2] = false;
            m_IsSettingSupported[3] = false;
            m_IsSettingSupported[4] = false;
            m_IsSettingSupported[5] = false;
            m_IsSettingSupported[6] = false;
            m_IsSettingSupported[8] = false;
            m_IsSettingSupported[9] = false;
            m_IsSettingSupported[10] = false;
            m_IsSettingSupported[6] = false;
            m_IsSettingSupported[12] = false;
            m_IsSettingSupported[14] = false;
            m_IsSettingSupported[15] = false;
            m_IsSettingSupported[18] = false;
            m_IsSettingSupported[19] = false;
            m_IsSettingSupported[20] = false;
            m_IsSettingSupported[24] = false;
            m_IsSettingSupported[25] = false;
            m_IsSettingSupported[27] = false;
            m_IsSettingSupported[28] = false;
            m_IsSettingSupported[30] = false;
            m_IsSettingSupported[31] = false;
            m_IsSettingSupported[32] = false;
            m_IsSettingSupported[34] = false;
            m_IsSettingSupported[35] = false;
            m_IsSettingSupported[36] = false;
            m_IsSettingSupported[37] = false;
            m_IsSettingSupported[39] = false;
            m_IsSettingSupported[41] = false;
            m_IsSettingSupported[42] = false;
            m_IsSettingSupported[44] = false;
            m_IsSettingSupported[59] = false;
            m_IsSettingSupported[60] = false;
            m_IsSettingSupported[61] = false;
            m_IsSettingSupported[62] = false;
            m_IsSettingSupported[63] = false;
            m_IsSettingSupported[64] = false;
            m_IsSettingSupported[65] = false;
            m_IsSettingSupported[66] = false;
            m_IsSettingSupported[67] = false;

            // locked
            m_IsSettingLocked[17] = true;
            m_IsSettingLocked[34] = true;
        }

        /// <summary>
        /// Initializes the settings with Android defaults.
        /// </summary>
        public void InitializeSettingsForAndroid()
        {
            // Same as the Windows method apart from the "%PIN% (%NAME%)" station template and the
            // support table. Here ID 64 is not cleared, so it stays supported even before
            // InitializeMode runs.
            var caps1_b = 8209u;

            License.Instance.SetCapability('C', caps1_b);

            m_StationName = "%PIN% (%NAME%)";
            m_HostNotifications = 0;
            m_Permission = 0;
            m_GrantTime = 30;
            m_RequestTime = 90;

            m_GatewayConfigs = new GatewayConfigList();
            m_GatewayConfigs.SettingsChanged += m_GatewayConfigs_SettingsChanged;

            m_Protocols = new ProtocolDescriptorList();
            m_ProtocolTCP = new ProtocolDescriptor("TCP");
            m_Protocols.Insert(-1, m_ProtocolTCP);
            m_Protocols.SettingsChanged += m_Protocols_SettingsChanged;

            m_Profiles = new UserModeProfileList(true);
            m_Profiles.SettingsChanged += m_Profiles_SettingsChanged;

            m_CurrentProfileKey = "1";

            m_ExtensionTags = new Record();

            m_Password = new byte[0];
            m_PasswordKey = 0;

            m_AdminPassword = new byte[0];
            m_AdminPasswordKey = 0;
            m_AdminPasswordRequired = 0;

            m_EmergencyPassword = new byte[0];
            m_EmergencyPasswordKey = 0;

            m_BeepOnConnect = true;
            m_BeepEvery = 0;

            m_IdleAppearance = 2; // AppearanceMinimized
            m_ConnectAppearance = 2; // AppearanceMinimized

            m_Access = 0; // always
            m_AccessTimes = new byte[42];

            m_KeySuppression = 2; // KeySuppressionOn
            m_ScreenBlanking = 2; // ScreenBlankingOn
            m_Reboot = false;
            m_LogoutOnDisconnect = false;
            m_LockWorkstation = false;
            m_Normalize = false;

            m_VisualEffects = 0xff;
            m_ManageVisualEffects = 1;
            m_VisualEffectsDirty = false;

            m_AllowRemoteAdmin = false;
            m_ConfigByGateway = false;
            m_ConnectByGateway = false;
            m_AccessControlPanel = true;
            m_UseWindowsSecurity = false;
            m_SecurityProxy = "";
            m_Authority = Proxy.Mono.Utility.PrxPlatformInfo.Global.Handler.MachineName;
            m_UseEncryption = true;

            m_ConnectSound = "";
            m_DisconnectSound = "";
            m_PeriodicSound = "";

            m_PreferredCiphers = "";

            m_PreferUserMode = true;

            // kernel mode settings
            m_LockWorkstationOnDefault = true;
            m_AllowKernelMode = false;
            m_AttachAtStartup = false;
            m_CitrixDesktopOnly = false;
            m_KernelModeWaitTimeoutMS = 0;
            m_KernelModeRingBufferSizeKB = 0;

            m_ServicesEnabled = 8;
            m_ServicesAllowed = 8;

            // LAM panel settings
            m_SensitiveToLockScreen = true;
            m_ShowBugPanel = false;
            m_HostConsoleWatermark = 0;

            // get the unchanging ID
            m_WorkstationID = WorkstationConfig.Instance.WorkstationId;

            // pin panel settings
            m_HostPIN = WorkstationConfig.Instance.HostPIN;
            m_ShowPinPanel = false;

            // initialize #supported
            m_IsSettingSupported = new bool[68];
            for (int i = 1; i <= 67; ++i)
                m_IsSettingSupported[i] = true;

            // initialize #locked
            m_IsSettingLocked = new bool[61];

            // host doesn't support
            m_IsSettingSupported[50] = false;
            m_IsSettingSupported[1] = false;
            m_IsSettingSupported[2] = false;
            m_IsSettingSupported[3] = false;
            m_IsSettingSupported[4] = false;
            m_IsSettingSupported[5] = false;
            m_IsSettingSupported[6] = false;
            m_IsSettingSupported[8] = false;
            m_IsSettingSupported[9] = false;
            m_IsSettingSupported[10] = false;
            m_IsSettingSupported[6] = false;
            m_IsSettingSupported[12] = false;
            m_IsSettingSupported[14] = false;
            m_IsSettingSupported[15] = false;
            m_IsSettingSupported[18] = false;
            m_IsSettingSupported[19] = false;
            m_IsSettingSupported[20] = false;
            m_IsSettingSupported[24] = false;
            m_IsSettingSupported[25] = false;
            m_IsSettingSupported[27] = false;
            m_IsSettingSupported[28] = false;
            m_IsSettingSupported[30] = false;
            m_IsSettingSupported[31] = false;
            m_IsSettingSupported[32] = false;
            m_IsSettingSupported[34] = false;
            m_IsSettingSupported[35] = false;
            m_IsSettingSupported[36] = false;
            m_IsSettingSupported[37] = false;
            m_IsSettingSupported[39] = false;
            m_IsSettingSupported[41] = false;
            m_IsSettingSupported[42] = false;
            m_IsSettingSupported[44] = false;
            m_IsSettingSupported[59] = false;
            m_IsSettingSupported[60] = false;
            m_IsSettingSupported[61] = false;
            m_IsSettingSupported[62] = false;
            m_IsSettingSupported[63] = false;
            // Index 64 is absent from this list, unlike the desktop platforms, so it keeps the
            // true value from the loop above.
            m_IsSettingSupported[65] = false;
            m_IsSettingSupported[66] = false;
            m_IsSettingSupported[67] = false;

            // locked
            m_IsSettingLocked[17] = true;
            m_IsSettingLocked[34] = true;
        }

        /// <summary>
        /// Sets the initial values for iOS. These are basically the same as for Android.
        /// </summary>
        public void InitializeSettingsForIOS()
        {
            // Body matches InitializeSettingsForAndroid line for line, including the capability
            // value and leaving ID 64 supported.
            var caps1_b = 8209u;

            License.Instance.SetCapability('C', caps1_b);

            m_StationName = "%PIN% (%NAME%)";
            m_HostNotifications = 0;
            m_Permission = 0;
            m_GrantTime = 30;
            m_RequestTime = 90;

            m_GatewayConfigs = new GatewayConfigList();
            m_GatewayConfigs.SettingsChanged += m_GatewayConfigs_SettingsChanged;

            m_Protocols = new ProtocolDescriptorList();
            m_ProtocolTCP = new ProtocolDescriptor("TCP");
            m_Protocols.Insert(-1, m_ProtocolTCP);
            m_Protocols.SettingsChanged += m_Protocols_SettingsChanged;

            m_Profiles = new UserModeProfileList(true);
            m_Profiles.SettingsChanged += m_Profiles_SettingsChanged;

            m_CurrentProfileKey = "1";

            m_ExtensionTags = new Record();

            m_Password = new byte[0];
            m_PasswordKey = 0;

            m_AdminPassword = new byte[0];
            m_AdminPasswordKey = 0;
            m_AdminPasswordRequired = 0;

            m_EmergencyPassword = new byte[0];
            m_EmergencyPasswordKey = 0;

            m_BeepOnConnect = true;
            m_BeepEvery = 0;

            m_IdleAppearance = 2; // AppearanceMinimized
            m_ConnectAppearance = 2; // AppearanceMinimized

            m_Access = 0; // always
            m_AccessTimes = new byte[42];

            m_KeySuppression = 2; // KeySuppressionOn
            m_ScreenBlanking = 2; // ScreenBlankingOn
            m_Reboot = false;
            m_LogoutOnDisconnect = false;
            m_LockWorkstation = false;
            m_Normalize = false;

            m_VisualEffects = 0xff;
            m_ManageVisualEffects = 1;
            m_VisualEffectsDirty = false;

            m_AllowRemoteAdmin = false;
            m_ConfigByGateway = false;
            m_ConnectByGateway = false;
            m_AccessControlPanel = true;
            m_UseWindowsSecurity = false;
            m_SecurityProxy = "";
            m_Authority = Proxy.Mono.Utility.PrxPlatformInfo.Global.Handler.MachineName;
            m_UseEncryption = true;

            m_ConnectSound = "";
            m_DisconnectSound = "";
            m_PeriodicSound = "";

            m_PreferredCiphers = "";

            m_PreferUserMode = true;

            // kernel mode settings
            m_LockWorkstationOnDefault = true;
            m_AllowKernelMode = false;
            m_AttachAtStartup = false;
            m_CitrixDesktopOnly = false;
            m_KernelModeWaitTimeoutMS = 0;
            m_KernelModeRingBufferSizeKB = 0;

            m_ServicesEnabled = 8;
            m_ServicesAllowed = 8;

            // LAM panel settings
            m_SensitiveToLockScreen = true;
            m_ShowBugPanel = false;
            m_HostConsoleWatermark = 0;

            // get the unchanging ID
            m_WorkstationID = WorkstationConfig.Instance.WorkstationId;

            // pin panel settings
            m_HostPIN = WorkstationConfig.Instance.HostPIN;
            m_ShowPinPanel = false;

            // initialize #supported
            m_IsSettingSupported = new bool[68];
            for (int i = 1; i <= 67; ++i)
                m_IsSettingSupported[i] = true;

            // initialize #locked
            m_IsSettingLocked = new bool[61];

            // host doesn't support
            m_IsSettingSupported[50] = false;
            m_IsSettingSupported[1] = false;
            m_IsSettingSupported[2] = false;
            m_IsSettingSupported[3] = false;
            m_IsSettingSupported[4] = false;
            m_IsSettingSupported[5] = false;
            m_IsSettingSupported[6] = false;
            m_IsSettingSupported[8] = false;
            m_IsSettingSupported[9] = false;
            m_IsSettingSupported[10] = false;
            m_IsSettingSupported[6] = false;
            m_IsSettingSupported[12] = false;
            m_IsSettingSupported[14] = false;
            m_IsSettingSupported[15] = false;
            m_IsSettingSupported[18] = false;
            m_IsSettingSupported[19] = false;
            m_IsSettingSupported[20] = false;
            m_IsSettingSupported[24] = false;
            m_IsSettingSupported[25] = false;
            m_IsSettingSupported[27] = false;
            m_IsSettingSupported[28] = false;
            m_IsSettingSupported[30] = false;
            m_IsSettingSupported[31] = false;
            m_IsSettingSupported[32] = false;
            m_IsSettingSupported[34] = false;
            m_IsSettingSupported[35] = false;
            m_IsSettingSupported[36] = false;
            m_IsSettingSupported[37] = false;
            m_IsSettingSupported[39] = false;
            m_IsSettingSupported[41] = false;
            m_IsSettingSupported[42] = false;
            m_IsSettingSupported[44] = false;
            m_IsSettingSupported[59] = false;
            m_IsSettingSupported[60] = false;
            m_IsSettingSupported[61] = false;
            m_IsSettingSupported[62] = false;
            m_IsSettingSupported[63] = false;
            // As on Android, 64 is skipped here and remains supported.
            m_IsSettingSupported[65] = false;
            m_IsSettingSupported[66] = false;
            m_IsSettingSupported[67] = false;

            // locked
            m_IsSettingLocked[17] = true;
            m_IsSettingLocked[34] = true;
        }

        /// <summary>
        /// Applies installed-host overrides on top of the platform defaults. It re-enables 64 and
        /// 65, limits the listener to local loopback, turns on gateway connection and remote admin,
        /// and additionally locks 19 and 56. HostNotifications keeps the platform value 0.
        /// </summary>
        public void InitializeSettingsForInstalledHost()
        {
            m_StationName = "%NAME% (%USER%)";

            // Both values were cleared by the platform method, so the order platform-then-mode is
            // what makes them end up true.
            m_IsSettingSupported[64] = true;
            m_IsSettingSupported[65] = true;

            // Walks the array returned by CopyToArray and changes each descriptor in place, so the
            // live list is not enumerated while descriptors are edited.
            foreach (ProtocolDescriptor pd in m_Protocols.CopyToArray())
                if (pd.Name != "TCP")
                    pd.IsEnabled = false;
                else
                {
                    pd.Port = 0; // port 0 - OS will choose an unused port
                    // A comma-separated pair of IPv4 and IPv6 loopback addresses, so the TCP
                    // listener only accepts connections from the same machine.
                    pd.ListenerAddressBindings = "127.0.0.1,::1";
                }

            m_ConnectByGateway = true;
            m_AllowRemoteAdmin = true;
            m_ShowBugPanel = false;
            m_ShowPinPanel = false;

            // locked
            m_IsSettingLocked[19] = true;
            // 17 and 34 were already locked by the platform method; setting them again has no
            // effect, while 19 and 56 are new.
            m_IsSettingLocked[17] = true;
            m_IsSettingLocked[34] = true;
            m_IsSettingLocked[56] = true;
        }

        /// <summary>
        /// Host-on-demand and DaFile defaults: they enable 44, 64 and 65, set HostNotifications to
        /// 1 and show both the bug and PIN panels. TCP listens on fixed port 65535 on loopback
        /// only, and remote admin is off.
        /// </summary>
        public void InitializeSettingsForHostOnDemand()
        {
            m_IsSettingSupported[44] = true;
            m_IsSettingSupported[64] = true;
            m_IsSettingSupported[65] = true;

            // Assigned to the field, so no STATION or HOST_NOTIFICATIONS notification fires;
            // loading is also still true here.
            m_HostNotifications = 1;

            foreach (ProtocolDescriptor pd in m_Protocols.CopyToArray())
                if (pd.Name != "TCP")
                    pd.IsEnabled = false;
                else
                {
                    // A fixed port, unlike the installed host's 0, which lets the operating system
                    // pick.
                    pd.Port = 65535;
                    pd.ListenerAddressBindings = "127.0.0.1,::1";
                }

            m_ConnectByGateway = true;
            m_AllowRemoteAdmin = false;
            m_ShowBugPanel = true;
            m_ShowPinPanel = true;

            // locked
            m_IsSettingLocked[19] = true;
            m_IsSettingLocked[17] = true;
            m_IsSettingLocked[34] = true;
            m_IsSettingLocked[56] = true;
        }

        /// <summary>
        /// Mobile defaults: only 64 is re-enabled and both panels stay hidden. Otherwise it matches
        /// host-on-demand's loopback TCP on port 65535 with remote admin off.
        /// </summary>
        public void InitializeSettingsForMobileHost()
        {
            // 64 may already be true on Android and iOS; on the desktop platforms this is what
            // turns it on.
            m_IsSettingSupported[64] = true;

            foreach (ProtocolDescriptor pd in m_Protocols.CopyToArray())
                if (pd.Name != "TCP")
                    pd.IsEnabled = false;
                else
                {
                    pd.Port = 65535;
                    pd.ListenerAddressBindings = "127.0.0.1,::1";
                }

            m_ConnectByGateway = true;
            m_AllowRemoteAdmin = false;
            m_ShowBugPanel = false;
            m_ShowPinPanel = false;

            // locked
            m_IsSettingLocked[19] = true;
            m_IsSettingLocked[17] = true;
            m_IsSettingLocked[34] = true;
            m_IsSettingLocked[56] = true;
        }

        /// <summary>
        /// Replaces gateway configs (when present) and common fields from json, then returns this
        /// for chaining. A root that is not a JSON object throws.
        /// </summary>
        public Settings LoadSettings(string json)
        {
            Deserialize(json);

            return this;
        }

        /// <summary>
        /// Merges json into the current settings instead of replacing them. Gateway configs and
        /// extension tags are read from and written to Instance, while DeserializeCommon and the
        /// station name restore act on this object; the two coincide when called on the singleton.
        /// The removeOldGatewayConfigs flag decides whether root configs absent from json are
        /// deleted.
        /// </summary>
        public Settings MergeSettings(string json, bool overwrite, bool removeOldGatewayConfigs = false)
        {
            JsonValue jv = JsonValue.Parse(json);
            // Rejects anything but a JSON object before taking the lock, so nothing is modified on
            // this failure.
            if (jv == null || jv.JsonType != JsonType.Object)
                throw new Exception("Settings.MergeSettings: No root object.");

            // The snapshot built next holds keys of configs whose SettingsContext is "" or "Root"
            // only. Each incoming duplicate removes its match, so the set ends up with the configs
            // the new json did not mention.
            using (new SimpleLock(ref m_crit))
            {
                // what old gateway configs exist?
                HashSet<string> oldGatewayConfigs = new HashSet<string>(Instance.GatewayConfigs
                    .FindAll(g => g.SettingsContext == "" || g.SettingsContext == "Root")
                    .Select(g => g.Key)
                );

                // jo is the parsed tree, and keys removed from it below only affect this merge,
                // not the caller's string.
                JsonObject jo = (JsonObject) jv;

                // process gateway configs
                if (jo.ContainsKey("gatewayConfigs"))
                {
                    // Parsed into a throwaway list so the entries can be validated and compared
                    // before any reach the live list.
                    GatewayConfigList gatewayConfigs = new GatewayConfigList();
                    {
                        JsonValue jvGC = jo["gatewayConfigs"];
                        if (jvGC != null && jvGC.JsonType == JsonType.Array)
                            gatewayConfigs.Deserialize((JsonArray) jvGC);
                    }

                    // Removed from jo once parsed; DeserializeCommon later sees only the remaining
                    // keys.
                    jo.Remove("gatewayConfigs");

                    foreach (GatewayConfig cfg in gatewayConfigs)
                    {
                        // An entry needs a non-empty key, protocol and station specifier. Failing
                        // entries are logged and skipped, and a skipped entry does not protect any
                        // old config from deletion.
                        if (cfg.Key == null || cfg.Key.Length == 0
                            || cfg.Protocol == null || cfg.Protocol.Length == 0
                            || cfg.StationSpecifier == null || cfg.StationSpecifier.Length == 0)
                        {
                            Log.WriteInfo((ulong) DebugFlag.DebugClient, "Settings.MergeSettings: NOT Adding mal-formed GatewayConfig: {0}|{1}", cfg.StationSpecifier, cfg.ProtocolForSerialization);
                            continue;
                        }

                        // skip duplicates
                        GatewayConfig dupe = Instance.GatewayConfigs
                            .Find(g => {
                                // A duplicate is a root-context config with the same station
                                // specifier and serialized protocol, compared without case. For
                                // example, an existing "ABC|tcp" matches an incoming "abc|TCP",
                                // and the existing entry is kept as is.
                                if (g.SettingsContext == "" || g.SettingsContext == "Root")
                                    if (Proxy.Mono.Utility.StringExtensions.EqualsNoCase(g.StationSpecifier, cfg.StationSpecifier))
                                        if (Proxy.Mono.Utility.StringExtensions.EqualsNoCase(g.ProtocolForSerialization, cfg.ProtocolForSerialization))
                                            return true;

                                return false;
                            });
                        if (dupe != null)
                        {
                            Log.WriteInfo((ulong) DebugFlag.DebugClient, "Settings.MergeSettings: Ignoring duplicate GatewayConfig: {0}|{1}", cfg.StationSpecifier, cfg.ProtocolForSerialization);

                            // keep the existing identical config
                            oldGatewayConfigs.Remove(dupe.Key);
                            // The existing config keeps its own key; the incoming key for that
                            // entry is discarded.
                            continue;
                        }

                        Log.WriteInfo((ulong) DebugFlag.DebugClient, "Settings.MergeSettings: Adding GatewayConfig: {0}|{1}, and forcing controlmodeAlways", cfg.StationSpecifier, cfg.ProtocolForSerialization);
                        // Every accepted entry is added in the "Root" context with control mode 1
                        // at the default ordinal, whatever its own context or control mode was.
                        // Only protocol, port, station specifier and key are taken from the
                        // incoming entry.
                        GatewayConfig gcfg = Instance.AddGatewayConfig("Root", cfg.Protocol, cfg.Port, cfg.StationSpecifier, 1);
                        // Overwrites the key that the new GatewayConfig was built with, so the key
                        // from the json is what the list keeps.
                        gcfg.Key = cfg.Key;
                    }
                }

                // delete old gateway configs
                if (removeOldGatewayConfigs)
                {
                    // Deletes by key every root config that neither matched an incoming entry nor
                    // was newly added. Configs in other contexts are never in the set, so they
                    // survive.
                    foreach (string key in oldGatewayConfigs)
                    {
                        Log.WriteInfo((ulong) DebugFlag.DebugClient, "Settings.MergeSettings: Removing old GatewayConfig: {0}", key);
                        Instance.GatewayConfigs.Delete(key);
                    }
                }

                // Tags are merged here and then removed from jo, because DeserializeCommon would
                // otherwise replace the whole tag set with only the incoming tags.
                if (jo.ContainsKey("extensiontags"))
                {
                    // get the new tags, but don't apply them yet
                    JsonArray jat = null;
                    {
                        JsonValue jv2 = jo["extensiontags"];
                        if (jv2 != null && jv2.JsonType == JsonType.Array)
                            jat = (JsonArray) jv2;
                    }

                    jo.Remove("extensiontags");

                    // Merges into a dictionary built from the current tags. For example, current
                    // {A:1, B:2} plus incoming [{Key:B, Value:3}, {Key:C, Value:4}] gives {A:1,
                    // B:3, C:4}; tags missing from the input are kept.
                    if (jat != null)
                    {
                        // merge the current with the new

                        // make current into a Dictionary so it's easy to modify
                        Dictionary<string, string> d = Instance.ExtensionTagsAsDictionary;

                        // merge new into current
                        foreach (JsonValue jv2 in jat)
                        {
                            // Missing Key or Value members read as empty strings. An array element
                            // that is not a JSON object makes the cast throw an
                            // InvalidCastException midway through the merge.
                            string key = JsonObjectHelper.GetJsonString((JsonObject) jv2, "Key", "");
                            string value = JsonObjectHelper.GetJsonString((JsonObject) jv2, "Value", "");
                            if (d.ContainsKey(key))
                                Log.WriteInfo((ulong) DebugFlag.DebugClient, "Settings.MergeSettings: Overwriting value of tag {0}: {1} => {2}", key, d[key], value);
                            else
                                Log.WriteInfo((ulong) DebugFlag.DebugClient, "Settings.MergeSettings: Adding extension tag: {0}|{1}", key, value);
                            // The indexer both adds new keys and overwrites existing ones, so an
                            // incoming tag repeated in the array ends with its last value.
                            d[key] = value;
                        }

                        // re-assign back to current
                        Instance.ExtensionTagsAsDictionary = d;
                    }
                }

                // save some stuff if we don't want to overwrite the current values
                string stationName = StationName;
                // StationName and HostNotifications are saved so they can be put back when
                // overwrite is false. All other common fields in jo, such as permission or grant
                // time, are applied regardless.
                int notifications = HostNotifications;
                // Runs with the gatewayConfigs and extensiontags keys already removed, so it only
                // sees the remaining common keys.
                DeserializeCommon(jo);
                // The restore goes through the setters, so a changed value notifies twice. For
                // example, current "X" with "Y" in json: DeserializeCommon notifies for "Y", then
                // this restores "X" and notifies again.
                if (!overwrite)
                {
                    StationName = stationName;
                    HostNotifications = notifications;
                }
            }

            return this;
        }

        /// <summary>
        /// Loads json through DeserializeInternal, with Context and Server deciding how gateway
        /// configs are applied and whether loading is raised, and returns this for chaining.
        /// </summary>
        public Settings LoadSettingsInternal(string Context, string json, bool Server)
        {
            DeserializeInternal(Context, json, Server);

            return this;
        }

        /// <summary>
        /// Produces the full JSON text, including all gateway configs, and logs its length before
        /// returning it.
        /// </summary>
        public string SaveSettings()
        {
            string json = Serialize();
            // json.Length counts UTF-16 characters of the string.
            Log.WriteInfo((ulong) DebugFlag.DebugUnmanaged, "SaveSettings settings serialized as: {0} bytes", json.Length);
            return json;
        }

        public string SaveSettingsInternal(string Context, bool Server)
        {
            string json = SerializeInternal(Context, Server);
            Log.WriteInfo((ulong) DebugFlag.DebugUnmanaged, "SaveSettingsInternal settings serialized as: {0} bytes", json.Length);
            return json;
        }

        /// <summary>
        /// Parses the text and delegates to the object overload, which takes the lock.
        /// </summary>
        public void Deserialize(string json)
        {
            JsonValue jv = JsonValue.Parse(json);
            // Thrown as a plain Exception, so callers cannot tell this case apart from other
            // failures by exception type.
            if (jv == null || jv.JsonType != JsonType.Object)
                throw new Exception("Settings.Deserialize: No root object.");

            Deserialize((JsonObject) jv);
        }

        /// <summary>
        /// Same parsing and root check as Deserialize; the braces that follow only scope the call.
        /// </summary>
        public void DeserializeInternal(string Context, string json, bool Server)
        {
            JsonValue jv = JsonValue.Parse(json);
            if (jv == null || jv.JsonType != JsonType.Object)
                throw new Exception("Settings.DeserializeInternal: No root object.");
            {
                DeserializeInternal(Context, (JsonObject) jv, Server);
            }
        }

        /// <summary>
        /// Builds a fresh JsonObject and returns its text; see Serialize(JsonObject) for which keys
        /// appear.
        /// </summary>
        public string Serialize()
        {
            JsonObject jo = new JsonObject();
            Serialize(jo);
            return jo.ToString();
        }

        /// <summary>
        /// Like Serialize, but gateway configs are written through
        /// GatewayConfigs.SerializeInternal, which receives Context and Server.
        /// </summary>
        public string SerializeInternal(string Context, bool Server)
        {
            JsonObject jo = new JsonObject();
            SerializeInternal(Context, jo, Server);
            return jo.ToString();
        }

        /// <summary>
        /// Applies the keys shared by all load paths. Each value is read with the current value as
        /// its fallback, so absent keys leave fields unchanged, except showbugpanel and
        /// showpinpanel, which fall back to true. For example, {"stationName":"A"} keeps Permission
        /// as it was but turns both panels on.
        /// </summary>
        private void DeserializeCommon(JsonObject jo)
        {
            using (new SimpleLock(ref m_crit))
            {
                if (jo.ContainsKey("preferredGatewayConfig"))
                {
                    // The property is replaced only when the value is a JSON object; a missing or
                    // differently typed value leaves it as it was.
                    JsonValue jv = jo["preferredGatewayConfig"];
                    if (jv != null && jv.JsonType == JsonType.Object)
                        PreferredGatewayConfig = PreferredGatewayConfig.Deserialize((JsonObject) jv);
                }

                // Profiles are loaded before currentUserModeProfile on purpose: the
                // CurrentProfileKey setter only accepts a key that UserModeProfiles.ByKey can
                // find.
                if (jo.ContainsKey("userModeProfiles"))
                {
                    JsonValue jv = jo["userModeProfiles"];
                    if (jv != null && jv.JsonType == JsonType.Array)
                        UserModeProfiles.Deserialize((JsonArray) jv);
                }

                // If the stored key names no loaded profile, the setter ignores it and the
                // previous key stays.
                CurrentProfileKey = JsonObjectHelper.GetJsonString(jo, "currentUserModeProfile", CurrentProfileKey);

                // Here the tag set is replaced as a whole, unlike MergeSettings, which merges tags
                // before this method runs.
                if (jo.ContainsKey("extensiontags"))
                {
                    JsonValue jv = jo["extensiontags"];
                    if (jv != null && jv.JsonType == JsonType.Array)
                        ExtensionTags = DeserializeExtensionTags((JsonArray) jv);
                }

                // A null or unchanged value leaves the field as it is. A change notifies
                // StationName, and StationNameEvaluated picks it up.
                StationName = JsonObjectHelper.GetJsonString(jo, "stationName", StationName);

                // The Permission setter silently drops values outside 0 to 2, so a stored 5 leaves
                // the current permission in place.
                Permission = JsonObjectHelper.GetJsonInt(jo, "permission", Permission);
                GrantTime = JsonObjectHelper.GetJsonInt(jo, "grantTime", GrantTime);
                RequestTime = JsonObjectHelper.GetJsonInt(jo, "requestTime", RequestTime);

                // Assigned after StationName, which matters to MergeSettings, as both are captured
                // before this call and may be restored after it.
                HostNotifications = JsonObjectHelper.GetJsonInt(jo, "hostNotifications", HostNotifications);
                LockWorkstationOnDefault = JsonObjectHelper.GetJsonBool(jo, "lockWorkstationOnDefault", LockWorkstationOnDefault);

                // Defaults are true here rather than the current values, so JSON written without
                // these keys shows both panels.
                ShowBugPanel = JsonObjectHelper.GetJsonBool(jo, "showbugpanel", true);
                ShowPinPanel = JsonObjectHelper.GetJsonBool(jo, "showpinpanel", true);
            }
        }

        /// <summary>
        /// Full load: gateway configs are replaced only when the key holds an array, and then the
        /// common fields are applied.
        /// </summary>
        private void Deserialize(JsonObject jo)
        {
            using (new SimpleLock(ref m_crit))
            {
                // A saved file with no gateway configs omits this key (see Serialize), so loading
                // it leaves any configs already in memory untouched.
                if (jo.ContainsKey("gatewayConfigs"))
                {
                    JsonValue jv = jo["gatewayConfigs"];
                    if (jv != null && jv.JsonType == JsonType.Array)
                        GatewayConfigs.Deserialize((JsonArray) jv);
                }

                // DeserializeCommon takes m_crit again inside the lock held here.
                DeserializeCommon(jo);
            }
        }

        /// <summary>
        /// Skipped entirely while loading is already set, so a call made during initialization or
        /// during another non-server internal load does nothing and reports nothing.
        /// </summary>
        private void DeserializeInternal(string Context, JsonObject jo, bool Server)
        {
            using (new SimpleLock(ref m_crit))
            {
                if (!loading)
                {
                    // Only the non-server path raises loading, keeping the watcher quiet during
                    // the load; the server path notifies normally.
                    if (!Server)
                        loading = true;
                    JsonArray jv = null;
                    if (jo.ContainsKey("gatewayConfigs"))
                    {
                        JsonValue jvjv = jo["gatewayConfigs"];
                        if (jvjv != null)
                            jv = (JsonArray) jvjv;
                    }

                    // A missing gatewayConfigs key becomes an empty array, so
                    // GatewayConfigs.DeserializeInternal is still called for this context.
                    if (jv == null)
                        jv = new JsonArray();
                    // Context and Server are passed straight through to the gateway list, which
                    // decides how entries for that context are applied.
                    GatewayConfigs.DeserializeInternal(Context, jv, Server);

                    DeserializeCommon(jo);
                    // Reset only on the normal path; an exception thrown above leaves loading as
                    // it was set.
                    loading = false;
                }
            }
        }

        /// <summary>
        /// Writes the keys read back by DeserializeCommon. Objects and strings are added only when
        /// present, while the integers and Booleans are always written.
        /// </summary>
        private void SerializeCommon(JsonObject jo)
        {
            using (new SimpleLock(ref m_crit))
            {
                // A null preferred config is simply omitted, and on reload an absent key leaves
                // the property unchanged.
                if (PreferredGatewayConfig != null)
                    jo.Add("preferredGatewayConfig", PreferredGatewayConfig.Serialize());

                if (UserModeProfiles != null && UserModeProfiles.Count > 0)
                    jo.Add("userModeProfiles", UserModeProfiles.Serialize());

                if (!string.IsNullOrEmpty(CurrentProfileKey))
                    JsonObjectHelper.SetJsonString(jo, "currentUserModeProfile", CurrentProfileKey);

                if (ExtensionTags != null)
                    jo.Add("extensiontags", SerializeExtensionTags(ExtensionTags));

                // An empty string is still written; only null is skipped.
                if (StationName != null)
                    jo.Add("stationName", StationName);

                // SetJsonInt and SetJsonBool are used for scalars, while the objects and arrays
                // above go through jo.Add.
                JsonObjectHelper.SetJsonInt(jo, "permission", Permission);
                JsonObjectHelper.SetJsonInt(jo, "grantTime", GrantTime);
                JsonObjectHelper.SetJsonInt(jo, "requestTime", RequestTime);

                JsonObjectHelper.SetJsonInt(jo, "hostNotifications", HostNotifications);
                JsonObjectHelper.SetJsonBool(jo, "lockWorkstationOnDefault", LockWorkstationOnDefault);

                JsonObjectHelper.SetJsonBool(jo, "showbugpanel", ShowBugPanel);
                JsonObjectHelper.SetJsonBool(jo, "showpinpanel", ShowPinPanel);
            }
        }

        /// <summary>
        /// Writes gatewayConfigs only when the list holds entries, then the common block.
        /// </summary>
        private void Serialize(JsonObject jo)
        {
            using (new SimpleLock(ref m_crit))
            {
                // An empty list produces no key at all, which Deserialize treats as "keep current
                // configs" rather than "clear them".
                if (GatewayConfigs != null && GatewayConfigs.Count > 0)
                    jo.Add("gatewayConfigs", GatewayConfigs.Serialize());

                SerializeCommon(jo);
            }
        }

        /// <summary>
        /// Same layout as Serialize; only the gateway list call changes, taking Context and Server.
        /// </summary>
        private void SerializeInternal(string Context, JsonObject jo, bool Server)
        {
            using (new SimpleLock(ref m_crit))
            {
                // The key is omitted for an empty list, but DeserializeInternal turns a missing
                // key into an empty array and still calls the list.
                if (GatewayConfigs != null && GatewayConfigs.Count > 0)
                    jo.Add("gatewayConfigs", GatewayConfigs.SerializeInternal(Context, Server));

                SerializeCommon(jo);
            }
        }

        /// <summary>
        /// Converts [{"Key":k,"Value":v}, ...] into the flat Record layout. For example,
        /// [{"Key":"a","Value":"1"},{"Key":"b","Value":"2"}] gives fields 0:"a", 1:"1", 2:"b",
        /// 3:"2".
        /// </summary>
        public static Record DeserializeExtensionTags(JsonArray ar)
        {
            var record = new Record();
            // Null and empty arrays both yield an empty Record rather than null, so the
            // ExtensionTags setter can always compare Data.
            if (ar == null || ar.Count == 0)
                return record;
            uint fieldIdx = 0;

            foreach (JsonValue jv in ar)
            {
                // A single element that is not an object throws for the whole array, so no partial
                // Record is returned.
                if (jv.JsonType != JsonType.Object)
                    throw new Exception("DeserializeExtensionTags: Wrong Extension Tag.");
                string key = JsonObjectHelper.GetJsonString((JsonObject) jv, "Key", "");
                string value = JsonObjectHelper.GetJsonString((JsonObject) jv, "Value", "");
                // Both fields are added for every entry, with "" for missing members, so keys and
                // values never drift out of pair alignment.
                record.AddField(fieldIdx++, key);
                record.AddField(fieldIdx++, value);
            }

            return record;
        }

        /// <summary>
        /// Serializes a Record to a JsonArray
        /// </summary>
        /// <param name="rec">the input Record</param>
        /// <returns>the output JsonArray</returns>
        public static JsonArray SerializeExtensionTags(Record rec)
        {
            // Reverses DeserializeExtensionTags by reading fields two at a time until a key field
            // is missing.
            var ja = new JsonArray();
            uint idx = 0;

            while (true)
            {
                string s;
                // The first missing key field ends the loop, so a gap in the field numbering hides
                // every pair after it.
                if (!rec.GetField(idx++, out s))
                    break;
                string value;
                // A key without a following value field produces no object. For example, a Record
                // with three fields yields one pair, and the third field is dropped.
                if (rec.GetField(idx++, out value))
                {
                    var jo = new JsonObject();

                    jo.Add("Key", s);
                    jo.Add("Value", value);

                    ja.Add(jo);
                }
            }

            return ja;
        }

        /// <summary>
        /// Re-applies the platform and mode defaults for the platform and mode chosen earlier,
        /// keeping only the host PIN. The value returned is 0 in every case.
        /// </summary>
        public int ResetAll()
        {
            // suppress notifications from the old lists while re-initializing
            if (m_GatewayConfigs != null)
                m_GatewayConfigs.SettingsChanged -= m_GatewayConfigs_SettingsChanged;
            // Unhooking matters because the initializers create new lists; the old ones would
            // otherwise keep calling the handlers.
            if (m_Protocols != null)
                m_Protocols.SettingsChanged -= m_Protocols_SettingsChanged;
            if (m_Profiles != null)
                m_Profiles.SettingsChanged -= m_Profiles_SettingsChanged;

            // Captured before the reset, because the platform initializer reloads the PIN from
            // WorkstationConfig.
            string hostpin = HostPIN;
            string wksHostID = WorkstationID;

            // Both calls set and clear loading themselves, and they write fields directly, so the
            // reset raises no per-field notifications.
            InitializePlatform(ServerPlatform);
            InitializeMode(ServerMode);

            // Restores the field only; neither WorkstationConfig nor any listener is told.
            InitHostPIN(hostpin);

            return 0;
        }

        #endregion Platform Settings Methods

        #endregion Platform-specific settings

        #region Gateway Configs

        /// <summary>
        /// Forwards a change reported by the gateway list. The list's own GATEWAY_CONFIGS ID is
        /// dropped, while any other ID is re-raised through NotifySettingsChanged.
        /// </summary>
        private void m_GatewayConfigs_SettingsChanged(int ID)
        {
            SettingsID sID = (SettingsID) ID;
            if (sID != SettingsID.GATEWAY_CONFIGS /*GatewayConfigs_v9::SettingsChanged*/)
                NotifySettingsChanged(sID /*GatewayConfigs_v9::SettingsChanged*/);
        }

        public GatewayConfigList GatewayConfigs
        {
            get => m_GatewayConfigs;
            private set => m_GatewayConfigs = value;
        }

        /// <summary>
        /// A plain auto-property: assigning it takes no lock and raises no notification, even
        /// though it is persisted.
        /// </summary>
        public PreferredGatewayConfig PreferredGatewayConfig { get; set; }

        /// <summary>
        /// Builds a GatewayConfig from the arguments and inserts it at ordinal, -1 by default, then
        /// returns the new object so callers such as MergeSettings can adjust it. It throws if no
        /// platform was initialized, since the list is still null.
        /// </summary>
        public GatewayConfig AddGatewayConfig(
            string context, string protocol, int port, string stationspecifier, int controlmode,
            int ordinal = -1)
        {
            var gateway = new GatewayConfig();
            gateway.SettingsContext = context;
            gateway.Protocol = protocol;
            gateway.Port = port;
            gateway.StationSpecifier = stationspecifier;
            gateway.ControlMode = controlmode;

            m_GatewayConfigs.Insert(ordinal, gateway);

            return gateway;
        }

        /// <summary>
        /// Inserts an existing object; the return value is 0 in every case.
        /// </summary>
        public int AddGatewayConfig(GatewayConfig gateway, int ordinal = -1)
        {
            m_GatewayConfigs.Insert(ordinal, gateway);
            return 0;
        }

        /// <summary>
        /// Returns whatever the list's Delete reports for the object.
        /// </summary>
        public int DeleteGatewayConfig(GatewayConfig gateway)
        {
            return m_GatewayConfigs.Delete(gateway);
        }

        /// <summary>
        /// Clears every gateway config. A non-server call raises loading first so the watcher is
        /// not woken.
        /// </summary>
        public void DeleteAllGatewayConfigs(bool Server)
        {
            if (!Server)
                loading = true;
            m_GatewayConfigs.DeleteAll();
            // Cleared unconditionally, even when loading was already set by a caller before this
            // method ran.
            loading = false;
        }

        #endregion Gateway Configs

        #region User Mode Profiles

        /// <summary>
        /// Exposes the live list; changes made through it reach listeners via
        /// m_Profiles_SettingsChanged.
        /// </summary>
        public UserModeProfileList UserModeProfiles => m_Profiles;

        /// <summary>
        /// Same forwarding rule as the gateway handler: the list's own PROFILES ID is dropped and
        /// any other ID is re-raised.
        /// </summary>
        private void m_Profiles_SettingsChanged(int ID)
        {
            SettingsID sID = (SettingsID) ID;
            if (sID != SettingsID.PROFILES /*Profiles_v9::SettingsChanged*/)
                NotifySettingsChanged(sID /*Profiles_v9::SettingsChanged*/);
        }

        #endregion User Mode Profiles

        #region Protocols

        /// <summary>
        /// Same forwarding rule for protocols, dropping the PROTOCOLS ID.
        /// </summary>
        private void m_Protocols_SettingsChanged(int ID)
        {
            SettingsID sID = (SettingsID) ID;
            if (sID != SettingsID.PROTOCOLS /*Protocols_v9::SettingsChanged*/)
                NotifySettingsChanged(sID /*Protocols_v9::SettingsChanged*/);
        }

        /// <summary>
        /// Assigning a new list here does not subscribe m_Protocols_SettingsChanged to it, so that
        /// list's changes are not forwarded.
        /// </summary>
        public ProtocolDescriptorList Protocols
        {
            get => m_Protocols;
            set => m_Protocols = value;
        }

        #endregion Protocols

        #region Extension Tags

        /// <summary>
        /// Reads return the live Record. Writes compare Data with SequenceEqual and return without
        /// notifying when equal; otherwise the new data is loaded into the existing Record, so
        /// holders of the old reference see the change.
        /// </summary>
        public Record ExtensionTags
        {
            get => m_ExtensionTags;
            set
            {
                using (SimpleLock l = new SimpleLock(ref m_crit))
                {
                    // A null value throws here, since value.Data is read before any check.
                    if (value.Data.SequenceEqual(m_ExtensionTags.Data))
                        return; // value not changed

                    m_ExtensionTags.SetRecordData(value.Data);

                    // Released before notifying, as in every notifying setter in this class.
                    l.Unlock();
                    NotifySettingsChanged(SettingsID.ExtensionTags);
                }
            }
        }

        /// <summary>
        /// Builds a new dictionary from the current pairs under the lock. Editing the returned
        /// dictionary changes nothing until it is assigned back.
        /// </summary>
        public Dictionary<string, string> ExtensionTagsAsDictionary
        {
            get
            {
                using (new SimpleLock(ref m_crit))
                {
                    var d = new Dictionary<string, string>(new Proxy.Mono.Utility.NoCaseComparer());
                    if (m_ExtensionTags != null)
                    {
                        uint fieldIdx = 0;
                        string key;
                        string value;
                        // Stops at the first missing key or value field. A key appearing twice
                        // keeps the value of its later pair.
                        while (m_ExtensionTags.GetField(fieldIdx++, out key) && m_ExtensionTags.GetField(fieldIdx++, out value))
                            d[key] = value;
                    }

                    return d;
                }
            }

            // Rebuilds a Record in the dictionary's enumeration order, then assigns it through
            // ExtensionTags, so an unchanged pair set still notifies if the order differs.
            set
            {
                var rec = new Record();
                uint fieldIdx = 0;
                foreach (KeyValuePair<string, string> kvp in value)
                {
                    rec.AddField(fieldIdx++, kvp.Key);
                    rec.AddField(fieldIdx++, kvp.Value);
                }

                ExtensionTags = rec;
            }
        }

        #endregion Extension Tags

        #region Other stuff

        /// <summary>
        /// Set by Dispose(bool) so a second call, or the finalizer after Dispose, does nothing.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Reported as 0 in every case.
        /// </summary>
        public uint Crc => 0;

        /// <summary>
        /// Started on the first notification that passes the filter in NotifySettingsChanged, and
        /// never restarted after it stops.
        /// </summary>
        private Task SettingsWatcherTask;
        /// <summary>
        /// An AutoResetEvent, so several Set calls before the watcher waits again collapse into one
        /// wake-up.
        /// </summary>
        private AutoResetEvent SettingsChangedWaitHandle = new AutoResetEvent(false);
        private AutoResetEvent StopWatchingWaitHandle = new AutoResetEvent(false);
        /// <summary>
        /// -9999 means no pending ID. NotifySettingsChanged stores the latest ID, and the watcher
        /// swaps the sentinel back in when it fires.
        /// </summary>
        private int m_nDispidLast = -9999;
        /// <summary>
        /// Read and written only on the watcher task's thread.
        /// </summary>
        private bool Dirty;

        /// <summary>
        /// Records the change for the watcher and then raises SettingsChanged. While loading is
        /// set, nothing is recorded, but the event still fires.
        /// </summary>
        public void NotifySettingsChanged(SettingsID ID)
        {
            using (new SimpleLock(ref m_crit))
            {
                if (!loading)
                {
                    // When nothing is pending, any ID is recorded. When something is pending, IDs
                    // from SERVICES_WKSHOSTID to SERVICES_HOSTPIN are ignored by the watcher path.
                    // For example, StationName pending and then SERVICES_HOSTPIN: the occasional
                    // event still reports StationName. This relies on the enum's numeric order.
                    if (m_nDispidLast == -9999 || ID < SettingsID.SERVICES_WKSHOSTID || ID > SettingsID.SERVICES_HOSTPIN)
                    {
                        Log.WriteDebug((ulong)DebugFlag.DebugUnmanaged, "NotifySettingsChanged(DISPID {0}) setting m_nDispidLast and SettingsChangedWaitHandle", ID);
                        m_nDispidLast = (int) ID;
                        // The watcher is created lazily on first need, inside the lock, so only
                        // one task is started.
                        if (SettingsWatcherTask == null)
                            SettingsWatcherTask = Task.Factory.StartNew(
                                SettingsWatcher,
                                TaskCreationOptions.LongRunning);
                        // Set after storing the ID, so a woken watcher always finds something
                        // recorded.
                        SettingsChangedWaitHandle.Set();
                    }
                }
            }

            // no more contention, so we can fire callbacks
            if (SettingsChanged != null)
                SettingsChanged((int) ID);
        }

        /// <summary>
        /// Waits forever while clean and for 500 ms while dirty. Each change restarts the 500 ms
        /// wait, so a change at 0 ms and another at 300 ms produce one occasional event at about
        /// 800 ms, carrying the later ID.
        /// </summary>
        private int SettingsWatcher(object nulobj)
        {
            // Stop is at index 0 so it wins over a simultaneous change; WaitAny reports the lowest
            // signalled index.
            WaitHandle[] handles = new[] {StopWatchingWaitHandle, SettingsChangedWaitHandle};
            for (;;)
            {
                Log.WriteDebug((ulong) DebugFlag.DebugUnmanaged, "SettingsWatcher[{0}] {1}dirty, about to wait {2}", this, Dirty ? "" : "not ", Dirty ? 500 : -1);
                // WaitAny returns WaitHandle.WaitTimeout when the 500 ms expire with neither
                // handle signalled.
                int wakeupObj = WaitHandle.WaitAny(handles, Dirty ? 500 : -1);
                Log.WriteDebug((ulong) DebugFlag.DebugUnmanaged, "SettingsWatcher[{0}] woke up for {1}, {2}dirty", this, wakeupObj, Dirty ? "" : "not ");

                // Leaving the loop skips straight to the dirty check below.
                if (wakeupObj == 0)
                    break;
                if (wakeupObj == 1)
                {
                    Log.WriteDebug((ulong)DebugFlag.DebugUnmanaged, "SettingsWatcher[{0}] setting dirty and looping", this);
                    // Only marks the state; firing waits until a full quiet period has passed.
                    Dirty = true;
                } else if (wakeupObj == WaitHandle.WaitTimeout && Dirty)
                {
                    Dirty = false;
                    // Interlocked.Exchange reads the pending ID and resets it to -9999 in one
                    // step, so an ID stored concurrently by NotifySettingsChanged is either taken
                    // now or kept for the next round.
                    SettingsID ID = (SettingsID) Interlocked.Exchange(ref m_nDispidLast, -9999);
                    Log.WriteDebug((ulong) DebugFlag.DebugUnmanaged, "SettingsWatcher[{0}] resetting dirty and firing NotifySettingsChangedOccasionally({1})", this, ID);
                    NotifySettingsChangedOccasionally(ID);
                } else
                    Log.WriteDebug((ulong) DebugFlag.DebugUnmanaged, "SettingsWatcher[{0}] well this is awkward...", this);
            }

            // fire the notification off if we're stopping in a dirty state
            if (Dirty)
            {
                // Flushes a change still waiting for its quiet period when Dispose stops the
                // watcher, so it is not lost.
                SettingsID ID = (SettingsID) Interlocked.Exchange(ref m_nDispidLast, -9999);
                NotifySettingsChangedOccasionally(ID);
            }

            return 0;
        }

        /// <summary>
        /// Raises the coalesced event on the calling thread, normally the watcher's. It does
        /// nothing when no handler is attached.
        /// </summary>
        public void NotifySettingsChangedOccasionally(SettingsID ID)
        {
            if (SettingsChangedOccasionally != null)
            {
                Log.WriteDebug((ulong) DebugFlag.DebugUnmanaged, "NotifySettingsChangedOccasionally(DISPID {0}) firing event", ID);
                SettingsChangedOccasionally((int) ID);
            }
        }

        /// <summary>
        /// Does the same swap-and-fire as the watcher's timeout branch, with no dirty tracking.
        /// </summary>
        private void TimerCallback(object state)
        {
            SettingsID ID = (SettingsID) Interlocked.Exchange(ref m_nDispidLast, -9999);
            NotifySettingsChangedOccasionally(ID);
        }

        /// <summary>
        /// Reads give the Guid in its default 8-4-4-4-12 hex form wrapped in braces.
        /// </summary>
        public string WorkstationID
        {
            // Guid.ToString() uses the hyphenated form, and the braces are added around it.
            get => "{" + m_WorkstationID.ToString() + "}";
            set
            {
                using (SimpleLock l = new SimpleLock(ref m_crit))
                {
                    Guid wksID = Guid.Empty;
                    // Guid.TryParse accepts the braced form produced by the getter as well as
                    // unbraced text. Unparseable or unchanged values are ignored without an error
                    // or notification.
                    if (Guid.TryParse(value, out wksID) && wksID != m_WorkstationID)
                    {
                        m_WorkstationID = wksID;
                        // Written through to WorkstationConfig while the lock is held, keeping it
                        // in step with this object.
                        WorkstationConfig.Instance.WorkstationId = wksID;

                        l.Unlock();
                        NotifySettingsChanged(SettingsID.WORKSTATION_ID);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the ID without notifying or writing to WorkstationConfig; text that does not parse
        /// leaves the current ID unchanged.
        /// </summary>
        public void InitWorkstationID(string wksID)
        {
            Guid wid = Guid.Empty;
            if (Guid.TryParse(wksID, out wid))
                m_WorkstationID = wid;
        }

        /// <summary>
        /// Holds the template, not the expanded name; StationNameEvaluated expands it on every
        /// read.
        /// </summary>
        public string StationName
        {
            get => m_StationName;
            set
            {
                using (SimpleLock l = new SimpleLock(ref m_crit))
                {
                    // String equality, so only a different value is stored and notified.
                    if (value != m_StationName)
                    {
                        m_StationName = value;

                        l.Unlock();
                        NotifySettingsChanged(SettingsID.StationName);
                    }
                }
            }
        }

        /// <summary>
        /// Expands the template each time it is read. It starts from a new NetworkName, registers
        /// the macro values, then adds ADDR with the platform's IPv4 address before formatting.
        /// </summary>
        public string StationNameEvaluated
        {
            get
            {
                NetworkName nn = new NetworkName();
                nn.SetTemplate(StationName);

                // Registers VER, INTVER, NAME, PLATFORM, USER, USERNAME, SESSION and PIN; see
                // InitializeMacroSubstitutionMappings.
                InitializeMacroSubstitutionMappings(nn, Proxy.Mono.Utility.PrxPlatformInfo.Global.Handler, this, Status.Instance);

                string ipaddr = Proxy.Mono.Utility.PrxPlatformInfo.Global.Handler.IPv4Address;

                // ADDR is set here rather than in the shared mapping method, so only this property
                // provides it.
                nn.SetMacroSubstitution("ADDR", ipaddr);

                return nn.ToString();
            }
        }

        // Architecture of the host OS
        public string NativeArchitecture
        {
            // Reports the operating system's architecture through GetArchitectureString.
            get => GetArchitectureString(RuntimeInformation.OSArchitecture);
        }

        // Architecture of the running process, which may differ from the OS architecture
        public string SoftwareArchitecture
        {
            // Uses the process architecture, which can differ from NativeArchitecture when the
            // process runs under emulation.
            get => GetArchitectureString(RuntimeInformation.ProcessArchitecture);
        }

        /// <summary>
        /// Returns a comma-separated list of this machine's addresses, with IPv4 first and IPv6
        /// after it. Each list keeps adapter enumeration order and drops repeats. Loopback, down
        /// and virtual Mac interfaces are skipped, and tunnel-like interfaces are kept only if they
        /// carry a routable address. Any exception is logged and whatever was gathered so far is
        /// returned.
        /// </summary>
        public string LocalIPAddresses
        {
            get
            {
                List<string> ipv4Addresses = new List<string>();   // preferred first
                List<string> ipv6Addresses = new List<string>();   // preferred last
                // Case-insensitive so an IPv6 text differing only in hex case counts as already
                // seen.
                HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                try
                {
                    foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        // Unknown status is accepted as well as Up, since some platforms report
                        // Unknown for working adapters.
                        if (adapter.OperationalStatus != OperationalStatus.Up
                            && adapter.OperationalStatus != OperationalStatus.Unknown)
                            continue;

                        // skip loopback-type interfaces directly
                        if (adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                            continue;

                        // skip Apple/iOS virtual interfaces never appearing on our traffic path
                        if (IsVirtualMacInterface(adapter.Name))
                            continue;

                        // Read once per adapter and used by both address passes below.
                        var properties = adapter.GetIPProperties();

                        // decide whether this looks like a tunnel interface (VPN/IPsec)
                        bool isTunnelLike = IsTunnelLikeInterface(adapter);

                        // for tunnel-like interfaces only, find the first non-link-local routable address.
                        // link-local fe80::/10 on ipsec is kernel-assigned and grants nothing, but adding
                        // it as a candidate mints a duplicate option for the host.
                        IPAddress routableCharter = null;
                        // The first pass only decides whether a tunnel-like adapter is admitted.
                        // It looks for a non-loopback IPv4 address or a non-link-local IPv6
                        // address, and the adapter is skipped if none exists.
                        if (isTunnelLike)
                        {
                            foreach (var ua in properties.UnicastAddresses)
                            {
                                var a = ua.Address;
                                if (a == null || IPAddress.IsLoopback(a)) continue;
                                if (a.AddressFamily == AddressFamily.InterNetworkV6 && a.IsIPv6LinkLocal) continue;
                                // Any other address family does not count as routable.
                                if (a.AddressFamily != AddressFamily.InterNetwork
                                    && a.AddressFamily != AddressFamily.InterNetworkV6) continue;
                                routableCharter = a;
                                break;
                            }
                            if (routableCharter == null)
                            {
                                // tunnel-like but no non-link-local address: skip entirely
                                continue;
                            }
                        }

                        // The second pass collects addresses from every admitted adapter, not just
                        // the routable one found in the first pass.
                        foreach (var uai in properties.UnicastAddresses)
                        {
                            IPAddress address = uai.Address;
                            if (address == null || IPAddress.IsLoopback(address)) continue;

                            if (address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                // IPv4 - loopback was filtered above
                                string ipv4 = address.ToString();
                                // HashSet.Add returns false for a repeat, so an address bound to
                                // two adapters is listed once, under the first.
                                if (!seen.Add(ipv4))
                                {
                                    Log.WriteInfo((ulong)DebugFlag.DebugUnmanaged, "Settings.LocalIPAddresses: skipping duplicate '{0}' on adapter '{1}' - already in the list.", ipv4, adapter.Name);
                                    continue;
                                }
                                Log.WriteInfo((ulong)DebugFlag.DebugUnmanaged, "Settings.LocalIPAddresses: including '{0}' because: adapter '{1}' is operational ({2}), not a loopback-type interface, not a virtual Mac interface{3}; address is IPv4 and not a loopback address.", address, adapter.Name, adapter.OperationalStatus, isTunnelLike ? string.Format(", and is a tunnel-like interface admitted by routable address '{0}'", routableCharter) : "");
                                ipv4Addresses.Add(ipv4);
                            }
                            else if (address.AddressFamily == AddressFamily.InterNetworkV6)
                            {
                                // Link-local IPv6 is kept on ordinary adapters and dropped only on
                                // tunnel-like ones.
                                bool isLinkLocal = address.IsIPv6LinkLocal;

                                if (isLinkLocal && isTunnelLike)
                                {
                                    // never add link-local on a tunneled interface: it is kernel-assigned
                                    // and has no meaning outside the local host
                                    Log.WriteInfo((ulong)DebugFlag.DebugUnmanaged, "Settings.LocalIPAddresses: skipping link-local '{0}' on tunnel-like adapter '{1}' - kernel-assigned, no real connectivity.", address, adapter.Name);
                                    continue;
                                }

                                // Rebuilding from GetAddressBytes gives an address with scope 0,
                                // so text such as a link-local address with a %5 zone suffix loses
                                // the suffix before being listed and deduplicated.
                                if (address.ScopeId != 0)
                                {
                                    // strip any %scopeid suffix - it's local and meaningless off-host
                                    address = new IPAddress(address.GetAddressBytes());
                                }

                                string ipv6 = address.ToString();
                                // Deduplication happens after the scope is stripped, so the same
                                // link-local address on two adapters with different zones appears
                                // once.
                                if (!seen.Add(ipv6))
                                {
                                    Log.WriteInfo((ulong)DebugFlag.DebugUnmanaged, "Settings.LocalIPAddresses: skipping duplicate '{0}' on adapter '{1}' - already in the list.", ipv6, adapter.Name);
                                    continue;
                                }
                                Log.WriteInfo((ulong)DebugFlag.DebugUnmanaged, "Settings.LocalIPAddresses: including '{0}' because: adapter '{1}' is operational ({2}), not a loopback-type interface, not a virtual Mac interface{3}; address is IPv6 ({4}) and not a loopback address.", address, adapter.Name, adapter.OperationalStatus, isTunnelLike ? string.Format(", and is a tunnel-like interface admitted by routable address '{0}'", routableCharter) : "", isLinkLocal ? "link-local" : "global");
                                ipv6Addresses.Add(ipv6);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only the message is logged, and the method still returns the addresses
                    // gathered before the failure.
                    Log.WriteError((ulong)DebugFlag.DebugUnmanaged, "Settings.LocalIPAddresses: {0}", ex.Message);
                }

                // IPv4 addresses first, then IPv6
                ipv4Addresses.AddRange(ipv6Addresses);
                // The IPv6 entries were appended to the IPv4 list, so the join yields IPv4 first.
                // No usable adapter gives an empty string.
                return string.Join(", ", ipv4Addresses);
            }
        }

        // adapter-name prefixes to always skip - Mac and iOS dynamically create virtual interfaces
        // that never carry our traffic
        private static readonly string[] VirtualMacInterfacePrefixes = new[]
        {
            "awdl", "llw", "anpi", "feth", "pktap", "bridge", "vmnet", "vnic", "ap",
            "pdp_ip", "dummy", "p2p", "clat", "swlan", "rmnet", "ccmni",
        };

        // tunnel-like interface prefixes - VPN/IPsec/tunnel encapsulation. A tunnel interface is only
        // included if it also has at least one non-link-local (routable) address, and its link-local
        // entries are dropped.
        private static readonly string[] TunnelMacInterfacePrefixes = new[]
        {
            "utun", "ipsec", "ppp", "gif", "stf", "tap", "tun", "sit", "ip6tnl", "gre", "ip_vti",
        };

        /// <summary>
        /// Case-insensitive prefix match against VirtualMacInterfacePrefixes. For example,
        /// "bridge0" and "AWDL0" are both skipped, and any name beginning with "ap" is caught by
        /// that short prefix.
        /// </summary>
        private static bool IsVirtualMacInterface(string name)
        {
            if (string.IsNullOrEmpty(name)) return false;
            foreach (var prefix in VirtualMacInterfacePrefixes)
                if (name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        // decide whether this looks like a tunnel interface (VPN/IPsec/point to point)
        private static bool IsTunnelLikeInterface(NetworkInterface adapter)
        {
            // Interface type is checked first, so a Tunnel or Ppp adapter counts as tunnel-like
            // whatever its name.
            if (adapter.NetworkInterfaceType == NetworkInterfaceType.Tunnel
                || adapter.NetworkInterfaceType == NetworkInterfaceType.Ppp)
                return true;

            // Otherwise the name decides; "tun" matches "tun0" but not "utun0", which is why
            // "utun" is listed separately.
            string name = adapter.Name;
            if (string.IsNullOrEmpty(name)) return false;
            foreach (var prefix in TunnelMacInterfacePrefixes)
                if (name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        /// <summary>
        /// Maps the four common values to fixed strings. Any other Architecture value is formatted
        /// through String.Format, which yields the enum member's name.
        /// </summary>
        private string GetArchitectureString(Architecture arch)
        {
            switch (arch)
            {
                case Architecture.X86:
                    return "x86";
                case Architecture.X64:
                    return "x64";
                case Architecture.Arm:
                    return "Arm";
                case Architecture.Arm64:
                    return "Arm64";
                default:
                    // String.Format on an enum gives its member name, or the number when the value
                    // has no named member.
                    return String.Format("{0}", arch);
            }
        }

        /// <summary>
        /// Registers the macro values used by StationNameEvaluated. Version macros use the first
        /// three version components, user macros come from Status, and machine, platform and
        /// session come from the platform info handler.
        /// </summary>
        private static void InitializeMacroSubstitutionMappings(NetworkName nn, IPrxPlatformInfoHandler platformInfo, Settings settings, Status status)
        {
            // VER and INTVER both receive the three-component version text.
            nn.SetMacroSubstitution("VER", Proxy.Mono.Utility.PrxConfig.Global.Version.ToString(3));
            nn.SetMacroSubstitution("INTVER", Proxy.Mono.Utility.PrxConfig.Global.Version.ToString(3));

            // The same machine name used for the Authority default in the platform initializers.
            nn.SetMacroSubstitution("NAME", platformInfo.MachineName);

            nn.SetMacroSubstitution("PLATFORM", platformInfo.PlatformName);
            // USER and USERNAME are two names for the same status.User value.
            nn.SetMacroSubstitution("USER", status.User);
            nn.SetMacroSubstitution("USERNAME", status.User);
            nn.SetMacroSubstitution("SESSION", platformInfo.SessionId.ToString());

            // Uses the stored PIN, so templates containing %PIN% reflect HostPIN changes on the
            // next read.
            nn.SetMacroSubstitution("PIN", settings.HostPIN);
        }

        #endregion Other stuff

        #region Temporary

        // Password

        private byte[] m_Password;

        /// <summary>
        /// This and the similar plain properties below take no lock, do no range check and raise no
        /// notification. Values are stored as given, and arrays by reference.
        /// </summary>
        public byte[] Password
        {
            get => m_Password;
            set => m_Password = value;
        }

        /// <summary>
        /// Kept separately from Password; nothing in this class combines the two.
        /// </summary>
        private int m_PasswordKey;

        public int PasswordKey
        {
            get => m_PasswordKey;
            set => m_PasswordKey = value;
        }

        /// <summary>
        /// Not set by any initializer, so it starts as false.
        /// </summary>
        private bool m_IsPasswordSet;

        public bool IsPasswordSet
        {
            get => m_IsPasswordSet;
            set => m_IsPasswordSet = value;
        }

        // BeepOnConnect

        private bool m_BeepOnConnect;

        public bool BeepOnConnect
        {
            get => m_BeepOnConnect;
            set => m_BeepOnConnect = value;
        }

        // BeepEvery

        private int m_BeepEvery;

        public int BeepEvery
        {
            get => m_BeepEvery;
            set => m_BeepEvery = value;
        }

        // IdleAppearance

        private int m_IdleAppearance;

        /// <summary>
        /// Only 0 and 2 are stored; any other value, such as 1, is ignored without error and the
        /// old value stays.
        /// </summary>
        public int IdleAppearance
        {
            get => m_IdleAppearance;
            set
            {
                // check for value in range
                if (value == 0 || value == 2)
                {
                    m_IdleAppearance = value;
                }
            }
        }

        // ConnectAppearance

        private int m_ConnectAppearance;

        public int ConnectAppearance
        {
            get => m_ConnectAppearance;
            set
            {
                // check for value in range
                if (value == 0 || value == 2)
                {
                    m_ConnectAppearance = value;
                }
            }
        }

        // Access

        private int m_Access;

        /// <summary>
        /// Accepts 0 to 2 and silently ignores the rest. No lock is taken and no notification is
        /// raised.
        /// </summary>
        public int Access
        {
            get => m_Access;
            set
            {
                // check for value in range
                if (value >= 0 && value <= 2)
                {
                    m_Access = value;
                }
            }
        }

        // AccessTimes

        private byte[] m_AccessTimes;

        /// <summary>
        /// Stored by reference, so a caller changing the array afterwards changes this setting too.
        /// </summary>
        public byte[] AccessTimes
        {
            get => m_AccessTimes;
            set => m_AccessTimes = value;
        }

        // Permission

        private int m_Permission;

        /// <summary>
        /// Stores only values from 0 to 2 that differ from the current one. For example, with 0
        /// stored, setting 3 is ignored, while setting 1 stores it and notifies STATION_PERMISSION.
        /// </summary>
        public int Permission
        {
            get => m_Permission;
            set
            {
                using (SimpleLock l = new SimpleLock(ref m_crit))
                {
                    // check for value in range, and changed
                    if (value >= 0 && value <= 2 && value != m_Permission)
                    {
                        m_Permission = value;

                        l.Unlock();
                        NotifySettingsChanged(SettingsID.STATION_PERMISSION);
                    }
                }
            }
        }

        // GrantTime

        private int m_GrantTime;

        /// <summary>
        /// No range check: any different integer, negative included, is stored and notifies
        /// STATION_GRANTTIME.
        /// </summary>
        public int GrantTime
        {
            get => m_GrantTime;
            set
            {
                using (SimpleLock l = new SimpleLock(ref m_crit))
                {
                    // check for value changed
                    if (value != m_GrantTime)
                    {
                        m_GrantTime = value;

                        l.Unlock();
                        NotifySettingsChanged(SettingsID.STATION_GRANTTIME);
                    }
                }
            }
        }

        // RequestTime

        private int m_RequestTime;

        /// <summary>
        /// Like GrantTime: any different value is stored and notifies STATION_REQUESTTIME.
        /// </summary>
        public int RequestTime
        {
            get => m_RequestTime;
            set
            {
                using (SimpleLock l = new SimpleLock(ref m_crit))
                {
                    // check for value changed
                    if (value != m_RequestTime)
                    {
                        m_RequestTime = value;

                        l.Unlock();
                        NotifySettingsChanged(SettingsID.STATION_REQUESTTIME);
                    }
                }
            }
        }

        // KeySuppression

        private int m_KeySuppression;

        /// <summary>
        /// GetApplicationOptions treats only the value 1 as active; the default of 2 leaves its 0x2
        /// bit clear.
        /// </summary>
        public int KeySuppression
        {
            get => m_KeySuppression;
            set => m_KeySuppression = value;
        }

        // ScreenBlanking

        private int m_ScreenBlanking;

        public int ScreenBlanking
        {
            get => m_ScreenBlanking;
            set => m_ScreenBlanking = value;
        }

        // Reboot

        private bool m_Reboot;

        public bool Reboot
        {
            get => m_Reboot;
            set => m_Reboot = value;
        }

        // Normalize

        private bool m_Normalize;

        public bool Normalize
        {
            get => m_Normalize;
            set => m_Normalize = value;
        }

        // LogoutOnDisconnect

        private bool m_LogoutOnDisconnect;

        public bool LogoutOnDisconnect
        {
            get => m_LogoutOnDisconnect;
            set => m_LogoutOnDisconnect = value;
        }

        // LockWorkstation

        private bool m_LockWorkstation;

        public bool LockWorkstation
        {
            get => m_LockWorkstation;
            set => m_LockWorkstation = value;
        }

        // Security

        private ProxySecurity_v9 m_ServiceSecurity;

        /// <summary>
        /// None of the initializers assigns the three security objects, so they stay null until
        /// set.
        /// </summary>
        public ProxySecurity_v9 ServiceSecurity
        {
            get => m_ServiceSecurity;
            set => m_ServiceSecurity = value;
        }

        // AdminSecurity

        private ProxySecurity_v9 m_AdminSecurity;

        public ProxySecurity_v9 AdminSecurity
        {
            get => m_AdminSecurity;
            set => m_AdminSecurity = value;
        }

        // SettingsSecurity

        private ProxySecurity_v9 m_SettingsSecurity;

        public ProxySecurity_v9 SettingsSecurity
        {
            get => m_SettingsSecurity;
            set => m_SettingsSecurity = value;
        }

        // Common security

        private bool m_AllowRemoteAdmin;

        /// <summary>
        /// Set true by the installed-host defaults and false by the other modes.
        /// </summary>
        public bool AllowRemoteAdmin
        {
            get => m_AllowRemoteAdmin;
            set => m_AllowRemoteAdmin = value;
        }

        private string m_Authority;

        public string Authority
        {
            get => m_Authority;
            set => m_Authority = value;
        }

        private bool m_ConfigByGateway;

        public bool ConfigByGateway
        {
            get => m_ConfigByGateway;
            set => m_ConfigByGateway = value;
        }

        private bool m_ConnectByGateway;

        public bool ConnectByGateway
        {
            get => m_ConnectByGateway;
            set => m_ConnectByGateway = value;
        }

        private bool m_AccessControlPanel;

        public bool AccessControlPanel
        {
            get => m_AccessControlPanel;
            set => m_AccessControlPanel = value;
        }

        // AdminPassword

        private byte[] m_AdminPassword;

        public byte[] AdminPassword
        {
            get => m_AdminPassword;
            set => m_AdminPassword = value;
        }

        private int m_AdminPasswordKey;

        public int AdminPasswordKey
        {
            get => m_AdminPasswordKey;
            set => m_AdminPasswordKey = value;
        }

        // AdminPasswordRequired

        private int m_AdminPasswordRequired;

        /// <summary>
        /// An int rather than a Boolean; it starts at 0 from the platform defaults.
        /// </summary>
        public int AdminPasswordRequired
        {
            get => m_AdminPasswordRequired;
            set => m_AdminPasswordRequired = value;
        }

        // IsAdminPasswordSet

        private bool m_IsAdminPasswordSet;

        public bool IsAdminPasswordSet
        {
            get => m_IsAdminPasswordSet;
            set => m_IsAdminPasswordSet = value;
        }

        // UseWindowsSecurity

        private bool m_UseWindowsSecurity;

        public bool UseWindowsSecurity
        {
            get => m_UseWindowsSecurity;
            set => m_UseWindowsSecurity = value;
        }

        private string m_SecurityProxy;

        public string SecurityProxy
        {
            get => m_SecurityProxy;
            set => m_SecurityProxy = value;
        }

        // EmergencyPassword

        private byte[] m_EmergencyPassword;

        public byte[] EmergencyPassword
        {
            get => m_EmergencyPassword;
            set => m_EmergencyPassword = value;
        }

        // EmergencyPasswordKey

        private int m_EmergencyPasswordKey;

        public int EmergencyPasswordKey
        {
            get => m_EmergencyPasswordKey;
            set => m_EmergencyPasswordKey = value;
        }

        // IsEmergencyPasswordSet

        private bool m_IsEmergencyPasswordSet;

        public bool IsEmergencyPasswordSet
        {
            get => m_IsEmergencyPasswordSet;
            set => m_IsEmergencyPasswordSet = value;
        }

        // UseEncryption

        private bool m_UseEncryption;

        public bool UseEncryption
        {
            get => m_UseEncryption;
            set => m_UseEncryption = value;
        }

        // ConnectSound

        private string m_ConnectSound;

        public string ConnectSound
        {
            get => m_ConnectSound;
            set => m_ConnectSound = value;
        }

        // DisconnectSound

        private string m_DisconnectSound;

        public string DisconnectSound
        {
            get => m_DisconnectSound;
            set => m_DisconnectSound = value;
        }

        // PeriodicSound

        private string m_PeriodicSound;

        public string PeriodicSound
        {
            get => m_PeriodicSound;
            set => m_PeriodicSound = value;
        }

        // VisualEffects

        private int m_VisualEffects;

        /// <summary>
        /// Read by GetApplicationOptions, together with ManageVisualEffects, when setting 15 is
        /// supported.
        /// </summary>
        public int VisualEffects
        {
            get => m_VisualEffects;
            set => m_VisualEffects = value;
        }

        // ManageVisualEffects

        private int m_ManageVisualEffects;

        public int ManageVisualEffects
        {
            get => m_ManageVisualEffects;
            set => m_ManageVisualEffects = value;
        }

        // VisualEffectsDirty

        private bool m_VisualEffectsDirty;

        // PreferredCiphers

        private string m_PreferredCiphers;

        public string PreferredCiphers
        {
            get => m_PreferredCiphers;
            set => m_PreferredCiphers = value;
        }

        // SupportedCiphers

        private string m_SupportedCiphers;

        /// <summary>
        /// Not set by any initializer, so it is null until assigned.
        /// </summary>
        public string SupportedCiphers
        {
            get => m_SupportedCiphers;
            set => m_SupportedCiphers = value;
        }

        // PreferUserMode

        private bool m_PreferUserMode;

        public bool PreferUserMode
        {
            get => m_PreferUserMode;
            set => m_PreferUserMode = value;
        }

        // CurrentProfileKey

        private string m_CurrentProfileKey;

        /// <summary>
        /// Accepts only a key that differs from the current one and that UserModeProfiles.ByKey
        /// finds. An unknown key is ignored, so the current profile always refers to a loaded
        /// profile once one is set through here.
        /// </summary>
        public string CurrentProfileKey
        {
            get => m_CurrentProfileKey;
            set
            {
                using (SimpleLock l = new SimpleLock(ref m_crit))
                {
                    // Needs the profile list, so it throws before InitializePlatform has created
                    // m_Profiles.
                    if (value != m_CurrentProfileKey && UserModeProfiles.ByKey(value) != null)
                    {
                        m_CurrentProfileKey = value;

                        l.Unlock();
                        NotifySettingsChanged(SettingsID.CurrentUserModeProfile);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false in every case. SerializeCommon writes currentUserModeProfile itself and
        /// does not consult this method.
        /// </summary>
        public bool ShouldSerializeCurrentUserModeProfile()
        {
            return false;
        }

        // HostNotifications
        private int m_HostNotifications;

        /// <summary>
        /// Notifies HOST_NOTIFICATIONS on every real change, including the restore that
        /// MergeSettings does when overwrite is false.
        /// </summary>
        public int HostNotifications
        {
            get => m_HostNotifications;
            set
            {
                using (SimpleLock l = new SimpleLock(ref m_crit))
                {
                    if (value != m_HostNotifications)
                    {
                        m_HostNotifications = value;

                        l.Unlock();
                        NotifySettingsChanged(SettingsID.HOST_NOTIFICATIONS);
                    }
                }
            }
        }

        // LockWorkstationOnDefault

        private bool m_LockWorkstationOnDefault;

        /// <summary>
        /// Persisted by SerializeCommon but, unlike most persisted fields, changed without lock or
        /// notification.
        /// </summary>
        public bool LockWorkstationOnDefault
        {
            get => m_LockWorkstationOnDefault;
            set => m_LockWorkstationOnDefault = value;
        }

        // AllowKernelMode

        private bool m_AllowKernelMode;

        public bool AllowKernelMode
        {
            get => m_AllowKernelMode;
            set => m_AllowKernelMode = value;
        }

        // AttachAtStartup

        private bool m_AttachAtStartup;

        public bool AttachAtStartup
        {
            get => m_AttachAtStartup;
            set => m_AttachAtStartup = value;
        }

        // CitrixDesktopOnly

        private bool m_CitrixDesktopOnly;

        public bool CitrixDesktopOnly
        {
            get => m_CitrixDesktopOnly;
            set => m_CitrixDesktopOnly = value;
        }

        // KernelModeWaitTimeoutMS

        private int m_KernelModeWaitTimeoutMS;

        public int KernelModeWaitTimeoutMS
        {
            get => m_KernelModeWaitTimeoutMS;
            set => m_KernelModeWaitTimeoutMS = value;
        }

        // KernelModeRingBufferSizeKB

        private int m_KernelModeRingBufferSizeKB;

        public int KernelModeRingBufferSizeKB
        {
            get => m_KernelModeRingBufferSizeKB;
            set => m_KernelModeRingBufferSizeKB = value;
        }

        // ServicesAllowed

        private int m_ServicesAllowed;

        public int ServicesAllowed
        {
            get => m_ServicesAllowed;
            set => m_ServicesAllowed = value;
        }

        // ServicesEnabled

        private int m_ServicesEnabled;

        public int ServicesEnabled
        {
            get => m_ServicesEnabled;
            set => m_ServicesEnabled = value;
        }

        // SensitiveToLockScreen

        private bool m_SensitiveToLockScreen;

        public bool SensitiveToLockScreen
        {
            get => m_SensitiveToLockScreen;
            set => m_SensitiveToLockScreen = value;
        }

        // ShowBugPanel

        private bool m_ShowBugPanel;

        /// <summary>
        /// Stores and notifies ShowBugPanel only on a real change. DeserializeCommon sets it to
        /// true whenever the key is absent.
        /// </summary>
        public bool ShowBugPanel
        {
            get => m_ShowBugPanel;
            set
            {
                using (SimpleLock l = new SimpleLock(ref m_crit))
                {
                    if (value != m_ShowBugPanel)
                    {
                        m_ShowBugPanel = value;

                        l.Unlock();
                        NotifySettingsChanged(SettingsID.ShowBugPanel);
                    }
                }
            }
        }

        // HostConsoleWatermark

        private int m_HostConsoleWatermark;

        public int HostConsoleWatermark
        {
            get => m_HostConsoleWatermark;
            set => m_HostConsoleWatermark = value;
        }

        // HostPIN

        private string m_HostPIN;

        /// <summary>
        /// A change is stored, written through to WorkstationConfig, and notified as HostPin.
        /// InitHostPIN sets the field without either step.
        /// </summary>
        public string HostPIN
        {
            get => m_HostPIN;
            set
            {
                using (SimpleLock l = new SimpleLock(ref m_crit))
                {

                    if (value != m_HostPIN)
                    {
                        m_HostPIN = value;
                        // Written under the lock so the two copies of the PIN change together.
                        WorkstationConfig.Instance.HostPIN = value;

                        l.Unlock();
                        NotifySettingsChanged(SettingsID.HostPin);
                    }

                }
            }
        }


        /// <summary>
        /// Sets the field only: WorkstationConfig is not updated and no event fires. ResetAll
        /// relies on this to restore the PIN without side effects.
        /// </summary>
        public void InitHostPIN(string pin)
        {
            m_HostPIN = pin;
        }

        // ShowPinPanel

        private bool m_ShowPinPanel;

        public bool ShowPinPanel
        {
            get => m_ShowPinPanel;
            set
            {
                using (SimpleLock l = new SimpleLock(ref m_crit))
                {
                    if (value != m_ShowPinPanel)
                    {
                        m_ShowPinPanel = value;

                        l.Unlock();
                        NotifySettingsChanged(SettingsID.ShowPinPanel);
                    }
                }
            }
        }

        // IsSettingSupported, IsSettingLocked

        private bool[] m_IsSettingSupported;
        private bool[] m_IsSettingLocked;

        /// <summary>
        /// Plain array lookup: IDs outside 0 to 67 throw IndexOutOfRangeException, and calling it
        /// before InitializePlatform throws NullReferenceException.
        /// </summary>
        public bool IsSettingSupported(int id)
        {
            return m_IsSettingSupported[id];
        }

        /// <summary>
        /// Returns a Record whose field i holds the flag for ID i, for IDs 1 to 67; ID 0 is not
        /// included.
        /// </summary>
        public Record IsSettingSupported()
        {
            Record record = new Record();
            for (uint i = 1; i <= 67; ++i)
                record.AddField(i, m_IsSettingSupported[i]);
            return record;
        }

        /// <summary>
        /// Valid IDs are 0 to 60 because the locked table has 61 slots; larger IDs throw.
        /// </summary>
        public bool IsSettingLocked(int id)
        {
            return m_IsSettingLocked[id];
        }

        /// <summary>
        /// Same layout as the supported Record, covering IDs 1 to 60.
        /// </summary>
        public Record IsSettingLocked()
        {
            Record record = new Record();
            for (uint i = 1; i <= 60; ++i)
                record.AddField(i, m_IsSettingLocked[i]);
            return record;
        }

        /// <summary>
        /// Builds four options: visual effects, key suppression, screen blanking, and an 8-byte
        /// mask block. Bits 0x10000, 0x20000 and 0x40000 mark each option as supported, and 0x1,
        /// 0x2 and 0x4 mark it as active. With the platform defaults, IDs 15, 1 and 3 are all
        /// unsupported, so the mask word stays 0 and all three values stay 0.
        /// </summary>
        public APPOPTION[] GetApplicationOptions()
        {
            // The two ref locals alias a[0] and a[1], so assigning them fills the array that
            // BlockCopy turns into bytes below.
            int[] a = new int[2];
            ref int capabilityMask = ref a[0];
            ref int applicationOptionsMask = ref a[1];

            capabilityMask = (int) License.Instance.CheckCapability('C');
            applicationOptionsMask = 0;
            int visualeffects = 0;
            int keysuppression = 0;
            int screenblanking = 0;
            // Example: with 15 supported, ManageVisualEffects 1 and VisualEffects 0xff, the mask
            // becomes 0x10001. With VisualEffects 0 it stays 0x10000: supported but not active.
            if (IsSettingSupported(15))
            {
                applicationOptionsMask |= 0x10000;
                int manage = ManageVisualEffects;
                visualeffects = VisualEffects;
                // The effects value is passed on even when management is off; only the active bit
                // depends on both.
                if (manage == 1 && visualeffects != 0)
                    applicationOptionsMask |= 0x1;
            }

            // Only a KeySuppression value of 1 sets the active bit; the mask never records other
            // values, but the value itself is sent in the option data.
            if (IsSettingSupported(1))
            {
                applicationOptionsMask |= 0x20000;
                keysuppression = KeySuppression;
                if (keysuppression == 1)
                    applicationOptionsMask |= 0x2;
            }

            if (IsSettingSupported(3))
            {
                applicationOptionsMask |= 0x40000;
                screenblanking = ScreenBlanking;
                if (screenblanking == 1)
                    applicationOptionsMask |= 0x4;
            }

            // Eight bytes hold the two 32-bit words: the capability mask first, then the
            // application options mask.
            byte[] maskbytes = new byte[8]; // 2*32
            // BlockCopy copies raw memory, so each word lands in the machine's byte order, least
            // significant byte first on little-endian hardware.
            System.Buffer.BlockCopy(a, 0, maskbytes, 0, maskbytes.Length);

            // Each data block is the 4-byte BitConverter form of the int, in machine byte order. A
            // value left at 0, because its setting is unsupported, still produces an option entry.
            var apps = new[]
            {
                new APPOPTION()
                {
                    AppOptionId = 32,
                    AppOptionData = BitConverter.GetBytes(visualeffects)
                },
                new APPOPTION()
                {
                    AppOptionId = 5,
                    AppOptionData = BitConverter.GetBytes(keysuppression)
                },
                new APPOPTION()
                {
                    AppOptionId = 7,
                    AppOptionData = BitConverter.GetBytes(screenblanking)
                },
                new APPOPTION()
                {
                    AppOptionId = 40,
                    AppOptionData = maskbytes
                },
            };
            // Returns the options in fixed order: IDs 32, 5, 7, then 40 carrying the two-word
            // mask.
            return apps;
        }

        #endregion Temporary
    }
}
