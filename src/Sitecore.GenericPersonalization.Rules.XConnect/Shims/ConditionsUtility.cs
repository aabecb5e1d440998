/*
 * Maps the host's rule operator ids to operator values and evaluates string conditions with them.
 * Ids are matched as exact, case-sensitive strings, so an id in another letter case or without
 * braces falls to Unknown. CompareStrings resolves its id through GetStringConditionOperatorById
 * before comparing. GetConditionOperatorById only resolves an id and performs no comparison
 * itself.
 */
namespace Sitecore.GenericPersonalization.Rules.XConnect.Shims
{
  using System;
  using System.Text.RegularExpressions;

  /// <summary>
  /// Resolves the host's rule operator ids, compared as given, and applies string operators.
  /// </summary>
  internal static class ConditionsUtility
  {
    internal static ConditionOperator GetConditionOperatorById(string conditionOperatorId)
    {
      // A null id matches no case and reaches default, giving Unknown.
      switch (conditionOperatorId)
      {
        case "{066602E2-ED1D-44C2-A698-7ED27FD3A2CC}":
          return ConditionOperator.Equal;
        case "{814EF7D0-1639-44FD-AEEF-735B5AC14425}":
          return ConditionOperator.GreaterThanOrEqual;
        case "{B88CD556-082E-4385-BB76-E4D1B565F290}":
          return ConditionOperator.GreaterThan;
        case "{2E1FC840-5919-4C66-8182-A33A1039EDBF}":
          return ConditionOperator.LessThanOrEqual;
        case "{E362A3A4-E230-4A40-A7C4-FC42767E908F}":
          return ConditionOperator.LessThan;
        case "{3627ED99-F454-4B83-841A-A0194F0FB8B4}":
          return ConditionOperator.NotEqual;
        default:
          return ConditionOperator.Unknown;
      }
    }

    /// <summary>
    /// The first value is the stored one, the second the rule's; a null value or an Unknown
    /// operator compares false.
    /// </summary>
    internal static bool CompareStrings(string first, string second, string operatorId)
    {
      // This check runs before the operator is resolved, so a null value gives false even for the
      // two not-equal operators, where null and a non-null value would otherwise differ.
      if (first == null || second == null)
      {
        return false;
      }

      switch (GetStringConditionOperatorById(operatorId))
      {
        case StringConditionOperator.Equals:
          // Ordinal comparison compares UTF-16 code units with no culture rules, so "Straße" and
          // "Strasse" are not equal.
          return string.Equals(first, second, StringComparison.Ordinal);
        case StringConditionOperator.CaseInsensitivelyEquals:
          // OrdinalIgnoreCase folds case one character at a time, so "ABC" and "abc" are equal.
          return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
        case StringConditionOperator.NotEqual:
          return !string.Equals(first, second, StringComparison.Ordinal);
        case StringConditionOperator.NotCaseInsensitivelyEquals:
          return !string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
        case StringConditionOperator.Contains:
          // An empty rule value is contained in every stored value, and every stored value starts
          // and ends with it, so Contains, StartsWith and EndsWith all give true for "".
          return first.Contains(second, StringComparison.Ordinal);
        case StringConditionOperator.MatchesRegularExpression:
          // The rule value is the pattern and the stored value is the input. With default options
          // the match is case-sensitive and unanchored, so "b" matches "abc". An invalid pattern
          // throws ArgumentException, which is not caught here.
          return Regex.IsMatch(first, second);
        case StringConditionOperator.StartsWith:
          return first.StartsWith(second, StringComparison.Ordinal);
        case StringConditionOperator.EndsWith:
          return first.EndsWith(second, StringComparison.Ordinal);
        default:
          return false;
      }
    }

    private static StringConditionOperator GetStringConditionOperatorById(string operatorId)
    {
      switch (operatorId)
      {
        case "{10537C58-1684-4CAB-B4C0-40C10907CE31}":
          return StringConditionOperator.Equals;
        case "{537244C2-3A3F-4B81-A6ED-02AF494C0563}":
          return StringConditionOperator.CaseInsensitivelyEquals;
        case "{A6AC5A6B-F409-48B0-ACE7-C3E8C5EC6406}":
          return StringConditionOperator.NotEqual;
        case "{6A7294DF-ECAE-4D5F-A8D2-C69CB1161C09}":
          return StringConditionOperator.NotCaseInsensitivelyEquals;
        case "{2E67477C-440C-4BCA-A358-3D29AED89F47}":
          return StringConditionOperator.Contains;
        case "{F8641C26-EE27-483C-9FEA-35529ECC8541}":
          return StringConditionOperator.MatchesRegularExpression;
        case "{FDD7C6B1-622A-4362-9CFF-DDE9866C68EA}":
          return StringConditionOperator.StartsWith;
        case "{22E1F05F-A17A-4D0C-B376-6F7661500F03}":
          return StringConditionOperator.EndsWith;
        default:
          return StringConditionOperator.Unknown;
      }
    }
  }
}
