/*
 * Drives the forms submit action and the generic personalization facet service against the
 * in-memory host, then checks what the service reads back for the visitor. Each test starts its
 * own tracking session, so it works on a fresh visitor, and registers its forms as content items
 * whose names become area names. Helpers build field view models and submit them together in one
 * form submission. StoredContactWithoutFacet puts a contact into the store with no answers, giving
 * the service tests a known identifier without going through a form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Sitecore;
using Sitecore.Analytics;
using Sitecore.Analytics.Model.Entities;
using Sitecore.Analytics.Tracking;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.DependencyInjection;
using Sitecore.ExperienceForms.Models;
using Sitecore.ExperienceForms.Mvc.Models.Fields;
using Sitecore.ExperienceForms.Processing;
using Sitecore.GenericPersonalization.Extensions.Forms;
using Sitecore.GenericPersonalization.Model.XConnect.Models;
using Sitecore.GenericPersonalization.Services;
using Xunit;

// The tests share the host's static state: tracker, service locator, content database and store.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FormsAndServiceTests
{
    /// <summary>
    /// Field type item ids the tests put on their fields; the expectations below show which of them
    /// the submit action saves, while an id outside this set, such as "{unsupported}", is skipped
    /// with a warning.
    /// </summary>
    private const string SingleLine = "{4EE89EA7-CEFE-4C8E-8532-467EF64591FC}";
    private const string MultiLine = "{A296A1C1-0DA0-4493-A92E-B8191F43AEC6}";
    private const string Checkbox = "{4DA85E8A-3B48-4BC6-9565-8C1F5F36DD1B}";
    private const string Date = "{38137D30-7B2A-47D5-BBD8-133252C01B28}";
    private const string Number = "{5B153FC0-FC3F-474F-8CB8-233FB1BEF292}";
    private const string CheckboxList = "{D86A361A-D4FF-46B2-9E97-A37FC5B1FE1A}";
    private const string Dropdown = "{E0CFADEE-1AC0-471D-A820-2E70D1547B4B}";
    private const string ListBox = "{222A2121-D370-4C6F-80A3-03C930B718BF}";
    private const string RadioButtonList = "{EDBD38A8-1AE9-42EC-8CCD-F5B0E2998B4F}";

    /// <summary>
    /// xUnit creates a new instance for every test, so each test gets a freshly built provider from
    /// the same configurator the example uses.
    /// </summary>
    public FormsAndServiceTests()
    {
        var configuratorType = Type.GetType("Sitecore.GenericPersonalization.Services.DependencyInjection.CustomServicesConfigurator, Sitecore.GenericPersonalization.Services");
        var services = new ServiceCollection();
        ((IServicesConfigurator)Activator.CreateInstance(configuratorType)).Configure(services);
        ServiceLocator.ServiceProvider = services.BuildServiceProvider();
    }

    /// <summary>
    /// Resolved on every use, so it always comes from the provider the current test's constructor
    /// built.
    /// </summary>
    private static IGenericPersonalizationFacetService Service => ServiceLocator.ServiceProvider.GetService<IGenericPersonalizationFacetService>();

    /// <summary>
    /// Valid only once the session contact has been saved and has an identifier.
    /// </summary>
    private static ContactIdentifier Visitor => Tracker.Current.Session.Contact.Identifiers.First();

    private static Guid Form(string name)
    {
        var formId = Guid.NewGuid();
        // The item's name is the area name the answers are saved under, so the expected models
        // below use the form name.
        Context.Database.AddItem(new Item(ID.Parse(formId), name));
        return formId;
    }

    private static bool Submit(Guid formId, params IViewModel[] fields)
    {
        return new SaveFacetAreas(new SubmitActionData()).ExecuteAction(new FormSubmitContext { FormId = formId, Fields = fields }, null);
    }

    private static InputViewModel<string> Text(string name, string value, string fieldTypeItemId = SingleLine)
    {
        return new InputViewModel<string> { Name = name, Value = value, FieldTypeItemId = fieldTypeItemId };
    }

    private static ListViewModel List(string name, string fieldTypeItemId, params string[] values)
    {
        return new ListViewModel { Name = name, Value = values.ToList(), FieldTypeItemId = fieldTypeItemId };
    }

    /// <summary>
    /// The new session contact has no identifiers, so the contact manager saves it under an
    /// anonymous one, and LoadContact reads that identifier back from the store, where the contact
    /// holds no facet.
    /// </summary>
    internal static ContactIdentifier StoredContactWithoutFacet()
    {
        Tracker.StartTracking();
        var contactManager = (ContactManager)Factory.CreateObject("tracking/contactManager", true);
        contactManager.SaveContactToCollectionDb(Tracker.Current.Session.Contact);
        return contactManager.LoadContact(Tracker.Current.Session.Contact.ContactId, true).Identifiers.First();
    }

    [Fact]
    public void ConfiguratorRegistersTheFacetService()
    {
        Assert.IsType<GenericPersonalizationFacetService>(Service);
    }

    [Fact]
    public void SubmissionSavesTheSupportedAnswersOnTheNewVisitor()
    {
        Tracker.StartTracking();
        var formId = Form("Survey");

        // The expected values trace the rules: a tab inside one answer becomes a space ("Ann\tLee"
        // gives "Ann Lee"), and two fields named About are joined by a tab. List items are joined
        // by tabs after the blank item is dropped ("Red", " ", "Blue\tGreen" gives "Red\tBlue
        // Green"). The empty list, the unsupported field and the whitespace-only text are not
        // saved.
        Assert.True(Submit(formId,
            Text("Name", "Ann\tLee"),
            Text("About", "Tea", MultiLine),
            Text("About", "Cake", MultiLine),
            new CheckBoxViewModel { Name = "Newsletter", Value = true, FieldTypeItemId = Checkbox },
            new DateViewModel { Name = "Birthday", Value = new DateTime(1990, 5, 1), FieldTypeItemId = Date },
            new NumberViewModel { Name = "Age", Value = 36, FieldTypeItemId = Number },
            List("Colours", CheckboxList, "Red", " ", "Blue\tGreen"),
            List("Size", Dropdown, "M"),
            List("Fruit", ListBox, "Apple", "Pear"),
            List("Pet", RadioButtonList, "Cat"),
            List("Nothing", RadioButtonList),
            Text("Password", "secret", "{unsupported}"),
            Text("Blank", " ")));

        // Saving the answers also saves the session contact, so it is no longer new.
        Assert.False(Tracker.Current.Session.Contact.IsNew);
        var expected = ModelTests.Model("Survey",
            ("Name", "Ann Lee"), ("About", "Tea\tCake"), ("Newsletter", "True"), ("Birthday", "19900501T000000"), ("Age", "36"),
            ("Colours", "Red\tBlue Green"), ("Size", "M"), ("Fruit", "Apple\tPear"), ("Pet", "Cat"));
        Assert.Equal(expected, Service.GetContactPreferences(Visitor));
    }

    [Fact]
    public void LaterSubmissionsAddTheirAreaAndOverwriteOnlyTheirAnswers()
    {
        Tracker.StartTracking();
        var first = Form("First");
        var second = Form("Second");

        // Areas are kept per form, so the third submission replaces only First/a with "3"; First/b
        // keeps "2" and Second/a keeps "x".
        Assert.True(Submit(first, Text("a", "1"), Text("b", "2")));
        Assert.True(Submit(second, Text("a", "x")));
        Assert.True(Submit(first, Text("a", "3")));

        var expected = ModelTests.Model("First", ("a", "3"), ("b", "2"));
        expected.UpsertValue("Second", "a", "x");
        Assert.Equal(expected, Service.GetContactPreferences(Visitor));
    }

    [Fact]
    public void SubmissionWithNothingToSaveOnlyWarns()
    {
        Tracker.StartTracking();
        var output = new StringWriter();
        var standardOutput = Console.Out;
        // The warnings go to the console, so output is captured and then restored in finally, even
        // if the assertion fails, leaving later tests writing to the real console.
        Console.SetOut(output);
        try
        {
            // Returns true although nothing is stored: skipping every field only produces
            // warnings.
            Assert.True(Submit(Form("Empty"), Text("Password", "secret", "{unsupported}"), Text("Blank", "")));
        }
        finally
        {
            Console.SetOut(standardOutput);
        }

        Assert.Null(Service.GetContactPreferences(Visitor));
        Assert.Contains("Password field was not supported", output.ToString());
        // The count is of fields that could be saved, not of fields submitted: two fields were
        // sent and none qualified.
        Assert.Contains("Failed to save contact facet with the current form name Empty and form fields count 0.", output.ToString());
    }

    [Fact]
    public void SubmissionWithoutASessionContactFails()
    {
        Tracker.StartTracking();
        Tracker.Current.Session.Contact = null;

        // Without a session contact there is no one to save the answers on, so the action reports
        // failure.
        Assert.False(Submit(Form("Survey"), Text("Name", "Ann")));
    }

    [Fact]
    public void ServiceReadsAndReplacesPreferencesOfKnownContactsOnly()
    {
        var unknown = new ContactIdentifier("Anonymous", "unknown");
        var contact = StoredContactWithoutFacet();

        Assert.Null(Service.GetContactPreferences(contact));
        // Setting preferences for an identifier that is not in the store is silently dropped, so
        // the following read still gives null.
        Service.SetContactPreferences(unknown, ModelTests.Model("form", ("a", "1")));
        Assert.Null(Service.GetContactPreferences(unknown));

        Service.SetContactPreferences(contact, ModelTests.Model("form", ("a", "1"), ("b", "2")));
        // Set replaces the whole stored model, so the "form" area from the previous call is gone
        // afterwards.
        Service.SetContactPreferences(contact, ModelTests.Model("other", ("c", "3")));
        Assert.Equal(ModelTests.Model("other", ("c", "3")), Service.GetContactPreferences(contact));
    }

    [Fact]
    public void UpsertKeepsStoredKeysAndLetsIncomingKeysWin()
    {
        var contact = StoredContactWithoutFacet();
        var stored = ModelTests.Model("form", ("a", "1"), ("kept", "2"));
        stored.UpsertValue("other", "x", "1");
        Service.SetContactPreferences(contact, stored);

        // Upsert merges per key: "a" changes from 1 to 9, "new" is added, and the stored key
        // "kept" and the area "other" stay.
        Service.UpsertContactPreferences(contact, ModelTests.Model("form", ("a", "9"), ("new", "3")));

        var expected = ModelTests.Model("form", ("a", "9"), ("kept", "2"), ("new", "3"));
        expected.UpsertValue("other", "x", "1");
        Assert.Equal(expected, Service.GetContactPreferences(contact));
    }

    [Fact]
    public void ServiceRejectsNullArguments()
    {
        var contact = StoredContactWithoutFacet();

        // Every service entry point checks both its identifier and its model for null before
        // touching the store.
        Assert.Throws<ArgumentNullException>(() => Service.GetContactPreferences(null));
        Assert.Throws<ArgumentNullException>(() => Service.SetContactPreferences(null, new FacetAreasModel()));
        Assert.Throws<ArgumentNullException>(() => Service.SetContactPreferences(contact, null));
        Assert.Throws<ArgumentNullException>(() => Service.UpsertContactPreferences(null, new FacetAreasModel()));
        Assert.Throws<ArgumentNullException>(() => Service.UpsertContactPreferences(contact, null));
    }
}
