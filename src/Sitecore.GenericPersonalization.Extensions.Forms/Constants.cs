/*
 * Holds the tab separator used to join submitted form values, and the list of form field type item
 * IDs whose values SaveFacetAreas copies into facet areas. Fields whose type ID is not in
 * SupportedFormFields are skipped and logged as a warning.
 */
namespace Sitecore.GenericPersonalization.Extensions.Forms
{
    internal class Constants
    {
        /// <summary>
        /// Tab joins several values into one stored string, and GetModelValues turns tabs inside
        /// values into spaces so the joined parts stay distinct.
        /// </summary>
        internal const string FieldSeparator = "\t";
        internal const string SingleLineTextFieldTemplateId = "{4EE89EA7-CEFE-4C8E-8532-467EF64591FC}";
        internal const string MultilineFieldTemplateId = "{A296A1C1-0DA0-4493-A92E-B8191F43AEC6}";
        internal const string CheckboxFieldTemplateId = "{4DA85E8A-3B48-4BC6-9565-8C1F5F36DD1B}";
        internal const string DateFieldTemplateId = "{38137D30-7B2A-47D5-BBD8-133252C01B28}";
        internal const string NumberFieldTemplateId = "{5B153FC0-FC3F-474F-8CB8-233FB1BEF292}";
        internal const string CheckboxListFieldTemplateId = "{D86A361A-D4FF-46B2-9E97-A37FC5B1FE1A}";
        internal const string DropdownFieldTemplateId = "{E0CFADEE-1AC0-471D-A820-2E70D1547B4B}";
        internal const string ListBoxFieldTemplateId = "{222A2121-D370-4C6F-80A3-03C930B718BF}";
        internal const string RadioButtonListTemplateId = "{EDBD38A8-1AE9-42EC-8CCD-F5B0E2998B4F}";

        /// <summary>
        /// IsSupportedField compares with string equality, which is case-sensitive, so a type ID
        /// must match one of these strings exactly, braces and letter case included.
        /// </summary>
        internal static readonly string[] SupportedFormFields = new string[]
        {
            SingleLineTextFieldTemplateId,
            MultilineFieldTemplateId,
            CheckboxFieldTemplateId,
            DateFieldTemplateId,
            NumberFieldTemplateId,
            CheckboxListFieldTemplateId,
            DropdownFieldTemplateId,
            ListBoxFieldTemplateId,
            RadioButtonListTemplateId
        };
    }
}
