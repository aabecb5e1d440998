/*
 * Represents one named string value inside an area; equality needs both the name and the value to
 * match ordinally, which is case-sensitive.
 */
using System;

namespace Sitecore.GenericPersonalization.Model.XConnect.Facets.FacetAreasData
{
  public class AreaKey
  {
    public AreaKey(string name, string value)
    {
      Name = name;
      Value = value;
    }

    public AreaKey()
    {
    }

    public string Name { get; set; }

    public string Value { get; set; }

    public override bool Equals(object obj)
    {
      var areaKey = obj as AreaKey;
      return areaKey != null && string.Equals(Name, areaKey.Name, StringComparison.Ordinal) && string.Equals(Value, areaKey.Value, StringComparison.Ordinal);
    }

    public override int GetHashCode()
    {
      // Combines both fields, so keys that are equal under Equals hash alike.
      return Name.GetHashCode() ^ Value.GetHashCode();
    }
  }
}
