namespace Sitecore.GenericPersonalization.Rules.XConnect.Conditions.Contracts
{
    /// <summary>
    /// Number text parsed as decimal with the invariant culture.
    /// </summary>
    internal interface INumberCondition
    {
        string RuleNumber { get; set; }
    }
}
