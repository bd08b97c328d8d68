/*
 * Describes a parameter that a trigger rule may take: its name, keyword, data type, value range
 * and property-changed flag.
 */
using System;
using Proxy.Common.Enums;
using Proxy.Common.Resources;

namespace Proxy.Entity.Web
{
    public class TriggerParamDescriptor : ProxyWebBase
    {
        public string ParamName;
        public AlertParamDataType ParamDataType;
        public string ParamKeyword;
        public string ParamDisplayName;
        public Object MinValue;
        public Object MaxValue;
        public UInt32 PropChangedFlag;

    }

    /// <summary>
    ///A collection of TriggerParamDescriptor objects
    /// </summary>
    /// 
    public class TriggerParamDescriptorCollection : ProxyCollectionBase<TriggerParamDescriptor>
    {
    }
}
