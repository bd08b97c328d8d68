/*
 * Form model for editing a single trigger parameter inside the same step-by-step wizard as
 * TriggerAlertData, including its allowed value range.
 */
using System;
using Proxy.Common.Resources;
using Proxy.Common.Enums;

namespace Proxy.Entity.Web
{
    public class TriggerParamData : ProxyWebBase
    {
        public Guid RuleId;
        public string ParamName;
        public string ParamDisplayName;
        public TriggerParamType ParamType;
        public AlertParamDataType ParamDataType;
        public string ParamValue;
        public string ParamTypeSelection;
        public int StepNumber;
        public bool IsNewRecord;
        public string Previous;
        public string Next;
        public string NextButtonText;
        /// <summary>
        /// Typed as object, so the bounds can hold values of whatever type ParamDataType names.
        /// </summary>
        public Object LowerBound;
        public Object UpperBound;
    }
}
