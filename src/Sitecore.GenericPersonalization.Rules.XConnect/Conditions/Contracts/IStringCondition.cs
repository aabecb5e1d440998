/*
 * Declares the rule string that is compared with the stored facet value.
 */
namespace Sitecore.GenericPersonalization.Rules.XConnect.Conditions.Contracts
{
    internal interface IStringCondition
    {
        #region General Properties
        string RuleString { get; set; }
        #endregion
    }
}
