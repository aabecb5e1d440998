/*
 * A Sitecore Forms submit action that copies submitted field values into the current tracked
 * contact's personalization facet, under an area named after the form. Execute reads the contact
 * from the tracker session; if the contact is new, it first saves it to the collection database
 * and reloads it. ExtractFormFields keeps fields of supported types, groups them by field name and
 * tab-joins their non-blank values. SaveContactFacet wraps that map in a single-area model and
 * upserts it through the facet service. The constructor starts tracking when no tracker exists, so
 * Execute can find a session.
 */
namespace Sitecore.GenericPersonalization.Extensions.Forms
{
    using Microsoft.Extensions.DependencyInjection;
    using Sitecore.Analytics;
    using Sitecore.Analytics.Model;
    using Sitecore.Analytics.Model.Entities;
    using Sitecore.Analytics.Tracking;
    using Sitecore.Configuration;
    using Sitecore.Data;
    using Sitecore.Diagnostics;
    using Sitecore.ExperienceForms.Models;
    using Sitecore.ExperienceForms.Mvc.Models.Fields;
    using Sitecore.ExperienceForms.Processing;
    using Sitecore.ExperienceForms.Processing.Actions;
    using Sitecore.GenericPersonalization.Model.XConnect.Models;
    using Sitecore.GenericPersonalization.Services;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class SaveFacetAreas : SubmitActionBase<FacetAreasModel>
    {
        private readonly ContactManager _contactManager;
        private readonly IGenericPersonalizationFacetService _genericPersonalizationFacetService;

        /// <summary>
        /// The facet service comes from the service locator and the contact manager from
        /// configuration; the as-cast yields null if the configured object is not a ContactManager.
        /// </summary>
        public SaveFacetAreas(ISubmitActionData submitActionData)
            : this(
                  submitActionData,
                  DependencyInjection.ServiceLocator.ServiceProvider.GetService<IGenericPersonalizationFacetService>(),
                  Factory.CreateObject("tracking/contactManager", true) as ContactManager)
        {
        }

        // For unit test
        internal SaveFacetAreas(ISubmitActionData submitActionData, IGenericPersonalizationFacetService genericPersonalizationFacetService, ContactManager contactManager)
            : base(submitActionData)
        {
            this._genericPersonalizationFacetService = genericPersonalizationFacetService;
            this._contactManager = contactManager;
            // Tracking is started only when there is no current tracker and tracking is not
            // already active.
            if (Tracker.Current == null)
            {
                if (!Tracker.IsActive)
                {
                    Tracker.StartTracking();
                }
            }
        }

        public virtual bool IsSupportedField(IViewModel model)
        {
            // A field whose type ID is written in any other form counts as unsupported.
            return Constants.SupportedFormFields.Any(field => field == model.FieldTypeItemId);
        }

        internal virtual Sitecore.Analytics.Tracking.Contact LoadContact(Guid contactId)
        {
            return this._contactManager.LoadContact(contactId, true);
        }

        internal string[] ExtractFieldValues(IGrouping<string, IViewModel> models)
        {
            // Each model becomes one string, and null or blank results are dropped, so a group can
            // yield an empty array.
            return models.Select(this.GetModelValues).Where(value => !string.IsNullOrWhiteSpace(value)).ToArray();
        }

        internal string GetModelValues(IViewModel model)
        {
            // Replacing tabs with spaces keeps a value from being split when it is later joined
            // with the separator.
            string Sanitize(string value)
            {
                return value.Replace(Constants.FieldSeparator, " ");
            }

            string fieldValue;

            switch (model)
            {
                // Cases are matched in order, so a model fitting several patterns takes the first
                // one.
                case CheckBoxViewModel checkBoxViewModel:
                    fieldValue = checkBoxViewModel.GetStringValue();
                    break;
                case DateViewModel dateViewModel:
                    fieldValue = dateViewModel.GetStringValue();
                    break;
                case InputViewModel<string> inputViewModel:
                    fieldValue = inputViewModel.GetStringValue();
                    break;
                case NumberViewModel numberViewModel:
                    fieldValue = numberViewModel.GetStringValue();
                    break;
                case ListViewModel listViewModel:
                    // A null selection counts as empty, blank entries are dropped and each kept
                    // entry is sanitized. For example, ["a\tb", " ", "c"] becomes "a b\tc". The
                    // value is returned here so the final Sanitize does not turn these separators
                    // into spaces.
                    var selectedValues = (listViewModel.Value ?? new List<string>()).Where(value => !string.IsNullOrWhiteSpace(value)).Select(Sanitize);
                    return string.Join(Constants.FieldSeparator, selectedValues);
                default:
                    // Returning null makes ExtractFieldValues drop this model.
                    Log.Warn($"{model.Name} field was not supported and will not be saved into FacetAreas.", this);
                    return null;
            }

            return Sanitize(fieldValue);
        }

        internal Dictionary<string, string> ExtractFormFields(IList<IViewModel> fieldModels)
        {
            // Unsupported models are only logged. Supported ones are grouped by Name, so fields
            // sharing a name merge into one entry.
            var unsupportedFieldModels = fieldModels.Where(model => !this.IsSupportedField(model)).ToList();
            var supportedFieldModels = fieldModels.Except(unsupportedFieldModels).GroupBy(model => model.Name);

            this.WarnIfContainUnsupportedFields(unsupportedFieldModels);

            // Groups whose values were all blank are removed, and the rest are tab-joined. For
            // example, two fields named Color holding "red" and "blue" give Color -> "red\tblue".
            return supportedFieldModels.ToDictionary(group => group.Key, this.ExtractFieldValues)
                .Where(kv => kv.Value.Length > 0)
                .ToDictionary(kv => kv.Key, kv => string.Join(Constants.FieldSeparator, kv.Value));
        }

        internal virtual Sitecore.Analytics.Tracking.Contact SaveNewContact(Sitecore.Analytics.Tracking.Contact contact)
        {
            // The contact is marked AlwaysSave before it goes to SaveContactToCollectionDb. It is
            // then reloaded by ID, and the loaded instance replaces the session contact and goes
            // back to Execute.
            contact.ContactSaveMode = ContactSaveMode.AlwaysSave;
            this._contactManager.SaveContactToCollectionDb(contact);

            return this.UpdateTrackerContact(contact.ContactId);
        }

        internal virtual string GetFormName(Guid formSubmitContextId)
        {
            // The form ID becomes a Sitecore ID and the form item is read from the context
            // database; its name becomes the area name.
            var formId = ID.Parse(formSubmitContextId);
            return Context.Database.GetItem(formId).Name;
        }

        internal virtual bool SaveContactFacet(ContactIdentifier contactIdentifier, string areaName, Dictionary<string, string> formFields)
        {
            // Each guard returns false without calling the service; Execute then logs a warning
            // but still reports success.
            if (contactIdentifier == null)
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(areaName))
            {
                return false;
            }
            if (!formFields.Any())
            {
                return false;
            }

            // Each submission writes one area, keyed by form name, holding the field-to-value map.
            var areas = new Dictionary<string, Dictionary<string, string>>
            {
                [areaName] = formFields
            };
            this._genericPersonalizationFacetService.UpsertContactPreferences(contactIdentifier, FacetAreasModel.FromDictionary(areas));

            return true;
        }

