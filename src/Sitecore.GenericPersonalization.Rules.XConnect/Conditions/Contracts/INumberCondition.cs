namespace Sitecore.GenericPersonalization.Rules.XConnect.Conditions.Contracts
{
    /// <summary>
    /// Number text parsed as decimal with the current culture.
    /// </summary>
    internal interface INumberCondition
    {
        string RuleNumber { get; set; }
    }
}
