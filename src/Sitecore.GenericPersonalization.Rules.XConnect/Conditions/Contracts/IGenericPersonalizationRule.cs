/*
 * Declares the area name and key that locate a contact's stored facet value.
 */
namespace Sitecore.GenericPersonalization.Rules.XConnect.Conditions.Contracts
{
    public interface IGenericPersonalizationRule
    {
        #region General Properties
        string AreaName { get; set; }
        string Key { get; set; }
        #endregion
    }
}
