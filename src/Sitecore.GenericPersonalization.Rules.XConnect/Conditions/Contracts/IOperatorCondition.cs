/*
 * Declares the operator id that selects how a condition compares values.
 */
namespace Sitecore.GenericPersonalization.Rules.XConnect.Conditions.Contracts
{
    internal interface IOperatorCondition
    {
        #region General Properties

        string OperatorId { get; set; }

        #endregion
    }
}
