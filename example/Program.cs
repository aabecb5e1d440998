// Plays the host: registers the service, submits two forms for one visitor, reads the answers
// back, evaluates rule conditions on the stored contact, merges a second contact and prints the
// xConnect model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Sitecore;
using Sitecore.Analytics;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.DependencyInjection;
using Sitecore.ExperienceForms.Models;
using Sitecore.ExperienceForms.Mvc.Models.Fields;
using Sitecore.ExperienceForms.Processing;
using Sitecore.Framework.Rules;
using Sitecore.GenericPersonalization.Extensions.Forms;
using Sitecore.GenericPersonalization.Model.XConnect;
using Sitecore.GenericPersonalization.Model.XConnect.Facets.FacetAreasData;
using Sitecore.GenericPersonalization.Model.XConnect.Handlers;
using Sitecore.GenericPersonalization.Rules.XConnect;
using Sitecore.GenericPersonalization.Rules.XConnect.Conditions;
using Sitecore.GenericPersonalization.Services;
using Sitecore.XConnect;
using Sitecore.XConnect.Client.Configuration;
using Sitecore.XConnect.Segmentation.ExpressionBuilder;

// The configurator is loaded by assembly-qualified name through reflection, so this project needs
// no compile-time reference to it; it fills the collection with the extension's services.
var services = new ServiceCollection();
var configuratorType = Type.GetType("Sitecore.GenericPersonalization.Services.DependencyInjection.CustomServicesConfigurator, Sitecore.GenericPersonalization.Services");
((IServicesConfigurator)Activator.CreateInstance(configuratorType)).Configure(services);
// Later lookups through ServiceLocator, including the facet service resolved below, read this
// provider, so it must be set before any form is submitted.
ServiceLocator.ServiceProvider = services.BuildServiceProvider();

var profileForm = Guid.NewGuid();
var tasteForm = Guid.NewGuid();
// Each form id is registered as a content item so the submission can look up the form's name; that
// name becomes the area name, which is why the rules below read the areas "Profile" and "Taste".
Context.Database.AddItem(new Item(ID.Parse(profileForm), "Profile"));
Context.Database.AddItem(new Item(ID.Parse(tasteForm), "Taste"));
// Starts a session whose contact is new and has no identifiers; the visitor identifier read below
// exists only after a submission has saved that contact.
Tracker.StartTracking();

void Submit(Guid formId, params IViewModel[] fields)
{
    // Prints whether the submit action reports success; a field it cannot save does not make the
    // whole submission fail.
    var saved = new SaveFacetAreas(new SubmitActionData()).ExecuteAction(new FormSubmitContext { FormId = formId, Fields = fields }, null);
    Console.WriteLine($"Submitted {Context.Database.GetItem(ID.Parse(formId)).Name}: {saved}");
}

// The Password field's type id is not a supported field type, so it is skipped with a warning; the
// others are stored as text, for example Birthday as "19900501T000000" and Age as "36".
Submit(profileForm,
    new InputViewModel<string> { Name = "Name", Value = "Ann", FieldTypeItemId = "{4EE89EA7-CEFE-4C8E-8532-467EF64591FC}" },
    new DateViewModel { Name = "Birthday", Value = new DateTime(1990, 5, 1), FieldTypeItemId = "{38137D30-7B2A-47D5-BBD8-133252C01B28}" },
    new NumberViewModel { Name = "Age", Value = 36, FieldTypeItemId = "{5B153FC0-FC3F-474F-8CB8-233FB1BEF292}" },
    new InputViewModel<string> { Name = "Password", Value = "secret", FieldTypeItemId = "{unsupported}" });
// List answers are stored as one value with the items joined by tabs, so Colours becomes
// "Red\tBlue".
Submit(tasteForm,
    new CheckBoxViewModel { Name = "Newsletter", Value = true, FieldTypeItemId = "{4DA85E8A-3B48-4BC6-9565-8C1F5F36DD1B}" },
    new ListViewModel { Name = "Colours", Value = ["Red", "Blue"], FieldTypeItemId = "{D86A361A-D4FF-46B2-9E97-A37FC5B1FE1A}" });

