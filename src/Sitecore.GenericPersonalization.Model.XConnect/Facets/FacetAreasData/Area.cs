/*
 * Holds a named group of key/value entries with value equality: two areas are equal when their
 * names match ordinally and they hold equal keys in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sitecore.GenericPersonalization.Model.XConnect.Facets.FacetAreasData
{
  public class Area
  {
    public Area(string name, List<AreaKey> keys)
    {
      Name = name;
      Keys = keys;
    }

    public Area()
    {
    }

    public string Name { get; set; }

    public List<AreaKey> Keys { get; set; }

    public override bool Equals(object obj)
    {
      var area = obj as Area;
      if (area != null)
      {
        return string.Equals(Name, area.Name, StringComparison.Ordinal) && Keys.OrderBy(key => key.Name).SequenceEqual(area.Keys.OrderBy(key => key.Name));
      }

      return false;
    }

    public override int GetHashCode()
    {
      // XOR of the key hashes ignores key order, which matches Equals sorting keys by name before
      // comparing them.
      return Name.GetHashCode() ^ Keys.Aggregate(0, (hash, areaKey) => hash ^ areaKey.GetHashCode());
    }
  }
}
