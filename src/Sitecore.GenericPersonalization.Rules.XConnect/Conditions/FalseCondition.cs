/*
 * Evaluates true only when the stored facet value parses as the boolean false. A missing or
 * non-boolean value makes Evaluate return false.
 */
using System;
using Microsoft.Extensions.Logging;
using Sitecore.GenericPersonalization.Rules.XConnect.Conditions.Abstract;
using Sitecore.GenericPersonalization.Rules.XConnect.Conditions.Contracts;

namespace Sitecore.GenericPersonalization.Rules.XConnect.Conditions
{
    public class FalseCondition : ConditionBase<bool>
    {
        public FalseCondition(ILogger logger) : base(logger)
        {
        }

        protected override bool GetParsedRuleValue(out bool parsedRuleValue)
        {
            // The rule side is fixed at false, so only AreaName and Key need setting.
            parsedRuleValue = false;
            return true;
        }

        protected override Func<bool, bool, bool> GetComparer()
        {
            return Comparers.GetBoolComparer();
        }
    }
}