var service = ServiceLocator.ServiceProvider.GetService<IGenericPersonalizationFacetService>();
var visitor = Tracker.Current.Session.Contact.Identifiers.First();
void PrintPreferences(string title)
{
    Console.WriteLine(title);
    // GetContactPreferences gives null for a contact without stored answers; here both submissions
    // have saved, so it is not null.
    foreach (var area in service.GetContactPreferences(visitor).GetAreas())
    {
        foreach (var key in area.Keys)
        {
            // Tabs are shown as " | " so that a list answer such as "Red\tBlue" prints as "Red |
            // Blue".
            Console.WriteLine($"  {area.Name} / {key.Name} = {key.Value.Replace("\t", " | ")}");
        }
    }
}

PrintPreferences("Saved answers:");

var client = SitecoreXConnectClientConfiguration.GetClient("xconnect/clientconfig");
var reference = new IdentifiedContactReference(visitor.Source, visitor.Identifier);
var options = new ContactExecutionOptions(new ContactExpandOptions(FacetAreas.DefaultFacetKey));
// The client returns a copy of the stored contact holding only the FacetAreas facet; changes to
// this copy reach the store only through SetFacet followed by Submit.
var contact = client.Get(reference, options);

using (var loggerFactory = LoggerFactory.Create(builder => builder.AddSimpleConsole()))
{
    var conditionTypes = new[] { typeof(StringCondition), typeof(NumberCondition), typeof(DateCondition), typeof(TrueCondition) };
    // The locator maps each condition type's GUID to its type, so a rule can only create a
    // condition whose type is listed in conditionTypes; bound property values are all passed as
    // text.
    var factory = new LogEnabledPredicateFactory(new PropertyBinder(), new PredicateDescriptorLocator(conditionTypes.ToDictionary(type => type.GUID)), loggerFactory.CreateLogger("Rules"));
    var rules = new (string Name, Type Type, Dictionary<string, string> Properties)[]
    {
        ("Profile/Name equals 'Ann'", typeof(StringCondition), new() { ["AreaName"] = "Profile", ["Key"] = "Name", ["OperatorId"] = "{10537C58-1684-4CAB-B4C0-40C10907CE31}", ["RuleString"] = "Ann" }),
        ("Profile/Age > 40", typeof(NumberCondition), new() { ["AreaName"] = "Profile", ["Key"] = "Age", ["OperatorId"] = "{B88CD556-082E-4385-BB76-E4D1B565F290}", ["RuleNumber"] = "40" }),
        ("Profile/Birthday < today", typeof(DateCondition), new() { ["AreaName"] = "Profile", ["Key"] = "Birthday", ["OperatorId"] = "{E362A3A4-E230-4A40-A7C4-FC42767E908F}", ["RuleDate"] = "today" }),
        ("Taste/Newsletter is true", typeof(TrueCondition), new() { ["AreaName"] = "Taste", ["Key"] = "Newsletter" }),
        ("Taste/Colours is true", typeof(TrueCondition), new() { ["AreaName"] = "Taste", ["Key"] = "Colours" })
    };
    foreach (var rule in rules)
    {
        var condition = (ICondition)factory.Create(rule.Type.GUID, rule.Properties);
        // The context carries the contact as its only fact, which is where each condition finds
        // the stored areas; with Age stored as 36, the "Age > 40" rule should print False.
        Console.WriteLine($"Condition {rule.Name}: {condition.Evaluate(new RuleExecutionContext(contact))}");
    }
}

// The second contact is only in memory, so its facet is set through a client that never submits.
var source = new Contact();
SitecoreXConnectClientConfiguration.GetClient("xconnect/clientconfig").SetFacet(source, FacetAreas.DefaultFacetKey, new FacetAreas { Areas = { new Area("Taste", [new("Colours", "Green")]), new Area("Shop", [new("Store", "Leeds")]) } });
// Source values overwrite the target's, and missing areas and keys are added: Taste/Colours
// becomes "Green", Newsletter is kept, and a Shop area with Store = "Leeds" is added.
Console.WriteLine($"Merged: {new MergeFacetAreasHandler().MergeContacts(source, contact)}");
// The merge changed only the in-memory copy; queuing the facet and submitting writes it into the
// store that the service reads from.
client.SetFacet(contact, FacetAreas.DefaultFacetKey, contact.GetFacet<FacetAreas>());
client.Submit();
PrintPreferences("After the merge:");

// The model holds one facet, FacetAreas on Contact, under version 1.0, so this prints a single
// facet line.
var model = DataModelBuilder.Model;
Console.WriteLine($"Model {model.Name} {model.Version.Major}.{model.Version.Minor}");
foreach (var facet in model.Facets)
{
    Console.WriteLine($"  {facet.EntityType.Name} facet {facet.Key}: {facet.FacetType.FullName}");
}
