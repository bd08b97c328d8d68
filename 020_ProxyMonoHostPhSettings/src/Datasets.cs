using System;
using System.Collections.Generic;
using System.Linq;
using Proxy.Mono.Transport.MsgServer;

namespace Proxy.Mono.Host.PhSettings
{
    // The host's tables that gateways read through a message server's database target. Each Init
    // registers the table with its rows, made from the current settings, status and licence.

    public static class SettingsDataset
    {
        public static void Init(DbDirectory directory)
        {
            directory.Register("Settings", () => new object[] { Row(Settings.Instance.SaveSettings()) });
        }

        internal static Record Row(params object[] values)
        {
            var record = new Record();
            for (int i = 0; i < values.Length; ++i)
                record.AddField((uint)i, Convert.ToString(values[i], System.Globalization.CultureInfo.InvariantCulture));
            return record;
        }
    }

    public static class ProtocolDataset
    {
        public static void Init(DbDirectory directory)
        {
            directory.Register("Protocols", () => Settings.Instance.Protocols.CopyToArray()
                .Select(p => SettingsDataset.Row(p.Name, p.Port, p.IsEnabled ? 1 : 0, p.ListenerAddressBindings)));
        }
    }

    public static class HostInfoForGatewayDataset
    {
        public static void Init(DbDirectory directory)
        {
            directory.Register("HostInfoForGateway", () => new object[] { Status.Instance.Record });
        }
    }

    public static class GatewayConfigDataset
    {
        public static void Init(DbDirectory directory)
        {
            directory.Register("GatewayConfigs", () => Settings.Instance.GatewayConfigs.CopyToArray()
                .Select(g => SettingsDataset.Row(g.Key, g.StationSpecifier, g.ProtocolForSerialization, g.Port, g.ControlMode, g.SettingsContext)));
        }
    }

    public static class UserModeProfileDataset
    {
        public static void Init(DbDirectory directory)
        {
            directory.Register("UserModeProfiles", () => Settings.Instance.UserModeProfiles
                .Select(p => SettingsDataset.Row(p.Key, p.Description, p.ImageType, p.ImageQuality, p.CaptureFrequency, p.BandwidthLimit)));
        }
    }

    public static class LicenseSummaryDataset
    {
        public static void Init(DbDirectory directory)
        {
            directory.Register("LicenseSummary", () => new object[] { SettingsDataset.Row(License.Instance.CheckCapability('C')) });
        }
    }

    public static class LicenseDataset
    {
        public static void Init(DbDirectory directory)
        {
            directory.Register("License", () => new object[] { SettingsDataset.Row("C", License.Instance.CheckCapability('C')) });
        }
    }
}
