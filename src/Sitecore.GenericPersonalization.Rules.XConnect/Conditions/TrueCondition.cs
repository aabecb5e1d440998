/*
 * Evaluates true only when the stored facet value parses as the boolean true, such as "True" or
 * "true". A missing or non-boolean value gives false.
 */
using System;
using Microsoft.Extensions.Logging;
using Sitecore.GenericPersonalization.Rules.XConnect.Conditions.Abstract;
using Sitecore.GenericPersonalization.Rules.XConnect.Conditions.Contracts;

namespace Sitecore.GenericPersonalization.Rules.XConnect.Conditions
{
    public class TrueCondition : ConditionBase<bool>
    {
        public TrueCondition(ILogger logger) : base(logger)
        {
        }

        protected override bool GetParsedRuleValue(out bool parsedRuleValue)
        {
            // The rule side is fixed at true, so only AreaName and Key need setting.
            parsedRuleValue = true;
            return true;
        }

        protected override Func<bool, bool, bool> GetComparer()
        {
            return Comparers.GetBoolComparer();
        }
    }
}
