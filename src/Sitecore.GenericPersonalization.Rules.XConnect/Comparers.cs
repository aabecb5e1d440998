/*
 * Builds the comparison delegates that the condition classes apply to a parsed facet value (left)
 * and a parsed rule value (right). Numeric and date comparisons map an operator id onto the sign
 * of CompareTo. The date variants first strip the time of day, and the range variant tests
 * inclusive bounds. String comparison is passed to Shims.ConditionsUtility together with its
 * operator id. Each factory returns a new delegate, and operator ids are resolved only when that
 * delegate runs.
 */
using System;

namespace Sitecore.GenericPersonalization.Rules.XConnect
{
    internal static class Comparers
    {
        internal static Func<string, string, bool> GetStringComparer(string stringConditionOperatorId)
        {
            return (left, right) => Shims.ConditionsUtility.CompareStrings(left, right, stringConditionOperatorId);
        }

        internal static Func<T, T, bool> GetConditionOperatorComparer<T>(string operatorId) where T : IComparable
        {
            return (left, right) =>
            {
                // The sign of CompareTo carries the result: for decimals, 5 against 3 gives a
                // positive value, so GreaterThan, GreaterThanOrEqual and NotEqual are true.
                int comparisonResult = left.CompareTo(right);
                // The lookup happens on every call, so an unknown id surfaces as
                // NotSupportedException at evaluation time, not when the comparer is built.
                var conditionOperator = Shims.ConditionsUtility.GetConditionOperatorById(operatorId);
                switch (conditionOperator)
                {
                    case Shims.ConditionOperator.Equal:
                        return comparisonResult == 0;
                    case Shims.ConditionOperator.GreaterThanOrEqual:
                        return comparisonResult >= 0;
                    case Shims.ConditionOperator.GreaterThan:
                        return comparisonResult > 0;
                    case Shims.ConditionOperator.LessThanOrEqual:
                        return comparisonResult <= 0;
                    case Shims.ConditionOperator.LessThan:
                        return comparisonResult < 0;
                    case Shims.ConditionOperator.NotEqual:
                        return comparisonResult != 0;
                    default:
                        throw new NotSupportedException($"ConditionOperator of value {conditionOperator} and id {operatorId} is not supported");
                }
            };
        }

        internal static Func<DateTime, DateTime, bool> GetDateComparer(string operatorId)
        {
            return (left, right) => {
                // Reset DateTime to just date without any time
                var facetDate = left.Date;
                var ruleDate = right.Date;
                // Example: 2024-03-15 23:59 against 2024-03-15 00:00 with Equal gives true,
                // because both become 2024-03-15.
                return GetConditionOperatorComparer<DateTime>(operatorId)(facetDate, ruleDate);
            };
        }

        internal static Func<DateTime, (DateTime, DateTime), bool> GetDateRangeBetweenComparer()
        {
            return (date, dateRange) => {
                var dateStart = dateRange.Item1.Date;
                var dateEnd = dateRange.Item2.Date;
                // Reset DateTime to just date without any time
                var facetDate = date.Date;
                // Both bounds are inclusive and time-free, so a facet date of 2024-03-31 18:00
                // matches a range that ends at 2024-03-31 00:00.
                return dateStart <= facetDate && facetDate <= dateEnd;
            };
        }

        internal static Func<bool, bool, bool> GetBoolComparer()
        {
            // Used by TrueCondition and FalseCondition, whose rule side is a fixed boolean.
            return (left, right) => left == right;
        }
    }
}