        protected override bool Execute(FacetAreasModel data, FormSubmitContext formSubmitContext)
        {
            // Without a current tracker or a session contact there is nothing to save, and the
            // action returns false.
            var contact = Tracker.Current?.Session.Contact;
            if (contact == null)
            {
                return false;
            }
            if (contact.IsNew)
            {
                contact = this.SaveNewContact(contact);
            }

            // The contact's first identifier is used; a contact with none gives null, and
            // SaveContactFacet then returns false.
            var contactIdentifier = contact.Identifiers.FirstOrDefault();
            var extractedFormFields = this.ExtractFormFields(formSubmitContext.Fields);
            var formName = this.GetFormName(formSubmitContext.FormId);
            if (!this.SaveContactFacet(contactIdentifier, formName, extractedFormFields))
            {
                Log.Warn($"Failed to save contact facet with the current form name {formName} and form fields count {extractedFormFields.Count}.", this);
            }

            // True is returned even when the facet was not saved; that case is only logged.
            return true;
        }

        protected override bool TryParse(string value, out FacetAreasModel target)
        {
            // The input string is ignored, and an empty model is always produced.
            target = new FacetAreasModel();
            return true;
        }

        private void WarnIfContainUnsupportedFields(List<IViewModel> unsupportedFieldModels)
        {
            if (!unsupportedFieldModels.Any())
            {
                return;
            }

            foreach (var model in unsupportedFieldModels)
            {
                Log.Warn($"{model.Name} field was not supported and will not be saved into FacetAreas.", this);
            }
        }

        private Sitecore.Analytics.Tracking.Contact UpdateTrackerContact(Guid contactId)
        {
            var newContact = this.LoadContact(contactId);
            // Execute reaches this only after reading the contact from Tracker.Current, so the
            // tracker is present here.
            Tracker.Current.Session.Contact = newContact;

            return newContact;
        }
    }
}
