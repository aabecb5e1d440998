/*
 * Wraps a facet's areas in an editable, normalized copy. The constructor collapses areas that
 * share a name and keys that share a name, and the later entry wins. Callers then read through
 * read-only snapshots and edit through the upsert and remove methods. Every name lookup compares
 * ordinally and rejects empty names with ArgumentNullException. Removing an area's last key also
 * removes the area, and equality ignores the order of areas and keys.
 */
using Sitecore.GenericPersonalization.Model.XConnect.Facets.FacetAreasData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Sitecore.GenericPersonalization.Model.XConnect.Models
{
  public class FacetAreasModel
  {
    /// <summary>
    /// Owned copy of the areas. After construction it shares no lists or key objects with the
    /// source facet.
    /// </summary>
    private readonly List<Area> _areas;

    public FacetAreasModel()
    {
      _areas = new List<Area>();
    }

    public FacetAreasModel(FacetAreas facetAreas)
    {
      if (facetAreas == null) throw new ArgumentNullException(nameof(facetAreas));

      // Areas are grouped by name and their keys pooled, then regrouped by key name, and Last
      // keeps the latest entry. For example, A{x=1} and A{x=2,y=3} become one A{x=2,y=3}. An area
      // with no keys stays as an empty area.
      _areas = facetAreas.Areas.GroupBy(area => area.Name).Select(groupedAreas => new Area(
          groupedAreas.Key,
          groupedAreas.SelectMany(area => area.Keys).GroupBy(areaKey => areaKey.Name)
          .Select(groupedAreaKeys =>
          {
            var areaKey = groupedAreaKeys.Last();
            return new AreaKey(areaKey.Name, areaKey.Value);
          }).ToList())).ToList();
    }

    public static FacetAreasModel FromDictionary(Dictionary<string, Dictionary<string, string>> dictionary)
    {
      if (dictionary == null)
      {
        // Unlike the instance methods, a null dictionary raises InvalidOperationException rather
        // than ArgumentNullException.
        throw new InvalidOperationException("Dictionary cannot be null.");
      }

      var facetAreas = new FacetAreas();
      foreach (var entryList in dictionary)
      {
        var keys = entryList.Value.Select(innerEntry => new AreaKey(innerEntry.Key, innerEntry.Value)).ToList();
        var area = new Area(entryList.Key, keys);
        facetAreas.Areas.Add(area);
      }

      // Dictionary keys are already unique, so the constructor's grouping collapses nothing here.
      return new FacetAreasModel(facetAreas);
    }
    
    public ReadOnlyCollection<ReadOnlyArea> GetAreas()
    {
      // Returns fresh snapshots, so callers cannot edit the model through them.
      return _areas.Select(area => new ReadOnlyArea(area)).ToList().AsReadOnly();
    }

    public ReadOnlyCollection<ReadOnlyAreaKey> GetAreaKeys(string areaName)
    {
      if (string.IsNullOrEmpty(areaName)) throw new ArgumentNullException(nameof(areaName), "Area name must not be empty.");

      var area = _areas.FirstOrDefault(a => string.Equals(areaName, a.Name, StringComparison.Ordinal));
      // Returns null, not an empty collection, when no area has this name.
      return area?.Keys.Select(areaKey => new ReadOnlyAreaKey(areaKey)).ToList().AsReadOnly();
    }

    public string GetValue(string areaName, string keyName)
    {
      if (string.IsNullOrEmpty(areaName)) throw new ArgumentNullException(nameof(areaName), "Area name must not be empty.");

      if (string.IsNullOrEmpty(keyName)) throw new ArgumentNullException(nameof(keyName), "Key name must not be empty.");

      var areaKey = GetArea(areaName)?.Keys.FirstOrDefault(key => string.Equals(keyName, key.Name, StringComparison.Ordinal));
      // Null when either the area or the key is absent.
      return areaKey?.Value;
    }

    public void UpsertValue(string areaName, string keyName, string value)
    {
      if (string.IsNullOrEmpty(areaName)) throw new ArgumentNullException(nameof(areaName), "Area name must not be empty.");

      if (string.IsNullOrEmpty(keyName)) throw new ArgumentNullException(nameof(keyName), "Key name must not be empty.");

      // Empty values are refused, so a key can only be cleared with TryRemoveValue.
      if (string.IsNullOrEmpty(value)) throw new ArgumentNullException(nameof(value), "Value must not be empty.");

      var area = GetArea(areaName);
      if (area == null)
      {
        // A missing area is created on demand with an empty key list.
        area = new Area(areaName, new List<AreaKey>());
        _areas.Add(area);
      }

      var areaKey = area.Keys.FirstOrDefault(key => string.Equals(keyName, key.Name, StringComparison.Ordinal));
      if (areaKey == null)
      {
        areaKey = new AreaKey(keyName, value);
        area.Keys.Add(areaKey);
      }
      else
      {
        areaKey.Value = value;
      }
    }

    public bool TryRemoveValue(string areaName, string keyName)
    {
      if (string.IsNullOrEmpty(areaName)) throw new ArgumentNullException(nameof(areaName), "Area name must not be empty.");

      if (string.IsNullOrEmpty(keyName)) throw new ArgumentNullException(nameof(keyName), "Key name must not be empty.");

      var area = GetArea(areaName);
      if (area == null)
      {
        return false;
      }

      var removed = false;      
      var areaKeyIndex =
        area.Keys.FindIndex(areaKey => string.Equals(keyName, areaKey.Name, StringComparison.Ordinal));
      if (areaKeyIndex != -1)
      {
        area.Keys.RemoveAt(areaKeyIndex);
        removed = true;
      }

      // Runs even when no key was removed. An area that was already empty, such as one built from
      // an empty inner dictionary, is dropped while the call returns false.
      if (!area.Keys.Any())
      {
        TryRemoveArea(areaName);
      }

      return removed;
    }

    public bool TryRemoveArea(string areaName)
    {
      if (string.IsNullOrEmpty(areaName)) throw new ArgumentNullException(nameof(areaName), "Area name must not be empty.");

      var areaIndex = _areas.FindIndex(area => string.Equals(areaName, area.Name, StringComparison.Ordinal));
      if (areaIndex != -1)
      {
        _areas.RemoveAt(areaIndex);
        return true;
      }

      return false;
    }

    public override bool Equals(object obj)
    {
      var facetAreas = obj as FacetAreasModel;
      // Sorts both sides by name and compares them pairwise with Area.Equals, so the order of
      // areas doesn't matter.
      return facetAreas != null && _areas.OrderBy(area => area.Name).SequenceEqual(facetAreas._areas.OrderBy(area => area.Name));
    }

    public override int GetHashCode()
    {
      // XOR is order-independent, which matches the sorting in Equals.
      return _areas.Aggregate(0, (hash, area) => hash ^ area.GetHashCode());
    }

    private Area GetArea(string areaName)
    {
      return _areas.FirstOrDefault(area => string.Equals(areaName, area.Name, StringComparison.Ordinal));
    }
  }
}
