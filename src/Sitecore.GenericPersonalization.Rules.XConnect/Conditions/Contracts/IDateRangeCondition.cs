/*
 * Declares the start and end date texts of an inclusive date range.
 */
namespace Sitecore.GenericPersonalization.Rules.XConnect.Conditions.Contracts
{
    internal interface IDateRangeCondition
    {
        string RuleStartDate { get; set; }
        string RuleEndDate { get; set; }
    }
}
