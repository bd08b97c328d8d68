/*
 * Describes one trigger action: its internal and database names, display text and the parameter
 * descriptors it accepts.
 */
namespace Proxy.Entity.Web
{
    public class TriggerActionDescriptor : ProxyWebBase
    {
        public string RuleActionName;
        public string DatabaseRuleActionName;
        public string RuleActionDisplay;
        public TriggerParamDescriptorCollection TriggerActionParamsList;
    }

    /// <summary>
    ///A collection of TriggerActionDescriptor objects
    /// </summary>
    /// 
    public class TriggerActionDescriptorCollection : ProxyCollectionBase<TriggerActionDescriptor>
    {
    }
}
