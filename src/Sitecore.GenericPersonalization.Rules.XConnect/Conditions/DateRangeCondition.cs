/*
 * Checks whether the stored facet date lies between RuleStartDate and RuleEndDate, both ends
 * included, comparing calendar days only.
 */
using System;
using Microsoft.Extensions.Logging;
using Sitecore.GenericPersonalization.Rules.XConnect.Conditions.Abstract;
using Sitecore.GenericPersonalization.Rules.XConnect.Conditions.Contracts;

namespace Sitecore.GenericPersonalization.Rules.XConnect.Conditions
{
    public class DateRangeCondition : ConditionBase<DateTime, (DateTime, DateTime)>, IDateRangeCondition
    {
        public DateRangeCondition(ILogger logger) : base(logger)
        {
        }

        public string RuleStartDate { get; set; }
        public string RuleEndDate { get; set; }

        protected override bool GetParsedRuleValue(out (DateTime, DateTime) parsedRuleValue)
        {
            // Both ends must parse; if either fails, Evaluate logs a warning and returns false.
            return Parser.TryParseDateTimeRange((RuleStartDate, RuleEndDate), out parsedRuleValue);
        }

        protected override Func<DateTime, (DateTime, DateTime), bool> GetComparer()
        {
            // A start later than the end makes the check false for every date.
            return Comparers.GetDateRangeBetweenComparer();
        }
    }
}
