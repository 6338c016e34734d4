namespace MelveVo.Plugin.Misc.CustomForms;

/// <summary>
/// Posted field names shared between the storefront custom form views
/// and the form submission handler. Dynamic field inputs use the
/// <see cref="FieldPrefix" /> plus the field id; reserved names
/// identify the widget's fixed inputs.
/// </summary>
public static class CustomFormNames
{
    /// <summary>
    /// Prefix for dynamic field inputs. The full name carries the field id.
    /// </summary>
    public const string FieldPrefix = "customform_field_";

    /// <summary>
    /// Dynamic field input name for a field id.
    /// </summary>
    /// <param name="fieldId">Field id.</param>
    /// <returns>The posted input name.</returns>
    public static string Field(int fieldId) => FieldPrefix + fieldId;

    /// <summary>
    /// Name.
    /// </summary>
    public const string Name = "customform_name";

    /// <summary>
    /// Email.
    /// </summary>
    public const string Email = "customform_email";

    /// <summary>
    /// Phone.
    /// </summary>
    public const string Phone = "customform_phone";

    /// <summary>
    /// Selected country id.
    /// </summary>
    public const string CountryId = "customform_countryid";

    /// <summary>
    /// Selected state/province id.
    /// </summary>
    public const string StateProvinceId = "customform_stateprovinceid";

    /// <summary>
    /// Id of the form being submitted.
    /// </summary>
    public const string FormId = "customform_formid";

    /// <summary>
    /// Id of the placement the form was submitted through.
    /// </summary>
    public const string PlacementId = "customform_placementid";

    /// <summary>
    /// Page URL the form was rendered on.
    /// </summary>
    public const string PageUrl = "customform_pageurl";

    /// <summary>
    /// Current catalog product id.
    /// </summary>
    public const string ProductId = "customform_productid";

    /// <summary>
    /// Current catalog category id.
    /// </summary>
    public const string CategoryId = "customform_categoryid";

    /// <summary>
    /// Current catalog manufacturer id.
    /// </summary>
    public const string ManufacturerId = "customform_manufacturerid";

    /// <summary>
    /// Captcha input name.
    /// </summary>
    public const string Captcha = "captcha";

    /// <summary>
    /// Name of the submit button inside the form widget.
    /// </summary>
    public const string SendButton = "send-form";

    /// <summary>
    /// Suffix of the day input of a date picker field.
    /// </summary>
    public const string Field_Datepicker_Date_Day = "_day";

    /// <summary>
    /// Suffix of the month input of a date picker field.
    /// </summary>
    public const string Field_Datepicker_Date_Month = "_month";

    /// <summary>
    /// Suffix of the year input of a date picker field.
    /// </summary>
    public const string Field_Datepicker_Date_Year = "_year";

    /// <summary>
    /// Names used in the XML of the selected field values.
    /// </summary>
    public static class Xml
    {
        /// <summary>
        /// Name of the attribute holding the control type id of a field.
        /// </summary>
        public const string TYPE_ATTRIBUTE_NAME = "Type";
    }
}
