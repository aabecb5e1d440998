/*
 * Compares the stored facet date with RuleDate by calendar day, using the operator named by
 * OperatorId. Both strings go through Parser, and the comparer drops the time of day before
 * comparing.
 */
using System;
using Microsoft.Extensions.Logging;
using Sitecore.GenericPersonalization.Rules.XConnect.Conditions.Abstract;
using Sitecore.GenericPersonalization.Rules.XConnect.Conditions.Contracts;

namespace Sitecore.GenericPersonalization.Rules.XConnect.Conditions
{
    public class DateCondition : ConditionBase<DateTime>, IOperatorCondition, IDateCondition
    {
        public DateCondition(ILogger logger) : base(logger)
        {
        }

        public string OperatorId { get; set; }
        public string RuleDate { get; set; }

        protected override bool GetParsedRuleValue(out DateTime parsedRuleValue)
        {
            // A null, empty or unparsable RuleDate fails here, so Evaluate logs a warning and
            // returns false.
            return Parser.TryParseFromString(RuleDate, out parsedRuleValue);
        }

        protected override Func<DateTime, DateTime, bool> GetComparer()
        {
            return Comparers.GetDateComparer(OperatorId);
        }
    }
}
