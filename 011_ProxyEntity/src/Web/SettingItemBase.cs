using System;
using System.Linq;
using Proxy.Common.Enums;
using Proxy.Common.Resources;
using Proxy.Common.Utils;

namespace Proxy.Entity.Web
{
    /// <summary>
    /// Gateway-side twin of HostSettingItemBase: a named setting of one SettingGroup.
    /// </summary>
    public abstract class SettingItemBase
    {
        public string Name { get; set; }
        public SettingGroup Group { get; set; }

        // The HTTP request's #1 prioritized locale; used for localization
        public string BrowserLocale { get; set; }

        protected string YesNo(bool value)
        {
            return LocalizeManager.Localize.LocalizeString(value ? "IDS_YES" : "IDS_NO", BrowserLocale);
        }
    }

    public class StringSettingItem : SettingItemBase
    {
        public StringSettingItem(string name, SettingGroup group, string value)
        {
            Name = name;
            Group = group;
            Value = value;
        }
        public string Value { get; set; }
    }

    public class IntSettingItem : SettingItemBase
    {
        public IntSettingItem(string name, SettingGroup group, int value)
        {
            Name = name;
            Group = group;
            Value = value;
        }
        public int Value { get; set; }
    }

    public class BoolSettingItem : SettingItemBase
    {
        public BoolSettingItem(string name, SettingGroup group, bool value, string locale)
        {
            Name = name;
            Group = group;
            Value = value;
            BrowserLocale = locale;
        }
        public bool Value { get; set; }
        public string DisplayValue => YesNo(Value);
    }

    /// <summary>
    /// A secret (the SMTP password) that the gateway never reads back; it holds only what the
    /// console sets.
    /// </summary>
    public class SecureStringSettingItem : SettingItemBase
    {
        public SecureStringSettingItem(string name, SettingGroup group)
        {
            Name = name;
            Group = group;
        }
        public string Value { get; set; }
    }

    public class AuditFileRolloverSettingItem : SettingItemBase
    {
        public int Value { get; set; }

        public string DisplayValue
        {
            get
            {
                switch ((AuditFileRollover)Value)
                {
                    case AuditFileRollover.auditFileRolloverMin: return "Every 6 hours";
                    case AuditFileRollover.auditFileRolloverDaily: return "Daily";
                    case AuditFileRollover.auditFileRolloverWeekly: return "Weekly";
                    default: return "Every " + Value + " hours";
                }
            }
        }
    }

    public class HostManagementSettingItem : SettingItemBase
    {
        public int Value { get; set; }

        /// <summary>
        /// Hosts are managed (moved into the default group) when the policy manages workstations.
        /// </summary>
        public bool AutoMoveHosts => (Value & (int)HostManagement.ManageWorkstations) != 0;
    }

    public class ProtocolSettingItem : SettingItemBase
    {
        public GatewayProtocolDescriptor Value { get; set; }
    }

    public class ProfileSettingItem : SettingItemBase
    {
        public GatewayUserModeProfile Value { get; set; }

        /// <summary>
        /// Reads a profile from its JSON form (GatewayUserModeProfile.ToJson); empty text gives
        /// the custom profile "0" with no settings.
        /// </summary>
        public static GatewayUserModeProfile Parse(string json)
        {
            return GatewayUserModeProfile.FromJson(json);
        }
    }

    public class OnDemandAppsUrlSettingItem : SettingItemBase
    {
        public int Value { get; set; }
    }

    public class HostPermissionSettingItem : SettingItemBase
    {
        public int Value { get; set; }

        public string DisplayValue
        {
            get
            {
                switch ((HostPermission)Value)
                {
                    case HostPermission.PermitRequest:
                        return LocalizeManager.Localize.LocalizeString("IDC_PERMISSIONREQUEST", BrowserLocale);
                    case HostPermission.PermitGrant:
                        return LocalizeManager.Localize.LocalizeString("IDC_PERMISSIONGRANTED", BrowserLocale);
                    default:
                        return LocalizeManager.Localize.LocalizeString("IDC_NOPERMISSIONREQD", BrowserLocale);
                }
            }
        }
    }

    public class HODFileDeliveryModeSettingItem : SettingItemBase
    {
        public int Value { get; set; }
        public string DisplayValue => ((HODFileDeliveryMode)Value).ToString();
    }

    public class HodExtensionTagSettingItem : SettingItemBase
    {
        public string Value { get; set; }
    }

    public class HodContextModeSettingItem : SettingItemBase
    {
        public int Value { get; set; }
        public string DisplayValue => (HodContextMode)Value == HodContextMode.OnDemand ? "On demand" : ((HodContextMode)Value).ToString();
    }

    public class HostServicesEnabledSettingItem : SettingItemBase
    {
        public int Value { get; set; }

        /// <summary>
        /// The names of the enabled services, comma separated.
        /// </summary>
        public string DisplayValue => HostServicesEnabledItem.ServiceNames(Value);
    }

    public class HostGroupingRuleItem : SettingItemBase
    {
        public HostGroupingRuleCollection Value { get; set; }
        public string GlobalHostGroupingGroup { get; set; }
        public int GlobalHostGroupingPolicy { get; set; }

        public string GroupPolicyDisplay
        {
            get
            {
                switch ((HostGroupingPolicy)GlobalHostGroupingPolicy)
                {
                    case HostGroupingPolicy.hostgrouppolicyManagement: return "Use grouping to manage hosts";
                    case HostGroupingPolicy.hostgrouppolicyRuleGroupsOnly: return "Use grouping to assign permissions on hosts";
                    case HostGroupingPolicy.hostgrouppolicyAdditiveOnly: return "Use grouping to assign host permissions on every host";
                    case HostGroupingPolicy.hostgrouppolicyManageIfMatched: return "Use grouping to assign permissions on and manage matching hosts";
                    default: return GlobalHostGroupingPolicy.ToString();
                }
            }
        }
    }

    public class AutoRecordingGroupsList : SettingItemBase
    {
        public string Value { get; set; }
        public bool AutoRecordingEnabled { get; set; }
        public string GroupsDisplayList => string.IsNullOrEmpty(Value) ? "None" : string.Join(", ", Value.Split(',').Select(p => p.Trim()));
    }

    public class AutoRecordingUsersList : SettingItemBase
    {
        public ProxyAccountCollection Value { get; set; }
        public DataState DataState { get; set; }
        public string UsersDisplayList => Value == null || Value.Count == 0 ? "None" : string.Join(", ", Value.Select(p => string.IsNullOrEmpty(p.DisplayName) ? p.AccountName : p.DisplayName));
    }
}
