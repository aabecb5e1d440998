/*
 * Holds the accepted ISO date lengths, for example 8 for yyyyMMdd and 16 for yyyyMMddTHHmmssZ, and
 * the UTC marker.
 */
namespace Sitecore.GenericPersonalization.Rules.XConnect.Shims
{
  internal class Constants
  {
    public const int IsoDateLength = 8;
    public const int IsoDateUtcLength = 9;
    public const int IsoDateTimeLength = 15;
    public const int IsoDateTimeUtcLength = 16;
    public const string IsoDateTimeUtcMarker = "Z";
  }

}
