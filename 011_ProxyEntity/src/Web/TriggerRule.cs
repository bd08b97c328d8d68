/*
 * One trigger rule for display and editing: identity, type, event flags, action and permission
 * flags, plus its three parameter lists.
 */
using System;
using Proxy.Common.Resources;

namespace Proxy.Entity.Web
{
    public class TriggerRule : ProxyWebBase
    {
        public Guid RuleId;
        public bool IsEnabled;
        public string IsEnabledDisplay;
        public int RuleType;
        public string RuleTypeDisplay;
        public int EventFlags;
        public string EventFlagsDisplay;
        public string ActionName;
        public string ActionNameDisplay;
        public bool EditPermission;
        public bool DeletePermission;
        public TriggerParamCollection TriggerParams;
        public TriggerParamCollection TriggerExtraParams;
        /// <summary>
        /// TriggerAlertData looks up email and recording values in this list by exact parameter
        /// name.
        /// </summary>
        public TriggerParamCollection TriggerActionParams;

    }

    /// <summary>
    ///A collection of TriggerRule objects
    /// </summary>
    /// 
    public class TriggerRuleCollection : ProxyCollectionBase<TriggerRule>
    {
    }
}
