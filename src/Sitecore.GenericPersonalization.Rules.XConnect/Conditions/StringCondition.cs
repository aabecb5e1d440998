/*
 * Compares the stored facet string with RuleString, using the string operator named by OperatorId
 * through Shims.ConditionsUtility.CompareStrings.
 */
using System;
using Microsoft.Extensions.Logging;
using Sitecore.GenericPersonalization.Rules.XConnect.Conditions.Abstract;
using Sitecore.GenericPersonalization.Rules.XConnect.Conditions.Contracts;

namespace Sitecore.GenericPersonalization.Rules.XConnect.Conditions
{
    public class StringCondition : ConditionBase<string>, IOperatorCondition, IStringCondition
    {
        public StringCondition(ILogger logger) : base(logger)
        {
        }

        public string OperatorId { get; set; }
        public string RuleString { get; set; }

        protected override bool GetParsedRuleValue(out string parsedRuleValue)
        {
            // The rule string is taken as it is and never fails, so even a null RuleString reaches
            // the comparer.
            parsedRuleValue = RuleString;
            return true;
        }

        protected override Func<string, string, bool> GetComparer()
        {
            return Comparers.GetStringComparer(OperatorId);
        }
    }
}
