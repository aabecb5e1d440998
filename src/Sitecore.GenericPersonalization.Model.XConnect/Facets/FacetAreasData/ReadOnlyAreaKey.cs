/*
 * Immutable copy of an area key's name and value, taken when constructed.
 */
namespace Sitecore.GenericPersonalization.Model.XConnect.Facets.FacetAreasData
{
  public class ReadOnlyAreaKey
  {
    public ReadOnlyAreaKey(AreaKey areaKey)
    {
      Name = areaKey.Name;
      Value = areaKey.Value;
    }

    public string Name { get; }

    public string Value { get; }
  }
}
