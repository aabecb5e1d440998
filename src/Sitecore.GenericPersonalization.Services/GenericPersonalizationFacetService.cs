/*
 * Reads and writes a contact's FacetAreas facet in xConnect, converting between the stored facet
 * and FacetAreasModel. Each public method first loads the contact by source and identifier with
 * that facet expanded. Set rebuilds the whole area list from the model and submits it, replacing
 * what was stored. Upsert reads the current model, merges the new keys into it, then passes the
 * merged result to Set. A missing contact yields null on reads and no write on Set.
 */
using System;
using System.Linq;
using Sitecore.Analytics.Model.Entities;
using Sitecore.GenericPersonalization.Model.XConnect.Facets.FacetAreasData;
using Sitecore.GenericPersonalization.Model.XConnect.Models;
using Sitecore.XConnect;
using Sitecore.XConnect.Client;
using Sitecore.XConnect.Client.Configuration;

namespace Sitecore.GenericPersonalization.Services
{
    public class GenericPersonalizationFacetService : IGenericPersonalizationFacetService
    {
        /// <summary>
        /// One client serves every call on this instance; Set queues a facet change on it and then
        /// submits.
        /// </summary>
        private readonly XConnectClient _xConnectClient;

        /// <summary>
        /// Builds the client from the "xconnect/clientconfig" configuration entry when no client is
        /// passed in.
        /// </summary>
        public GenericPersonalizationFacetService() : this(SitecoreXConnectClientConfiguration.GetClient("xconnect/clientconfig"))
        {
        }

        public GenericPersonalizationFacetService(XConnectClient xConnectClient)
        {
            _xConnectClient = xConnectClient;
        }

        public FacetAreasModel GetContactPreferences(ContactIdentifier contactIdentifier)
        {
            if (contactIdentifier == null)
                throw new ArgumentNullException(nameof(contactIdentifier));

            // Null here means xConnect found no contact for this identifier.
            var contactWithFacet = GetContactWithGenericPersonalizationFacet(contactIdentifier);
            if (contactWithFacet == null)
                return null;
            var facetAreasFacet = contactWithFacet.GetFacet<FacetAreas>();

            // An ArgumentNullException from the model constructor is reported as null, the same
            // result as an unknown contact.
            try
            {
                return new FacetAreasModel(facetAreasFacet);
            }
            catch (ArgumentNullException)
            {
                return null;
            }
        }

        public void SetContactPreferences(ContactIdentifier contactIdentifier, FacetAreasModel preferences)
        {
            if (contactIdentifier == null)
                throw new ArgumentNullException(nameof(contactIdentifier));
            if (preferences == null)
                throw new ArgumentNullException(nameof(preferences));

            // Copies every area and key into new facet objects before the contact is fetched, so
            // the stored facet gets its own instances rather than the model's.
            var inputFacetAreas = new FacetAreas
            {
                Areas = preferences.GetAreas().Select(area =>
                {
                    var newKeys = area.Keys.Select(areaKey => new AreaKey(areaKey.Name, areaKey.Value)).ToList();
                    return new Area(area.Name, newKeys);
                }).ToList()
            };

            var contact = GetContactWithGenericPersonalizationFacet(contactIdentifier);
            // An unknown contact is skipped silently, with nothing submitted.
            if (contact == null)
                return;
            var currentFacetAreas = contact.GetFacet<FacetAreas>();

            if (currentFacetAreas == null)
            {
                _xConnectClient.SetFacet(contact, FacetAreas.DefaultFacetKey, inputFacetAreas);
            }
            else
            {
                // Swaps only the Areas on the loaded facet instance, replacing the stored list
                // wholesale.
                currentFacetAreas.Areas = inputFacetAreas.Areas;
                _xConnectClient.SetFacet(contact, FacetAreas.DefaultFacetKey, currentFacetAreas);
            }

            // The queued SetFacet takes effect only when submitted.
            _xConnectClient.Submit();
        }

        public void UpsertContactPreferences(ContactIdentifier contactIdentifier, FacetAreasModel newPreferences)
        {
            if (contactIdentifier == null)
                throw new ArgumentNullException(nameof(contactIdentifier));
            if (newPreferences == null)
                throw new ArgumentNullException(nameof(newPreferences));

            // Null covers both an unknown contact and a contact whose facet could not be turned
            // into a model.
            var currentPreferences = GetContactPreferences(contactIdentifier);
            if (currentPreferences == null)
            {
                SetContactPreferences(contactIdentifier, newPreferences);
                return;
            }

            // If the facet already has values, add the new one / upsert
            var areas = newPreferences.GetAreas();

            foreach (var area in areas)
            {
                var keys = area.Keys;
                foreach (var areaKey in keys)
                {
                    // Values are merged into the current model, so anything newPreferences doesn't
                    // mention is passed on to Set untouched by this loop.
                    currentPreferences.UpsertValue(area.Name, areaKey.Name, areaKey.Value);
                }
            }

            // Set writes the merged model as a full replacement and loads the contact again.
            SetContactPreferences(contactIdentifier, currentPreferences);
        }

        private Contact GetContactWithGenericPersonalizationFacet(ContactIdentifier contactIdentifier)
        {
            var reference = new IdentifiedContactReference(contactIdentifier.Source, contactIdentifier.Identifier);
            // Names the facet key in the expand options, because xConnect returns only the facets
            // requested there.
            var options = new ContactExecutionOptions(new ContactExpandOptions(FacetAreas.DefaultFacetKey));

            return _xConnectClient.Get(reference, options);
        }
    }
}
