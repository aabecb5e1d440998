/*
 * Parses date text for rule conditions. ParseDateTime first recognises the keywords today, now,
 * tomorrow and yesterday relative to UtcNow, then tries the compact ISO forms through
 * IsoDateToDateTime, and finally falls back to DateTime.TryParse with the given culture.
 * IsoDateToDateTime accepts either a form whose digits after a colon are used as a tick count, or
 * fixed-length digit forms that GetIsoDateParts splits. Failures return the caller's default value
 * instead of throwing.
 */
namespace Sitecore.GenericPersonalization.Rules.XConnect.Shims
{
  using System;
  using System.Globalization;
  using System.Text.RegularExpressions;
  
  internal class DateUtil
  {
    #region IsoDateToDateTime
    internal static DateTime IsoDateToDateTime(string isoDate, DateTime defaultValue)
    {
      return IsoDateToDateTime(isoDate, defaultValue, false);
    }

    /// <summary>
    /// treatLegacyDatesAsUtc marks results as UTC even without a trailing Z.
    /// </summary>
    internal static DateTime IsoDateToDateTime(string isoDate, DateTime defaultValue, bool treatLegacyDatesAsUtc)
    {
      if (isoDate == null)
      {
        return defaultValue;
      }

      try
      {
        bool isUtc;
        // A ':' right after the 15-character date-time part marks the tick form, for example
        // "20240315T142500:123", where the digits after the colon become DateTime ticks.
        if (isoDate.Length > Constants.IsoDateTimeLength && isoDate[Constants.IsoDateTimeLength] == ':')
        {
          var timeStampPartValue = isoDate.Substring(Constants.IsoDateTimeUtcLength);
          if (timeStampPartValue.Length > 0)
          {
            isUtc = timeStampPartValue.EndsWith(Constants.IsoDateTimeUtcMarker, StringComparison.InvariantCultureIgnoreCase) || treatLegacyDatesAsUtc;
            if (isUtc)
            {
              // The Z is removed first, because Convert.ToInt64 inside GetLong would otherwise
              // fail and give 0 ticks.
              timeStampPartValue = timeStampPartValue.Replace(Constants.IsoDateTimeUtcMarker, string.Empty);
              return new DateTime(MainUtil.GetLong(timeStampPartValue, 0L), DateTimeKind.Utc);
            }
            else
            {
              return new DateTime(MainUtil.GetLong(timeStampPartValue, 0L));
            }
          }
        }

        // A tick form with nothing after the colon falls through to here, where the colon fails
        // the character check and the default is returned.
        var dateParts = GetIsoDateParts(isoDate, treatLegacyDatesAsUtc, out isUtc);

        if (dateParts == null)
        {
          return defaultValue;
        }

        if (dateParts.Length >= 6)
        {
          // Out-of-range parts, such as month 13, make the constructor throw, and the catch below
          // turns that into the default.
          return new DateTime(dateParts[0], dateParts[1], dateParts[2], dateParts[3], dateParts[4], dateParts[5], isUtc ? DateTimeKind.Utc : DateTimeKind.Unspecified);
        }

        if (dateParts.Length >= 3)
        {
          return new DateTime(dateParts[0], dateParts[1], dateParts[2], 0, 0, 0, isUtc ? DateTimeKind.Utc : DateTimeKind.Unspecified);
        }
      }
      catch (Exception)
      {
      }

      return defaultValue;
    }
    #endregion

    #region ParseDateTime
    internal static DateTime ParseDateTime(string value, DateTime defaultValue)
    {
      return ParseDateTime(value, defaultValue, CultureInfo.CurrentCulture);
    }

    internal static DateTime ParseDateTime(string value, DateTime defaultValue, CultureInfo info)
    {
      if (info == null)
      {
        throw new ArgumentNullException("info");
      }

      // Null and empty text give the default; Parser passes DateTime.MaxValue so that this reads
      // as a failure.
      if (string.IsNullOrEmpty(value))
      {
        return defaultValue;

      }

      try
      {
        // Keywords are matched after lowercasing with the given culture, so "Today" and "NOW" both
        // match.
        string localized = value.ToLower(info);

        switch (localized)
        {
          case "today":
          case "now":
            // Keyword results carry the current UTC time of day; the date comparers drop it.
            return DateTime.UtcNow;

          case "tomorrow":
            return DateTime.UtcNow + TimeSpan.FromDays(1);

          case "yesterday":
            return DateTime.UtcNow - TimeSpan.FromDays(1);

          default:
            DateTime date = IsoDateToDateTime(value, DateTime.MinValue);
            // MinValue is the failure marker here, so only a real ISO parse returns early.
            if (date > DateTime.MinValue)
            {
              return date;
            }

            break;
        }

        DateTime result;

        // Text that the ISO forms reject, such as "2024-03-15", is tried here under the culture's
        // date rules.
        if (DateTime.TryParse(value, info, DateTimeStyles.None, out result))
        {
          return result;
        }
      }

      catch
      {
      }

      return defaultValue;
    }

    #endregion

    #region GetIsoDateParts

    // All of the characters in an ISO date string should be natural numbers
    // with the exception of the "T" and, optionally, the final "Z" in ISO UTC Date Time strings;
    private static readonly Regex IsoDateNonExpectedChars = new Regex("[^0-9TZ]", RegexOptions.Compiled | RegexOptions.Singleline);
    private static int[] GetIsoDateParts(string isoDate, bool treatLegacyDatesAsUtc, out bool isUtc)
    {
      if (isoDate == null)
      {
        throw new ArgumentNullException(nameof(isoDate));
      }

      isUtc = false;

      // Example: "20240315" has 8 characters and "20240315T142500Z" has 16; any other length is
      // rejected.
      if (isoDate.Length != Constants.IsoDateLength && isoDate.Length != Constants.IsoDateUtcLength
        && isoDate.Length != Constants.IsoDateTimeLength && isoDate.Length != Constants.IsoDateTimeUtcLength)
      {
        return null;
      }

      // Rejects separators such as '-' or ':' before the fixed-position substrings are read.
      if (IsoDateNonExpectedChars.IsMatch(isoDate))
      {
        return null;
      }

      var result = new int[6];
      result[0] = MainUtil.GetInt(isoDate.Substring(0, 4), 0);
      result[1] = MainUtil.GetInt(isoDate.Substring(4, 2), 0);
      result[2] = MainUtil.GetInt(isoDate.Substring(6, 2), 0);

      // Without a T at index 8 the hour, minute and second stay 0; "20240315T142500Z" gives 2024,
      // 3, 15, 14, 25, 0.
      if (isoDate.Length > Constants.IsoDateLength && isoDate[Constants.IsoDateLength] == 'T')
      {
        result[3] = MainUtil.GetInt(isoDate.Substring(9, 2), 0);
        result[4] = MainUtil.GetInt(isoDate.Substring(11, 2), 0);
        result[5] = MainUtil.GetInt(isoDate.Substring(13, 2), 0);
      }

      isUtc = isoDate.EndsWith(Constants.IsoDateTimeUtcMarker, StringComparison.InvariantCultureIgnoreCase) || treatLegacyDatesAsUtc;
      return result;
    }

    #endregion
  }

}
