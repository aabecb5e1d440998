/*
 * Lists the operators that the generic comparer maps onto CompareTo results; Unknown makes it
 * throw.
 */
namespace Sitecore.GenericPersonalization.Rules.XConnect.Shims
{
    internal enum ConditionOperator
    {
        Unknown = 0,
        Equal = 1,
        GreaterThanOrEqual = 2,
        GreaterThan = 3,
        LessThanOrEqual = 4,
        LessThan = 5,
        NotEqual = 6
    }

}
