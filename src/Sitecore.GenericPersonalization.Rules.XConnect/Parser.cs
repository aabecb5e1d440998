/*
 * Turns the strings stored on contacts and set on rules into typed values for the comparers.
 * TryParseFromString picks a parser from the target type's TypeCode and casts the result through
 * dynamic; unsupported types always fail. Dates go through Shims.DateUtil, with DateTime.MaxValue
 * as the failure marker.
 */
using System;
using System.Globalization;

namespace Sitecore.GenericPersonalization.Rules.XConnect
{
    internal static class Parser
    {
        internal static bool TryParseFromString<TValue>(string input, out TValue parsedValue)
        {
            switch (Type.GetTypeCode(typeof(TValue)))
            {
                case TypeCode.String:
                    // Strings pass through unchanged and never fail, null included.
                    parsedValue = (dynamic)input;
                    return true;
                // Decimal parsing assumes that format of float point number is the same as InvariantCulture because of XConnect/RuleEngine restrictions
                case TypeCode.Decimal:
                    // Example: "1,234.5" parses to 1234.5 whatever the server culture.
                    var isDecimalParsed = decimal.TryParse(input, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal result);
                    parsedValue = (dynamic)result;
                    return isDecimalParsed;
                case TypeCode.DateTime:
                    var isDateTimeParsed = TryParseDateTime(input, out var dateTimeResult);
                    parsedValue = (dynamic)dateTimeResult;
                    return isDateTimeParsed;
                case TypeCode.Boolean:
                    // bool.TryParse accepts "true" or "false" in any letter case, so "TRUE" parses
                    // to true.
                    var isBoolParsed = bool.TryParse(input, out var boolResult);
                    parsedValue = (dynamic)boolResult;
                    return isBoolParsed;
                default:
                    parsedValue = default;
                    return false;
            }
        }

        internal static bool TryParseDateTimeRange((string DateTimeStart, string DateTimeEnd) input, out (DateTime DateTimeStart, DateTime DateTimeEnd) parsedDateRange)
        {
            // Both ends are parsed before either result is checked.
            var isDateStartParsed = TryParseFromString<DateTime>(input.DateTimeStart, out parsedDateRange.Item1);
            var isDateEndParsed = TryParseFromString<DateTime>(input.DateTimeEnd, out parsedDateRange.Item2);

            return isDateStartParsed && isDateEndParsed; 
        }

        private static bool TryParseDateTime(string value, out DateTime result)
        {
            result = Shims.DateUtil.ParseDateTime(value, DateTime.MaxValue);
            // An input that parses to DateTime.MaxValue itself is therefore reported as a failure.
            return result != DateTime.MaxValue;
        }
    }
}
