/*
 * Merges a source FacetAreas facet into a target one. Source areas missing from the target are
 * added. Within an area both hold, source keys are added, or they overwrite the target's value.
 * Interactions leave the facet unchanged.
 */
using Sitecore.GenericPersonalization.Model.XConnect.Facets.FacetAreasData;
using Sitecore.XConnect;
using Sitecore.XConnect.Service;
using System;
using System.Linq;

namespace Sitecore.GenericPersonalization.Model.XConnect.Handlers
{
  public class MergeFacetAreasHandler : MergingCalculatedFacetHandler<FacetAreas>
  {
    public MergeFacetAreasHandler() : base(FacetAreas.DefaultFacetKey)
    {
    }

    protected override bool Merge(FacetAreas source, FacetAreas target)
    {
      // With either side missing there is nothing to merge, so no change is reported.
      if (source == null || target == null)
      {
        return false;
      }

      foreach (var sourceArea in source.Areas)
      {
        // Area names compare ordinally, and SingleOrDefault throws if the target holds two areas
        // with this name; the same holds for keys below.
        var targetArea = target.Areas.SingleOrDefault(area => Equals(area.Name, sourceArea.Name));
        if (targetArea == null)
        {
          // The source area object itself is added, not a copy.
          target.Areas.Add(sourceArea);
        }
        else
        {
          foreach (var sourceAreaKey in sourceArea.Keys)
          {
            var targetAreaKey = targetArea.Keys.SingleOrDefault(key => Equals(key.Name, sourceAreaKey.Name));
            if (targetAreaKey == null)
            {
              targetArea.Keys.Add(sourceAreaKey);
            }
            else
            {
              // On a name clash the source value wins: target x=1 and source x=2 leave x=2.
              targetAreaKey.Value = sourceAreaKey.Value;
            }
          }
        }
      }

      return true;
    }

    protected override bool UpdateFacet(FacetAreas currentFacet, Interaction interaction)
    {
      return false;
    }    

    private bool Equals(string a, string b)
    {
      return string.Equals(a, b, StringComparison.Ordinal);
    }
  }
}
