/*
 * View model for a step-by-step trigger (alert) rule editor. It holds the rule being edited, the
 * available parameter and action descriptors, and paging state. Its computed properties read the
 * rule's TriggerActionParams by name to pre-fill the email and recording fields.
 */
using System;
using System.Linq;
using Proxy.Common.Resources;
using Proxy.Common.Enums;

namespace Proxy.Entity.Web
{
    public class TriggerAlertData : ProxyWebBase
    {
        /// <summary>
        /// Null by default, but every computed property below dereferences it and its
        /// TriggerActionParams, so both must be assigned before any of them is read.
        /// </summary>
        public TriggerRule TriggerRule = null;
        public string TriggerRuleSummary;
        public TriggerParamDescriptorCollection TriggerParamList;
        public TriggerParamDescriptorCollection TriggerParamExList;
        public TriggerActionDescriptorCollection TriggerActionList;
        public bool EventFlagAdded;
        public bool EventFlagDeleted;
        public bool EventFlagModified;
        public PropertyFlags ModifiedPropertyFlags;
        public string RuleTypeSelection;
        public string ActionTypeSelection;
        public string ParameterReplacement;
        public string PropertyChangedFlag;
        /// <summary>
        /// Wizard position, used together with Previous, Next and NextButtonText.
        /// </summary>
        public int StepNumber;
        public bool IsNewRecord;
        public string Previous;
        public string Next;
        public string NextButtonText;

        public string EmailToLabel;
        public string EmailSubjectLabel;
        public string EmailBodyLabel;
        public string RecDurationLabel;
        public string RecHostLabel;
        public string RecExtnTagLabel;

        /// <summary>
        /// Returns "nodisplay" only for the RecordingCompleted rule type and an empty string
        /// otherwise; EventFlagModifiedDisplay applies the same rule.
        /// </summary>
        public string EventFlagDeletedDisplay
        {
            get
            {
                if (this.TriggerRule.RuleType != (int)RuleType.RecordingCompleted)
                    return string.Empty;
                else
                    return "nodisplay";
            }
        }

        public string EventFlagModifiedDisplay
        {
            get
            {
                if (this.TriggerRule.RuleType != (int)RuleType.RecordingCompleted)
                    return string.Empty;
                else
                    return "nodisplay";
            }
        }

        public string EmailTo
        {
            get
            {
                // Takes the first action parameter whose name is exactly "to"; string.Equals is
                // ordinal and case-sensitive, so "To" would not match.
                var publicProperty = this.TriggerRule.TriggerActionParams.FirstOrDefault(e => e.ParamName.Equals("to"));
                if (publicProperty != null) return publicProperty.ParamValue;
                else return string.Empty;
            }
        }

        public string EmailSubject
        {
            get
            {
                var publicProperty = this.TriggerRule.TriggerActionParams.FirstOrDefault(e => e.ParamName.Equals("subject"));
                if (publicProperty != null) return publicProperty.ParamValue;
                else return string.Empty;
            }
        }

        public string EmailBody
        {
            get
            {
                var publicProperty = this.TriggerRule.TriggerActionParams.FirstOrDefault(e => e.ParamName.Equals("body"));
                if (publicProperty != null) return publicProperty.ParamValue;
                else return string.Empty;
            }
        }

        /// <summary>
        /// The "duration" parameter holds seconds and is returned as whole minutes by integer
        /// division: "150" gives 2 and "59" gives 0. A missing or non-numeric value gives 0.
        /// </summary>
        public int RecordingDuration
        {
            get
            {
                int durationSeconds = 0;
                var publicProperty = this.TriggerRule.TriggerActionParams.FirstOrDefault(e => e.ParamName.Equals("duration"));
                if ((publicProperty != null) && (int.TryParse(publicProperty.ParamValue, out durationSeconds))) return durationSeconds / 60;
                else return 0;
            }
        }

        public string RecordingHost
        {
            get
            {
                var publicProperty = this.TriggerRule.TriggerActionParams.FirstOrDefault(e => e.ParamName.Equals("host"));
                if (publicProperty != null) return publicProperty.ParamValue;
                else return string.Empty;
            }
        }

        public string ExtnTag
        {
            get
            {
                // Matches the exact name "extensiontag"; if no parameter has that name, an empty
                // string is returned.
                var publicProperty = this.TriggerRule.TriggerActionParams.FirstOrDefault(e => e.ParamName.Equals("extensiontag"));
                if (publicProperty != null) return publicProperty.ParamValue;
                else return string.Empty;
            }
        }

    }
}
