/*
 * Converts values to numbers and returns the given default instead of throwing on null, empty or
 * unparsable input.
 */
namespace Sitecore.GenericPersonalization.Rules.XConnect.Shims
{
  using System;
  

  internal class MainUtil
  {
    public static long GetLong(object obj, long defaultValue)
    {
      if (obj != null)
      {
        try
        {
          // A string such as "12a" throws inside Convert.ToInt64 and yields the default.
          return Convert.ToInt64(obj);
        }
        catch (Exception)
        {
        }
      }

      return defaultValue;
    }

    public static int GetInt(string value, int defaultValue)
    {
      if (string.IsNullOrEmpty(value))
      {
        return defaultValue;
      }

      int result;

      if (int.TryParse(value, out result))
      {
        return result;
      }

      return defaultValue;
    }
  }
}
