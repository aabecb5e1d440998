/*
 * Runs the shared evaluation for contact rule conditions. It reads the FacetAreas facet from the
 * contact in the rule context and takes the string stored under AreaName and Key. It parses that
 * string with Parser, then applies the subclass's comparer to it and to the subclass's parsed rule
 * value. A missing facet, a missing value or a failed parse gives false instead of throwing, and
 * parse failures are logged as warnings.
 */
using System;
using Microsoft.Extensions.Logging;
using Sitecore.Framework.Rules;
using Sitecore.GenericPersonalization.Model.XConnect.Facets.FacetAreasData;
using Sitecore.GenericPersonalization.Model.XConnect.Models;
using Sitecore.GenericPersonalization.Rules.XConnect.Conditions.Contracts;

namespace Sitecore.GenericPersonalization.Rules.XConnect.Conditions.Abstract
{
    /// <summary>
    /// For conditions whose facet value and rule value share one type.
    /// </summary>
    public abstract class ConditionBase<TValue> : ConditionBase<TValue, TValue>
    {
        public ConditionBase(ILogger logger) : base(logger)
        {
        }
    }

    public abstract class ConditionBase<TParsedFacetValue, TParsedRuleValue> : ILoggableCondition, IGenericPersonalizationRule
    {
        protected abstract bool GetParsedRuleValue(out TParsedRuleValue parsedRuleValue);

        protected abstract Func<TParsedFacetValue, TParsedRuleValue, bool> GetComparer();

        public ConditionBase(ILogger logger)
        {
            Logger = logger;
        }

        public ILogger Logger { get; }

        public string AreaName { get; set; }
        public string Key { get; set; }

        public bool Evaluate(IRuleExecutionContext context)
        {
            FacetAreas facet = context.Fact<Sitecore.XConnect.Contact>().GetFacet<FacetAreas>();

            if (facet == null)
            {
                return false;
            }

            string facetValue = new FacetAreasModel(facet).GetValue(AreaName, Key);
            if (facetValue == null)
            {
                return false;
            }

            if (!Parser.TryParseFromString(facetValue, out TParsedFacetValue parsedFacetValue))
            {
                Logger.LogWarning($"Failed to parse facet value for area '{AreaName}' " +
                                  $"and key '{Key}' as {typeof(TParsedFacetValue).Name}.");
                return false;
            }


            // The rule value is parsed only after the facet value succeeds, so a bad rule value is
            // logged only for contacts that hold a parsable value.
            if (!GetParsedRuleValue(out TParsedRuleValue parsedRuleValue))
            {
                Logger.LogWarning($"Failed to parse rule value for area '{AreaName}' " +
                                  $"and key '{Key}' as {typeof(TParsedFacetValue).Name}.");
                return false;
            }

            return GetComparer().Invoke(parsedFacetValue, parsedRuleValue);
        }
    }
}
