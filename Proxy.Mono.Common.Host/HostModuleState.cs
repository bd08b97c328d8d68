using System;

namespace Proxy.Mono.Common.Host
{
    /// <summary>
    /// How this host process was started: platform, mode, settings context and where its settings
    /// come from (web console, on-demand settings file, URL or blob, MDM). The agent fills one from
    /// its command line and copies it into Instance.
    /// </summary>
    public class HostModuleState
    {
        private static HostModuleState instance = new HostModuleState(HostServerPlatform.Linux, HostServerMode.Normal);

        public static HostModuleState Instance
        {
            get { return instance; }
        }

        public HostModuleState(HostServerPlatform platform, HostServerMode mode)
        {
            ServerPlatform = platform;
            ServerMode = mode;
        }

        public HostServerPlatform ServerPlatform { get; set; }
        public HostServerMode ServerMode { get; set; }
        public string Context { get; set; } = "";
        public string WebConsoleURL { get; set; } = "";
        public string WebConsolAppsURL { get; set; } = "";
        public string HODSettingsFile { get; set; } = "";
        public string HODSettingsUrl { get; set; } = "";
        public string HODSettingsBlob { get; set; } = "";
        public string HODVersion { get; set; } = "";
        public string MDMExternalSettingsUrl { get; set; } = "";
        public string MDMInternalSettingsUrl { get; set; } = "";
        public string GatewayWorkstationID { get; set; } = "";
        public int FromOtherInstance { get; set; }
        public bool FromCommandLine { get; set; }
        public bool RegisterURL { get; set; }
        public bool DebugMode { get; set; }
        public string DebugValue { get; set; }

        public void CopyFrom(HostModuleState other)
        {
            ServerPlatform = other.ServerPlatform;
            ServerMode = other.ServerMode;
            Context = other.Context;
            WebConsoleURL = other.WebConsoleURL;
            WebConsolAppsURL = other.WebConsolAppsURL;
            HODSettingsFile = other.HODSettingsFile;
            HODSettingsUrl = other.HODSettingsUrl;
            HODSettingsBlob = other.HODSettingsBlob;
            HODVersion = other.HODVersion;
            MDMExternalSettingsUrl = other.MDMExternalSettingsUrl;
            MDMInternalSettingsUrl = other.MDMInternalSettingsUrl;
            GatewayWorkstationID = other.GatewayWorkstationID;
            FromOtherInstance = other.FromOtherInstance;
            FromCommandLine = other.FromCommandLine;
            RegisterURL = other.RegisterURL;
            DebugMode = other.DebugMode;
            DebugValue = other.DebugValue;
        }

        public override string ToString()
        {
            return string.Format("Platform={0} Mode={1} Context={2} WebConsoleURL={3} HODSettingsFile={4} HODVersion={5} FromOtherInstance={6}",
                ServerPlatform, ServerMode, Context, WebConsoleURL, HODSettingsFile, HODVersion, FromOtherInstance);
        }
    }

    /// <summary>
    /// How the screen is captured for a viewer: image type and quality, polling and capture rates,
    /// bandwidth limit.
    /// </summary>
    public class UserModeProfile
    {
        public UserModeProfile(string description, int imageType, int imageQuality, int foregroundPollingFrequency,
            int backgroundPollingFrequency, int captureFrequency, int bandwidthLimit, string key)
        {
            Description = description;
            ImageType = imageType;
            ImageQuality = imageQuality;
            ForegroundPollingFrequency = foregroundPollingFrequency;
            BackgroundPollingFrequency = backgroundPollingFrequency;
            CaptureFrequency = captureFrequency;
            BandwidthLimit = bandwidthLimit;
            Key = key;
        }

        public string Key { get; set; }
        public string Description { get; set; }
        public int ImageType { get; set; }
        public int ImageQuality { get; set; }
        public int ForegroundPollingFrequency { get; set; }
        public int BackgroundPollingFrequency { get; set; }
        public int CaptureFrequency { get; set; }
        public int BandwidthLimit { get; set; }
    }

    /// <summary>
    /// The profile a capture runs with.
    /// </summary>
    public class CapturingProfile
    {
        public CapturingProfile(UserModeProfile profile)
        {
            Profile = profile;
        }

        public UserModeProfile Profile { get; set; }
    }
}
