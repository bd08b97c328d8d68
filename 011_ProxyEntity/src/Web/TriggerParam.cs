/*
 * One stored parameter of a trigger rule, tied to its rule by RuleId and carrying type, value and
 * edit state.
 */
using System;
using Proxy.Common.Enums;
using Proxy.Common.Resources;
namespace Proxy.Entity.Web
{
    public class TriggerParam : ProxyWebBase
    {
        public Guid RuleId;
        public string ParamName;
        public string ParamValue;
        public string ParamDisplayName;
        public TriggerParamType ParamType;
        public AlertParamDataType ParamDataType;
        public DataState DataState;
    }

    /// <summary>
    ///A collection of TriggerParam objects
    /// </summary>
    /// 
    public class TriggerParamCollection : ProxyCollectionBase<TriggerParam>
    {
    }
}
