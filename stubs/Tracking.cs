// Stand-in for the host platform's API (tracking, configuration factory): the visitor's session
// and the contact manager that saves tracked contacts into the in-memory xConnect collection.
using System;
using System.Collections.Generic;
using System.Linq;
using Sitecore.Analytics.Model;
using Sitecore.Analytics.Model.Entities;
using Sitecore.Analytics.Tracking;
using Sitecore.XConnect;

namespace Sitecore.Analytics
{
    public class Tracker
    {
        public static Tracker Current { get; private set; }

        public static bool IsActive => Current != null;

        /// <summary>
        /// Starts a new session whose visitor is a new contact.
        /// </summary>
        public static void StartTracking()
        {
            Current = new Tracker();
        }

        public Session Session { get; } = new Session { Contact = new Tracking.Contact(Guid.NewGuid(), true, new List<ContactIdentifier>()) };
    }
}

namespace Sitecore.Analytics.Tracking
{
    public class Session
    {
        public Contact Contact { get; set; }
    }

    public class Contact
    {
        internal Contact(Guid contactId, bool isNew, List<ContactIdentifier> identifiers)
        {
            ContactId = contactId;
            IsNew = isNew;
            Identifiers = identifiers;
        }

        public Guid ContactId { get; }

        public bool IsNew { get; }

        public ContactSaveMode ContactSaveMode { get; set; }

        public IReadOnlyList<ContactIdentifier> Identifiers { get; }
    }

    public class ContactManager
    {
        /// <summary>
        /// Stores the contact under its identifiers; one without any gets an anonymous identifier.
        /// </summary>
        public void SaveContactToCollectionDb(Contact contact)
        {
            var identifiers = contact.Identifiers.Any() ? contact.Identifiers : new[] { new ContactIdentifier("Anonymous", contact.ContactId.ToString("N")) };
            if (!Collection.Contacts.TryGetValue(contact.ContactId, out var stored))
            {
                stored = Collection.Contacts[contact.ContactId] = new XConnect.Contact { Id = contact.ContactId };
            }

            stored.Identifiers = identifiers.Select(identifier => new IdentifiedContactReference(identifier.Source, identifier.Identifier)).ToList();
        }

        public Contact LoadContact(Guid contactId, bool forceRefresh)
        {
            return Collection.Contacts.TryGetValue(contactId, out var stored)
                ? new Contact(contactId, false, stored.Identifiers.Select(reference => new ContactIdentifier(reference.Source, reference.Identifier)).ToList())
                : null;
        }
    }
}

namespace Sitecore.Analytics.Model
{
    public enum ContactSaveMode
    {
        Default,
        AlwaysSave
    }
}

namespace Sitecore.Analytics.Model.Entities
{
    public class ContactIdentifier
    {
        public ContactIdentifier(string source, string identifier)
        {
            Source = source;
            Identifier = identifier;
        }

        public string Source { get; }

        public string Identifier { get; }
    }
}

namespace Sitecore.Configuration
{
    public static class Factory
    {
        private static readonly ContactManager ContactManager = new ContactManager();

        /// <summary>
        /// The object configured under the path; an unknown path gives null, or throws when assert.
        /// </summary>
        public static object CreateObject(string configPath, bool assert)
        {
            if (configPath == "tracking/contactManager")
            {
                return ContactManager;
            }

            return assert ? throw new InvalidOperationException($"No object is configured under '{configPath}'.") : null;
        }
    }
}
