/*
 * Checks the facet areas model, the xConnect data model definition and the merge handler on
 * in-memory contacts. The Model helper builds a model with one area from key and value pairs, and
 * other areas are added to it with UpsertValue. ContactWith sets the facet through a client that
 * never submits, so the merge tests work only on the contacts' own facets and never reach the
 * shared store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sitecore.GenericPersonalization.Model.XConnect;
using Sitecore.GenericPersonalization.Model.XConnect.Facets.FacetAreasData;
using Sitecore.GenericPersonalization.Model.XConnect.Handlers;
using Sitecore.GenericPersonalization.Model.XConnect.Models;
using Sitecore.XConnect;
using Sitecore.XConnect.Client.Configuration;
using Sitecore.XConnect.Schema;
using Xunit;

public class ModelTests
{
    internal static FacetAreasModel Model(string area, params (string Key, string Value)[] keys)
    {
        // Goes through FromDictionary, so building a model this way applies the same name and
        // value checks as the tests below.
        return FacetAreasModel.FromDictionary(new() { [area] = keys.ToDictionary(key => key.Key, key => key.Value) });
    }

    [Fact]
    public void DataModelDefinesFacetAreasOnContact()
    {
        var model = DataModelBuilder.Model;

        Assert.Equal("Sitecore.XConnect.GenericPersonalization.Model", model.Name);
        Assert.Equal(new XdbModelVersion(1, 0), model.Version);
        Assert.Equal(new XdbFacetDefinition(typeof(Contact), typeof(FacetAreas), "FacetAreas"), Assert.Single(model.Facets));
    }

    [Fact]
    public void FacetWithRepeatedNamesBecomesOneAreaWhereTheLastKeyWins()
    {
        // Areas with the same name are merged and the later key wins ("a" is 1, then 2); names are
        // case-sensitive, so "form" and "Form" stay separate.
        var model = new FacetAreasModel(new FacetAreas
        {
            Areas =
            {
                new Area("form", [new("a", "1")]),
                new Area("form", [new("a", "2"), new("b", "3")]),
                new Area("Form", [new("a", "4")])
            }
        });

        Assert.Equal(["form", "Form"], model.GetAreas().Select(area => area.Name));
        Assert.Equal(["a", "b"], model.GetAreaKeys("form").Select(key => key.Name));
        Assert.Equal("2", model.GetValue("form", "a"));
        Assert.Equal("4", model.GetValue("Form", "a"));
        Assert.Null(model.GetValue("form", "c"));
        // An unknown area gives null, not an empty key list.
        Assert.Null(model.GetAreaKeys("other"));
    }

    [Fact]
    public void UpsertAndRemoveValuesAndAreas()
    {
        var model = Model("form", ("a", "1"));

        model.UpsertValue("form", "a", "2");
        model.UpsertValue("form", "b", "3");
        model.UpsertValue("other", "c", "4");
        var expected = Model("form", ("a", "2"), ("b", "3"));
        expected.UpsertValue("other", "c", "4");
        Assert.Equal(expected, model);

        Assert.True(model.TryRemoveValue("form", "a"));
        // Removal reports true only while the key exists, and false for a key already removed or
        // an area that does not exist.
        Assert.False(model.TryRemoveValue("form", "a"));
        Assert.False(model.TryRemoveValue("none", "a"));
        Assert.True(model.TryRemoveValue("other", "c"));
        // Removing the last key of an area removes the area itself.
        Assert.Null(model.GetAreaKeys("other"));
        Assert.True(model.TryRemoveArea("form"));
        Assert.False(model.TryRemoveArea("form"));
        Assert.Empty(model.GetAreas());
    }

    [Fact]
    public void ModelsCompareByContentInAnyOrder()
    {
        var model = Model("form", ("a", "1"), ("b", "2"));
        model.UpsertValue("other", "c", "3");
        var reordered = Model("other", ("c", "3"));
        reordered.UpsertValue("form", "b", "2");
        reordered.UpsertValue("form", "a", "1");

        // Equality ignores the order in which areas and keys were added, and the hash codes agree,
        // so models can be compared in any order; values and area names are still compared
        // exactly, including case.
        Assert.Equal(model, reordered);
        Assert.Equal(model.GetHashCode(), reordered.GetHashCode());
        Assert.NotEqual(Model("form", ("a", "1")), Model("form", ("a", "2")));
        Assert.NotEqual(Model("form", ("a", "1")), Model("Form", ("a", "1")));
    }

    [Fact]
    public void EmptyNamesValuesAndNullSourcesAreRejected()
    {
        var model = new FacetAreasModel();

        // A null dictionary gives InvalidOperationException, while a null facet in the constructor
        // gives ArgumentNullException; empty names, keys and values are rejected by UpsertValue.
        Assert.Throws<InvalidOperationException>(() => FacetAreasModel.FromDictionary(null));
        Assert.Throws<ArgumentNullException>(() => new FacetAreasModel(null));
        Assert.Throws<ArgumentNullException>(() => model.UpsertValue("", "a", "1"));
        Assert.Throws<ArgumentNullException>(() => model.UpsertValue("form", "", "1"));
        Assert.Throws<ArgumentNullException>(() => model.UpsertValue("form", "a", ""));
        Assert.Throws<ArgumentNullException>(() => model.GetValue("form", null));
        Assert.Throws<ArgumentNullException>(() => model.TryRemoveArea(null));
    }

    private static Contact ContactWith(FacetAreas facet)
    {
        var contact = new Contact();
        // A null facet leaves the contact without any FacetAreas facet, which is the missing-facet
        // case the merge tests need.
        if (facet != null)
        {
            SitecoreXConnectClientConfiguration.GetClient("xconnect/clientconfig").SetFacet(contact, FacetAreas.DefaultFacetKey, facet);
        }

        return contact;
    }

    [Fact]
    public void MergeOverwritesTargetValuesAndAddsMissingAreasAndKeys()
    {
        var source = ContactWith(new FacetAreas { Areas = { new Area("form", [new("a", "new"), new("b", "added")]), new Area("other", [new("c", "1")]) } });
        var target = ContactWith(new FacetAreas { Areas = { new Area("form", [new("a", "old"), new("kept", "2")]) } });

        // Source values win: "a" becomes "new", "b" and the "other" area are added, and the
        // target's own key "kept" stays.
        Assert.True(new MergeFacetAreasHandler().MergeContacts(source, target));

        var expected = Model("form", ("a", "new"), ("b", "added"), ("kept", "2"));
        expected.UpsertValue("other", "c", "1");
        Assert.Equal(expected, new FacetAreasModel(target.GetFacet<FacetAreas>()));
    }

    [Fact]
    public void MergeWithoutBothFacetsAndInteractionsChangeNothing()
    {
        var handler = new MergeFacetAreasHandler();
        var withFacet = ContactWith(new FacetAreas { Areas = { new Area("form", [new("a", "1")]) } });

        // A missing facet on either side makes the merge report false, and UpdateContact also
        // reports false; the final assertion shows the facet was left unchanged.
        Assert.False(handler.MergeContacts(ContactWith(null), withFacet));
        Assert.False(handler.MergeContacts(withFacet, ContactWith(null)));
        Assert.False(handler.UpdateContact(withFacet, new Interaction()));
        Assert.Equal(Model("form", ("a", "1")), new FacetAreasModel(withFacet.GetFacet<FacetAreas>()));
    }
}
