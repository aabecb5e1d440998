/*
 * Lists string comparison operators by numeric value: equality, case-insensitive equality, their
 * negations, substring, regular expression, prefix and suffix matches.
 */
namespace Sitecore.GenericPersonalization.Rules.XConnect.Shims
{
    internal enum StringConditionOperator
    {
        Unknown = 0,
        Equals = 1,
        CaseInsensitivelyEquals = 2,
        NotEqual = 3,
        NotCaseInsensitivelyEquals = 4,
        Contains = 5,
        MatchesRegularExpression = 6,
        StartsWith = 7,
        EndsWith = 8
    }

}
