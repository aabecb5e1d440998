/*
 * Read-only snapshot of an area: the name and a copy of each key are taken at construction, so
 * later edits to the source area don't show here.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Sitecore.GenericPersonalization.Model.XConnect.Facets.FacetAreasData
{
  public class ReadOnlyArea
  {
    public ReadOnlyArea(Area area)
    {
      Name = area.Name;
      Keys = area.Keys.Select(areaKey => new ReadOnlyAreaKey(areaKey)).ToList().AsReadOnly();
    }

    public string Name { get; }

    public ReadOnlyCollection<ReadOnlyAreaKey> Keys { get; }
  }
}
