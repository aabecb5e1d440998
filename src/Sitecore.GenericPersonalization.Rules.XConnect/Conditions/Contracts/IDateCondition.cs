/*
 * Declares the rule date text that Parser turns into a DateTime.
 */
namespace Sitecore.GenericPersonalization.Rules.XConnect.Conditions.Contracts
{
    internal interface IDateCondition
    {
        string RuleDate { get; set; }
    }
}
