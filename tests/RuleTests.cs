/*
 * These tests build rule conditions through a logging predicate factory from a type GUID and a set
 * of string properties. Each condition is evaluated against a contact that is freshly stored and
 * reloaded with a single answer in area "form" under key "answer", and the test asserts the
 * boolean result. Any property pair can override the default area and key, which the missing-data
 * cases depend on. xUnit constructs the class once per test, so the fake logger and the factory
 * never carry records from one test into another.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Testing;
using Sitecore.Framework.Rules;
using Sitecore.GenericPersonalization.Model.XConnect.Facets.FacetAreasData;
using Sitecore.GenericPersonalization.Rules.XConnect;
using Sitecore.GenericPersonalization.Rules.XConnect.Conditions;
using Sitecore.GenericPersonalization.Rules.XConnect.Conditions.Contracts;
using Sitecore.GenericPersonalization.Rules.XConnect.Conditions.Predicates;
using Sitecore.XConnect;
using Sitecore.XConnect.Client.Configuration;
using Sitecore.XConnect.Segmentation.ExpressionBuilder;
using Xunit;

public class RuleTests
{
    /// <summary>
    /// These operator ids are shared across the string, number and date tests; other operator ids
    /// appear inline in the test rows.
    /// </summary>
    private const string Equal = "{066602E2-ED1D-44C2-A698-7ED27FD3A2CC}";
    private const string LessThan = "{E362A3A4-E230-4A40-A7C4-FC42767E908F}";
    private const string GreaterThan = "{B88CD556-082E-4385-BB76-E4D1B565F290}";

    /// <summary>
    /// The logger is shared by every condition created in one test, so later assertions can read
    /// the latest record or the whole snapshot.
    /// </summary>
    private readonly FakeLogger _logger = new FakeLogger();
    private readonly LogEnabledPredicateFactory _factory;

    public RuleTests()
    {
        // The factory can only create these seven types, each keyed by its GUID; an unregistered
        // GUID is expected to throw ArgumentException.
        var types = new[] { typeof(StringCondition), typeof(NumberCondition), typeof(DateCondition), typeof(DateRangeCondition), typeof(TrueCondition), typeof(FalseCondition), typeof(AreaAndKeyMatches) };
        _factory = new LogEnabledPredicateFactory(new PropertyBinder(), new PredicateDescriptorLocator(types.ToDictionary(type => type.GUID)), _logger);
    }

    /// <summary>
    /// A visitor saved to the store with the answer in area "form", loaded back as the host loads it.
    /// </summary>
    private static Sitecore.XConnect.Contact StoredContact(string answer)
    {
        // The identifier comes from a contact stored without the facet, so passing a null answer
        // leaves it without the area and gives the missing-facet case.
        var identifier = FormsAndServiceTests.StoredContactWithoutFacet();
        var reference = new IdentifiedContactReference(identifier.Source, identifier.Identifier);
        // The expand options ask for the facet key, so the loaded contact carries the facet the
        // conditions read.
        var options = new ContactExecutionOptions(new ContactExpandOptions(FacetAreas.DefaultFacetKey));
        var client = SitecoreXConnectClientConfiguration.GetClient("xconnect/clientconfig");
        if (answer != null)
        {
            // The facet is set on a contact that has just been loaded, and Submit sends the change
            // to the store before the reload below.
            client.SetFacet(client.Get(reference, options), FacetAreas.DefaultFacetKey, new FacetAreas { Areas = { new Area("form", [new("answer", answer)]) } });
            client.Submit();
        }

        // The contact is reloaded so the condition sees what the store returned rather than the
        // object written above.
        return client.Get(reference, options);
    }

    /// <summary>
    /// The properties arrive as alternating name and value pairs, so their count must be even; a
    /// trailing name would index past the end of the array.
    /// </summary>
    private bool Evaluate(Type condition, string answer, params string[] properties)
    {
        // These defaults point at the stored answer, and any later pair with the same name
        // replaces them.
        var bound = new Dictionary<string, string> { ["AreaName"] = "form", ["Key"] = "answer" };
        for (var i = 0; i < properties.Length; i += 2)
        {
            bound[properties[i]] = properties[i + 1];
        }

        var predicate = (ICondition)_factory.Create(condition.GUID, bound);
        // Every call stores and reloads a fresh contact, so no two evaluations share contact
        // state.
        return predicate.Evaluate(new RuleExecutionContext(StoredContact(answer)));
    }

    /// <summary>
    /// Each row gives an operator id, the stored answer, the rule string and the expected result;
    /// with Equal, the row expects false even though answer and rule string are identical.
    /// </summary>
    [Theory]
    [InlineData("{10537C58-1684-4CAB-B4C0-40C10907CE31}", "Red", "red", false)]
    [InlineData("{537244C2-3A3F-4B81-A6ED-02AF494C0563}", "Red", "red", true)]
    [InlineData("{A6AC5A6B-F409-48B0-ACE7-C3E8C5EC6406}", "Red", "red", true)]
    [InlineData("{6A7294DF-ECAE-4D5F-A8D2-C69CB1161C09}", "Red", "red", false)]
    [InlineData("{2E67477C-440C-4BCA-A358-3D29AED89F47}", "Dark red", "red", true)]
    [InlineData("{F8641C26-EE27-483C-9FEA-35529ECC8541}", "Red", "^R.d$", true)]
    [InlineData("{FDD7C6B1-622A-4362-9CFF-DDE9866C68EA}", "Red wine", "wine", false)]
    [InlineData("{22E1F05F-A17A-4D0C-B376-6F7661500F03}", "Red wine", "wine", true)]
    [InlineData(Equal, "Red", "Red", false)]
    public void StringConditionAppliesItsOperator(string operatorId, string answer, string ruleString, bool expected)
    {
        Assert.Equal(expected, Evaluate(typeof(StringCondition), answer, "OperatorId", operatorId, "RuleString", ruleString));
    }

    [Theory]
    [InlineData(Equal, "5", true)]
    [InlineData("{814EF7D0-1639-44FD-AEEF-735B5AC14425}", "5", true)]
    [InlineData(GreaterThan, "5", false)]
    [InlineData("{2E1FC840-5919-4C66-8182-A33A1039EDBF}", "4", false)]
    [InlineData(LessThan, "6", true)]
    [InlineData("{3627ED99-F454-4B83-841A-A0194F0FB8B4}", "5", false)]
    public void NumberConditionAppliesItsOperator(string operatorId, string ruleNumber, bool expected)
    {
        // The stored value is fixed at 5, so the rows show direction: LessThan against 6 is true
        // because 5 < 6, and GreaterThan against 5 is false.
        Assert.Equal(expected, Evaluate(typeof(NumberCondition), "5", "OperatorId", operatorId, "RuleNumber", ruleNumber));
    }

    [Fact]
    public void NumberConditionReadsInvariantDecimalsUnderACommaCulture()
    {
        var culture = CultureInfo.CurrentCulture;
        // German formatting uses a comma as the decimal separator, so the expected true for 1.5 >
        // 1.25 shows that both the stored and the rule numbers are parsed culture-invariantly.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.True(Evaluate(typeof(NumberCondition), "1.5", "OperatorId", GreaterThan, "RuleNumber", "1.25"));
        }
        finally
        {
            // Restoring the culture in finally keeps it from leaking to later tests on the same
            // thread, even when the assertion fails.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Theory]
    [InlineData("20240501", Equal, true)]
    [InlineData("20240501Z", Equal, true)]
    [InlineData("20240501T000000", Equal, true)]
    [InlineData("20240501T120000Z", Equal, true)]
    [InlineData("2024-05-01", Equal, true)]
    [InlineData("20240502", LessThan, true)]
    public void DateConditionComparesCalendarDays(string ruleDate, string operatorId, bool expected)
    {
        // The stored time is one second before midnight, and each Equal row expects true whatever
        // time or Z suffix the rule carries, so only the calendar day is compared.
        Assert.Equal(expected, Evaluate(typeof(DateCondition), "20240501T235959", "OperatorId", operatorId, "RuleDate", ruleDate));
    }

    [Fact]
    public void DateConditionReadsKeywordsAsToday()
    {
        // The keyword rows show mixed case ("today", "Now") being accepted, and "Now" equals today
        // because the comparison is by day.
        var today = DateTime.UtcNow.ToString("yyyyMMdd");

        Assert.True(Evaluate(typeof(DateCondition), today, "OperatorId", Equal, "RuleDate", "today"));
        Assert.True(Evaluate(typeof(DateCondition), today, "OperatorId", Equal, "RuleDate", "Now"));
        Assert.True(Evaluate(typeof(DateCondition), today, "OperatorId", LessThan, "RuleDate", "tomorrow"));
        Assert.True(Evaluate(typeof(DateCondition), today, "OperatorId", GreaterThan, "RuleDate", "yesterday"));
    }

    [Theory]
    [InlineData("20240501", "20240503", true)]
    [InlineData("20240502T230000", "20240502", true)]
    [InlineData("20240503", "20240504", false)]
    [InlineData("20240430", "20240501", false)]
    public void DateRangeConditionIsInclusiveByDay(string ruleStartDate, string ruleEndDate, bool expected)
    {
        // The stored time is noon. The second row starts at 23:00 on that same day and still
        // matches, so both ends are compared by whole day and included; the rows where the day
        // falls just outside the range expect false.
        Assert.Equal(expected, Evaluate(typeof(DateRangeCondition), "20240502T120000", "RuleStartDate", ruleStartDate, "RuleEndDate", ruleEndDate));
    }

    [Theory]
    [InlineData(typeof(TrueCondition), "True", true)]
    [InlineData(typeof(TrueCondition), "false", false)]
    [InlineData(typeof(FalseCondition), "false", true)]
    [InlineData(typeof(FalseCondition), "True", false)]
    public void TrueAndFalseConditionsMatchTheStoredFlag(Type condition, string answer, bool expected)
    {
        // No properties are added, so the condition reads the stored answer as a flag, and the
        // rows show that case does not matter.
        Assert.Equal(expected, Evaluate(condition, answer));
    }

    [Fact]
    public void MissingFacetAreaOrKeyNeverMatches()
    {
        // This operator is the one that matches "Red" against "red" in the string theory, so a
        // false here can only come from the missing data.
        const string NotEqual = "{A6AC5A6B-F409-48B0-ACE7-C3E8C5EC6406}";

        Assert.False(Evaluate(typeof(StringCondition), null, "OperatorId", NotEqual, "RuleString", "x"));
        Assert.False(Evaluate(typeof(StringCondition), "Red", "OperatorId", NotEqual, "RuleString", "x", "AreaName", "other"));
        Assert.False(Evaluate(typeof(StringCondition), "Red", "OperatorId", NotEqual, "RuleString", "x", "Key", "other"));
    }

    [Fact]
    public void UnparseableValuesDoNotMatchAndLogAWarning()
    {
        Assert.False(Evaluate(typeof(NumberCondition), "many", "OperatorId", Equal, "RuleNumber", "5"));
        // The message names the area, the key and the target type, and it says whether the facet
        // value or the rule value failed to parse.
        Assert.Equal("Failed to parse facet value for area 'form' and key 'answer' as Decimal.", _logger.LatestRecord.Message);

        Assert.False(Evaluate(typeof(DateRangeCondition), "20240502", "RuleStartDate", "20240501", "RuleEndDate", "someday"));
        Assert.Equal("Failed to parse rule value for area 'form' and key 'answer' as DateTime.", _logger.LatestRecord.Message);
        // The snapshot holds every record from this test, and all of them must be warnings.
        Assert.All(_logger.Collector.GetSnapshot(), record => Assert.Equal(LogLevel.Warning, record.Level));
    }

    [Fact]
    public void NumberConditionWithAnUnknownOperatorThrows()
    {
        // An operator id outside the number condition's known set is expected to throw rather than
        // return false.
        Assert.Throws<NotSupportedException>(() => Evaluate(typeof(NumberCondition), "5", "OperatorId", "{00000000-0000-0000-0000-000000000000}", "RuleNumber", "5"));
    }

    [Fact]
    public void FactoryGivesLoggableConditionsTheLoggerAndOthersTheDefaultPath()
    {
        var properties = new Dictionary<string, string> { ["AreaName"] = "form", ["Key"] = "answer", ["RuleString"] = "Red" };

        // The logger is set on conditions that take one, and each property is bound to the member
        // of the same name.
        var condition = Assert.IsType<StringCondition>(_factory.Create(typeof(StringCondition).GUID, properties));
        Assert.Same(_logger, condition.Logger);
        Assert.Equal(("form", "answer", "Red"), (condition.AreaName, condition.Key, condition.RuleString));

        // The same properties are bound here, but the test checks only the values and makes no
        // logger assertion.
        var predicate = Assert.IsType<AreaAndKeyMatches>(_factory.Create(typeof(AreaAndKeyMatches).GUID, properties));
        Assert.Equal(("form", "answer", "Red"), (predicate.AreaName, predicate.Key, predicate.RuleString));

        Assert.Throws<ArgumentException>(() => _factory.Create(Guid.NewGuid(), properties));
    }
}
