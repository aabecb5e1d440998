/*
 * Compares the stored facet value with RuleNumber as decimals, using the operator named by
 * OperatorId. Both values are parsed with the invariant culture, so "1,234.5" reads as 1234.5
 * whatever the server culture.
 */
using System;
using Microsoft.Extensions.Logging;
using Sitecore.GenericPersonalization.Rules.XConnect.Conditions.Abstract;
using Sitecore.GenericPersonalization.Rules.XConnect.Conditions.Contracts;

namespace Sitecore.GenericPersonalization.Rules.XConnect.Conditions
{
    public class NumberCondition : ConditionBase<decimal>, IOperatorCondition, INumberCondition
    {
        public NumberCondition(ILogger logger) : base(logger)
        {
        }

        public string OperatorId { get; set; }
        public string RuleNumber { get; set; }

        protected override bool GetParsedRuleValue(out decimal parsedRuleValue)
        {
            // Parsed with the invariant culture, just like the stored value.
            return Parser.TryParseFromString(RuleNumber, out parsedRuleValue);
        }

        protected override Func<decimal, decimal, bool> GetComparer()
        {
            // An OperatorId that maps to no supported operator throws NotSupportedException when
            // the comparer runs, not when it is created here.
            return Comparers.GetConditionOperatorComparer<decimal>(OperatorId);
        }
    }
}
