// Stand-in for the host platform's API (xConnect): one in-memory contact collection for the
// process, shared by every client, written from this project's callers only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace Sitecore.XConnect
{
    public abstract class Facet
    {
        internal static Facet Copy(Facet facet)
        {
            return (Facet)JsonSerializer.Deserialize(JsonSerializer.Serialize(facet, facet.GetType()), facet.GetType());
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class FacetKeyAttribute : Attribute
    {
        public FacetKeyAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }

    public class Contact
    {
        internal Guid Id { get; init; } = Guid.NewGuid();

        internal List<IdentifiedContactReference> Identifiers { get; set; } = new List<IdentifiedContactReference>();

        internal Dictionary<string, Facet> Facets { get; } = new Dictionary<string, Facet>();

        public T GetFacet<T>() where T : Facet
        {
            return Facets.GetValueOrDefault(typeof(T).GetCustomAttribute<FacetKeyAttribute>().Key) as T;
        }

        internal Contact Copy(IEnumerable<string> facetKeys)
        {
            var copy = new Contact { Id = Id, Identifiers = Identifiers.ToList() };
            foreach (var key in facetKeys.Where(Facets.ContainsKey))
            {
                copy.Facets[key] = Facet.Copy(Facets[key]);
            }

            return copy;
        }
    }

    public class Interaction
    {
    }

    public record IdentifiedContactReference(string Source, string Identifier);

    public record ContactExpandOptions(params string[] FacetKeys);

    public record ContactExecutionOptions(ContactExpandOptions ExpandOptions);

    /// <summary>
    /// The collection every client reads and writes, as one xConnect server; contacts by id.
    /// </summary>
    internal static class Collection
    {
        internal static readonly Dictionary<Guid, Contact> Contacts = new Dictionary<Guid, Contact>();
    }
}

namespace Sitecore.XConnect.Client
{
    public class XConnectClient
    {
        private readonly List<(Contact Contact, string Key, Facet Facet)> _changes = new List<(Contact, string, Facet)>();

        /// <summary>
        /// A copy of the stored contact that holds the identifier, with only the expanded facets.
        /// </summary>
        public Contact Get(IdentifiedContactReference reference, ContactExecutionOptions options)
        {
            return Collection.Contacts.Values.FirstOrDefault(contact => contact.Identifiers.Contains(reference))?.Copy(options.ExpandOptions.FacetKeys);
        }

        public void SetFacet(Contact contact, string facetKey, Facet facet)
        {
            contact.Facets[facetKey] = facet;
            _changes.Add((contact, facetKey, facet));
        }

        /// <summary>
        /// Only queued facet changes are applied, as JSON copies, onto contacts already stored
        /// under the same id; Sitecore's Submit sends the queued operations to the xConnect
        /// service.
        /// </summary>
        public void Submit()
        {
            foreach (var change in _changes)
            {
                Collection.Contacts[change.Contact.Id].Facets[change.Key] = Facet.Copy(change.Facet);
            }

            _changes.Clear();
        }
    }
}

namespace Sitecore.XConnect.Client.Configuration
{
    public static class SitecoreXConnectClientConfiguration
    {
        /// <summary>
        /// The path is ignored and every call returns a new client with its own pending changes
        /// over the one in-memory collection, whereas Sitecore builds the client from the
        /// configuration named by the path.
        /// </summary>
        public static Sitecore.XConnect.Client.XConnectClient GetClient(string configPath)
        {
            return new Sitecore.XConnect.Client.XConnectClient();
        }
    }
}

namespace Sitecore.XConnect.Schema
{
    public record XdbModelVersion(int Major, int Minor);

    public record XdbFacetDefinition(Type EntityType, Type FacetType, string Key);

    public record XdbModel(string Name, XdbModelVersion Version, IReadOnlyList<XdbFacetDefinition> Facets);

    public class XdbModelBuilder
    {
        private readonly string _name;
        private readonly XdbModelVersion _version;
        private readonly List<XdbFacetDefinition> _facets = new List<XdbFacetDefinition>();

        public XdbModelBuilder(string name, XdbModelVersion version)
        {
            _name = name;
            _version = version;
        }

        public void DefineFacet<TEntity, TFacet>(string key) where TFacet : Facet
        {
            _facets.Add(new XdbFacetDefinition(typeof(TEntity), typeof(TFacet), key));
        }

        public XdbModel BuildModel()
        {
            return new XdbModel(_name, _version, _facets.ToList());
        }
    }
}

namespace Sitecore.XConnect.Service
{
    public abstract class MergingCalculatedFacetHandler<TFacet> where TFacet : Facet
    {
        private readonly string _facetKey;

        protected MergingCalculatedFacetHandler(string facetKey)
        {
            _facetKey = facetKey;
        }

        protected abstract bool Merge(TFacet source, TFacet target);

        protected abstract bool UpdateFacet(TFacet currentFacet, Interaction interaction);

        /// <summary>
        /// The host's call when it merges the source contact into the target contact.
        /// </summary>
        public bool MergeContacts(Contact source, Contact target)
        {
            return Merge(source.Facets.GetValueOrDefault(_facetKey) as TFacet, target.Facets.GetValueOrDefault(_facetKey) as TFacet);
        }

        /// <summary>
        /// The host's call when an interaction is added to the contact.
        /// </summary>
        public bool UpdateContact(Contact contact, Interaction interaction)
        {
            return UpdateFacet(contact.Facets.GetValueOrDefault(_facetKey) as TFacet, interaction);
        }
    }
}
