/*
 * Contract for getting, replacing and merging a contact's personalization area preferences.
 */
using Sitecore.Analytics.Model.Entities;
using Sitecore.GenericPersonalization.Model.XConnect.Models;

namespace Sitecore.GenericPersonalization.Services
{
    public interface IGenericPersonalizationFacetService
    {
        FacetAreasModel GetContactPreferences(ContactIdentifier contactIdentifier);

        void SetContactPreferences(ContactIdentifier contactIdentifier, FacetAreasModel preferences);

        /// <summary>
        /// Adds or updates keys rather than replacing the full set.
        /// </summary>
        void UpsertContactPreferences(ContactIdentifier contactIdentifier, FacetAreasModel newPreferences);
    }
}
