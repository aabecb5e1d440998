/*
 * Holds an area name, a key and a rule string as settable properties and has no logic of its own.
 */
using Sitecore.GenericPersonalization.Rules.XConnect.Conditions.Contracts;
using Sitecore.XConnect.Segmentation.Predicates;

namespace Sitecore.GenericPersonalization.Rules.XConnect.Conditions.Predicates
{
    public class AreaAndKeyMatches : IContactSearchQueryFactory, IGenericPersonalizationRule
    {
        public string AreaName { get; set; }
        public string Key { get; set; }

        public string RuleString { get; set; }
    }
}
