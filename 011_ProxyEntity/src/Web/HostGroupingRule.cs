/*
 * Represents one host grouping rule for the web UI, whose Content string is read differently
 * according to RuleType. TextOne and TextTwo split Content into the two fields an editor shows.
 * RuleTypeDisplay and EditRuleTitle localize the type name with BrowserLocale, and RuleDisplay and
 * RuleContentDisplay trim Content at its first pipe. Unknown rule types fall back to empty strings
 * or a plain title.
 */
using System;
using Proxy.Common.Enums;
using System.ComponentModel.DataAnnotations;
using Proxy.Common.Resources;
using Proxy.Common.Utils;

namespace Proxy.Entity.Web
{
    public class HostGroupingRule : ProxyWebBase
    {
        public DomainInfoCollection SearchDomains { get; set; }
        public string GatewayDomain { get; set; }

        public string BrowserLocale { get; set; }

        public String Content { get; set; }
        public String Group { get; set; }
        public String GroupName { get; set; }
        /// <summary>
        /// GroupName is kept in its stored form; this property runs it through
        /// ProxyUtils.DecodeString for display.
        /// </summary>
        public string GroupNameDisplay => ProxyUtils.DecodeString(GroupName);
        public String Key { get; set; }
        public HostGroupingRuleType RuleType { get; set; }
        public DataState DataState { get; set; }
        public Boolean ExtraInfo { get; set; }

        /// <summary>
        /// First field of Content by rule type: pre-mapped group and AD subgroup rules return
        /// Content whole, tag rules return the text before the first comma, and subnet rules return
        /// the text before the first opening parenthesis.
        /// </summary>
        public String TextOne
        {
            get
            {
                if (RuleType == HostGroupingRuleType.PreMappedGroup)
                {
                    return Content;
                }
                else if (RuleType == HostGroupingRuleType.DomainTag)
                {
                    if (!String.IsNullOrEmpty(Content))
                    {
                        String[] tags = Content.Split(',');

                        return tags[0];
                    }
                    return String.Empty;
                }
                else if (RuleType == HostGroupingRuleType.Subnet)
                {
                    if (!String.IsNullOrEmpty(Content))
                    {
                        return Content.Substring(0, Content.IndexOf('('));
                    }
                    return String.Empty;
                }
                else if (RuleType == HostGroupingRuleType.ADSubGroup)
                {
                    return Content;
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// Second field of Content: tag rules return the text between the first and second commas,
        /// subnet rules return the text inside the parentheses, and other types return nothing. An
        /// empty subnet rule reports "0" rather than an empty string.
        /// </summary>
        public String TextTwo
        {
            get
            {
                if (RuleType == HostGroupingRuleType.PreMappedGroup)
                {
                    return String.Empty;
                }
                else if (RuleType == HostGroupingRuleType.DomainTag)
                {
                    if (!String.IsNullOrEmpty(Content))
                    {
                        String[] text = Content.Split(',');

                        // Example: "alpha,beta" gives "beta"; any text after a second comma is
                        // dropped.
                        return text[1];
                    }
                    return String.Empty;
                }
                else if (RuleType == HostGroupingRuleType.Subnet)
                {
                    if (!String.IsNullOrEmpty(Content))
                    {
                        return Content.Substring(Content.IndexOf('(') + 1, Content.IndexOf(')') - (Content.IndexOf('(') + 1));
                    }
                    return "0";
                }
                else if (RuleType == HostGroupingRuleType.ADSubGroup)
                {
                    return String.Empty;
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// Looks up the type's resource string for BrowserLocale; EditRuleTitle uses the same four
        /// resource keys, so renaming a key means changing both properties.
        /// </summary>
        public String RuleTypeDisplay
        {
            get
            {
                if (RuleType == HostGroupingRuleType.PreMappedGroup)
                {
                    return LocalizeManager.Localize.LocalizeString("IDS_HOSTGROUPINGRULE_AD", BrowserLocale);
                }
                else if (RuleType == HostGroupingRuleType.DomainTag)
                {
                    return LocalizeManager.Localize.LocalizeString("IDS_HOSTGROUPINGRULE_TAG", BrowserLocale);
                }
                else if (RuleType == HostGroupingRuleType.Subnet)
                {
                    return LocalizeManager.Localize.LocalizeString("IDS_HOSTGROUPINGRULE_IPV4", BrowserLocale);
                }
                else if (RuleType == HostGroupingRuleType.ADSubGroup)
                {
                    return LocalizeManager.Localize.LocalizeString("IDS_HOSTGROUPINGRULE_ADSG", BrowserLocale);
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// Puts the localized type name between the literal words "Edit" and "Rule", which are not
        /// localized; an unknown type gives "Edit Rule".
        /// </summary>
        public String EditRuleTitle
        {
            get
            {
                if (RuleType == HostGroupingRuleType.PreMappedGroup)
                {
                    return String.Format("{0} {1} {2}", "Edit", LocalizeManager.Localize.LocalizeString("IDS_HOSTGROUPINGRULE_AD", BrowserLocale), "Rule");
                }
                else if (RuleType == HostGroupingRuleType.DomainTag)
                {
                    return String.Format("{0} {1} {2}", "Edit", LocalizeManager.Localize.LocalizeString("IDS_HOSTGROUPINGRULE_TAG", BrowserLocale), "Rule");
                }
                else if (RuleType == HostGroupingRuleType.Subnet)
                {
                    return String.Format("{0} {1} {2}", "Edit", LocalizeManager.Localize.LocalizeString("IDS_HOSTGROUPINGRULE_IPV4", BrowserLocale), "Rule");
                }
                else if (RuleType == HostGroupingRuleType.ADSubGroup)
                {
                    return String.Format("{0} {1} {2}", "Edit", LocalizeManager.Localize.LocalizeString("IDS_HOSTGROUPINGRULE_ADSG", BrowserLocale), "Rule");
                }
                return "Edit Rule";
            }
        }

        public string RuleDisplay
        {
            get
            {
                String label = Content;
                // The cut happens only when the pipe comes after the first character: "tag|x"
                // becomes "tag", but "|x" stays whole because position 0 fails the test.
                int pipe_pos = label.IndexOf('|');
                if (pipe_pos > 0)
                {
                    label = label.Substring(0, pipe_pos);
                }
                // Example: Content "tag|x" and GroupName "Lab" give "tag, Lab".
                return String.Format("{0}, {1}", label, GroupName);
            }
        }

        public string RuleContentDisplay
        {
            get
            {
                // Same pipe trimming as RuleDisplay, but without the group name appended.
                String label = Content;
                int pipe_pos = label.IndexOf('|');
                if (pipe_pos > 0)
                {
                    label = label.Substring(0, pipe_pos);
                }
                return label;
            }
        }
    }

    public class HostGroupingRuleCollection : ProxyCollectionBase<HostGroupingRule>
    {
    }
}
