/*
 * Builds the xConnect model once, on first read of the static Model property, registering the
 * FacetAreas facet on contacts under its default key at model version 1.0.
 */
using Sitecore.GenericPersonalization.Model.XConnect.Facets.FacetAreasData;
using Sitecore.XConnect;
using Sitecore.XConnect.Schema;

namespace Sitecore.GenericPersonalization.Model.XConnect
{
  public class DataModelBuilder
  {
    private const string ModelName = "Sitecore.XConnect.GenericPersonalization.Model";
    private const int MajorXdbModelVersion = 1;
    private const int MinorXdbModelVersion = 0;

    /// <summary>
    /// The static initializer runs once, so every read returns the same built model instance.
    /// </summary>
    public static XdbModel Model { get; } = BuildModel();

    private static XdbModel BuildModel()
    {
      var builder = new XdbModelBuilder(ModelName, new XdbModelVersion(MajorXdbModelVersion, MinorXdbModelVersion));

      builder.DefineFacet<Contact, FacetAreas>(FacetAreas.DefaultFacetKey);
      
      return builder.BuildModel();
    }
  }
}
