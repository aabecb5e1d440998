/*
 * Contact facet stored under the key "FacetAreas", holding a list of areas that starts empty
 * rather than null.
 */
using Sitecore.XConnect;
using System;
using System.Collections.Generic;

namespace Sitecore.GenericPersonalization.Model.XConnect.Facets.FacetAreasData
{
  [Serializable]
  [FacetKey(DefaultFacetKey)]
  public class FacetAreas : Facet
  {
    public const string DefaultFacetKey = "FacetAreas";

    public List<Area> Areas { get; set; } = new List<Area>();
  }
}
