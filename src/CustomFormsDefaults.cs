using Nop.Core.Caching;

namespace MelveVo.Plugin.Misc.CustomForms;

/// <summary>
/// Represents plugin constants
/// </summary>
public static class CustomFormsDefaults
{
    /// <summary>
    /// nopCommerce plugin system name
    /// </summary>
    public const string SystemName = "MelveVo.CustomForms";

    /// <summary>
    /// Prefix for the plugin's localization string resources
    /// </summary>
    public const string ResourcePrefix = "MelveVo.Plugin.Misc.CustomForms";

    /// <summary>
    /// Virtual path of the plugin views folder
    /// </summary>
    public const string ViewsPath = "~/Plugins/MelveVo.CustomForms/Views/";

    /// <summary>
    /// Route name used to render a custom form on its own page
    /// </summary>
    public const string FormPageRouteName = "MelveVo.CustomForms.FormPage";

    /// <summary>
    /// Route name used to submit a custom form rendered by a public widget
    /// </summary>
    public const string WidgetSubmitRouteName = "MelveVo.CustomForms.WidgetSubmit";

    /// <summary>
    /// Route name used by dependent custom form fields to load child values
    /// </summary>
    public const string FieldChangeRouteName = "MelveVo.CustomForms.FieldChange";

    /// <summary>
    /// Route name used by custom form file upload fields
    /// </summary>
    public const string UploadFileRouteName = "MelveVo.CustomForms.UploadFile";

    /// <summary>
    /// Route name of the storefront list of the customer's own form submissions
    /// </summary>
    public const string MySubmissionsRouteName = "MelveVo.CustomForms.MySubmissions";

    /// <summary>
    /// Route name of the storefront form submission details page
    /// </summary>
    public const string SubmissionDetailsRouteName = "MelveVo.CustomForms.SubmissionDetails";

    /// <summary>
    /// Plugin cache key prefix that is not tied to a specific entity id
    /// </summary>
    public const string CachePrefix = "MelveVo.CustomForms.";

    /// <summary>
    /// Gets the cache key for active placement rules
    /// </summary>
    public static CacheKey PlacementRulesCacheKey => new($"{CachePrefix}placement.rules");

    /// <summary>
    /// Gets the cache key for forms available in the admin placement selector
    /// </summary>
    public static CacheKey AvailableFormsCacheKey => new($"{CachePrefix}forms.available");

    /// <summary>
    /// Gets the cache key for all custom form fields
    /// </summary>
    public static CacheKey FieldsCacheKey => new($"{CachePrefix}fields");

    /// <summary>
    /// Gets the cache key for all custom form field values
    /// </summary>
    public static CacheKey FieldValuesCacheKey => new($"{CachePrefix}fieldvalues");

    /// <summary>
    /// Gets the cache key for the themes path
    /// </summary>
    public static CacheKey ThemesPathCacheKey => new($"{CachePrefix}themes.path");

    /// <summary>
    /// Gets the cache key for counting file uploads from one IP address
    /// </summary>
    public static CacheKey UploadsPerIpCacheKey => new($"{CachePrefix}uploads.ip");

    /// <summary>
    /// Item key used to assign a unique page instance number to each rendered custom form
    /// </summary>
    public const string InstanceCounterItemKey = $"{CachePrefix}InstanceCounter";

    /// <summary>
    /// HttpContext item key used to emit shared form assets once per page request
    /// </summary>
    public const string AssetsItemKey = $"{CachePrefix}Assets";

    /// <summary>
    /// HttpContext item key used to emit shared uploader assets once per page request
    /// </summary>
    public const string UploadAssetsItemKey = $"{CachePrefix}UploadAssets";

    /// <summary>
    /// Minutes for which uploads from one IP address are counted
    /// </summary>
    public const int UploadsPerIpCacheMinutes = 60;

    /// <summary>
    /// Maximum length of a prefill text value
    /// </summary>
    public const int MaxPrefillTextLength = 400;

    /// <summary>
    /// Field value used when a file field does not set its maximum file size in kilobytes
    /// </summary>
    public const int DefaultMaxFileSizeKBytes = 10240;

    /// <summary>
    /// Field value used when a text, password or textarea field does not set its maximum length
    /// </summary>
    public const int DefaultTextBoxMaxLength = 4000;

    /// <summary>
    /// Field value used when a multiline input does not set its maximum length
    /// </summary>
    public const int DefaultMultilineTextboxMaxLength = 20000;

    /// <summary>
    /// Default picture size of an image squares field
    /// </summary>
    public const int DefaultImageSquaresPictureSize = 120;

    /// <summary>
    /// Maximum length of the page url recorded on a submission
    /// </summary>
    public const int MaxPageUrlLength = 1000;

    /// <summary>
    /// Maximum number of submissions shown on the customer's own submissions list
    /// </summary>
    public const int MySubmissionsMaxCount = 200;

    /// <summary>
    /// Tab id of the plugin's item in the customer navigation menu
    /// </summary>
    public const int CustomerNavigationTabId = 731;

    /// <summary>
    /// Prefix of the marker stored for a file field upload
    /// </summary>
    public const string UploadMarkerPrefix = $"{SystemName}:";

    public static string GetPendingUploadMarker(int fieldId) => UploadMarkerPrefix + $"pending:{fieldId}";

    public static string GetSubmissionUploadMarker(int submissionId) => UploadMarkerPrefix + $"submission:{submissionId}";

    /// <summary>
    /// Card name of the managed Form Fields card on the form edit page
    /// </summary>
    public const string FormFieldsCardName = "customforms-form-fields";

    /// <summary>
    /// Card name of the managed Form Placements card on the form edit page
    /// </summary>
    public const string FormPlacementsCardName = "customforms-form-placements";

    /// <summary>
    /// Posted field name prefix for form custom field inputs
    /// </summary>
    public const string PostedNamePrefix = "customform_";

    /// <summary>
    /// Virtual path of the rich text editor template used by the form edit page
    /// </summary>
    public const string RichEditorTemplatePath = $"{ViewsPath}CustomFormAdmin/EditorTemplates/RichEditor.cshtml";

    /// <summary>
    /// URL of the admin configuration page of the plugin (also the pattern of its route)
    /// </summary>
    public const string ConfigurationRouteName = "admin/custom-form/settings";

    /// <summary>
    /// Name of the admin controller of the plugin settings
    /// </summary>
    public const string ControllerName = "CustomFormSettings";

    /// <summary>
    /// Prefix of the plugin's localization string resource names, with the trailing dot
    /// </summary>
    public const string LocaleStringResourcesPrefix = ResourcePrefix + ".";

    /// <summary>
    /// System name of the message template sent to the store owner on a submission
    /// </summary>
    public const string MessageTemplateSystemNameStoreOwner = MessageTemplateCustom.SystemNameStoreOwner;

    /// <summary>
    /// System name of the message template sent to the customer on a submission
    /// </summary>
    public const string MessageTemplateSystemNameCustomer = MessageTemplateCustom.SystemNameCustomer;

    /// <summary>
    /// System name of the permission to manage form submissions
    /// </summary>
    public const string PermissionSystemName = Infrastructure.CustomFormsPermissionConfigManager.MANAGE_SUBMISSIONS;

    /// <summary>
    /// Prefix of the download URL that marks a download as a file field upload
    /// </summary>
    public const string UploadDownloadUrlPrefix = UploadMarkerPrefix;

    /// <summary>
    /// Prefix of the marker in the download URL of a file field upload
    /// </summary>
    public const string DownloadMarkerPrefix = UploadMarkerPrefix;

    /// <summary>
    /// Name of the host's route that serves an upload by its GUID (route value downloadId)
    /// </summary>
    public const string DownloadGuidRouteName = "GetFileUpload";

    /// <summary>
    /// Cache key prefix of the view and style paths resolved for a theme
    /// </summary>
    public const string PublicStylePrefixCacheKey = $"{CachePrefix}themes.path";

    /// <summary>
    /// Cache key prefix of the cached forms
    /// </summary>
    public const string FormsPrefix = $"{CachePrefix}forms";

    /// <summary>
    /// Cache key prefix of the cached form fields
    /// </summary>
    public const string FieldsByFormPrefix = $"{CachePrefix}field";

    /// <summary>
    /// Cache key prefix of the cached placements
    /// </summary>
    public const string WidgetByZonePrefix = $"{CachePrefix}placement";

    /// <summary>
    /// File extension of a view
    /// </summary>
    public const string ViewsFileExtension = ".cshtml";

    /// <summary>
    /// File extension of a style sheet
    /// </summary>
    public const string StyleFileExtension = ".css";

    /// <summary>
    /// Path of the storefront view of a form on its own page, resolved in the views folder of the theme or the plugin
    /// </summary>
    public const string PublicCustomFormViewPath = "Default/PublicInfo/CustomForm";

    /// <summary>
    /// Path of the storefront view of a form in a widget zone, resolved in the views folder of the theme or the plugin
    /// </summary>
    public const string PublicCustomFormWidgetViewPath = "Default/PublicInfo/CustomFormWidget";

    /// <summary>
    /// Path of the storefront view of the customer's own submissions, resolved in the views folder of the theme or the plugin
    /// </summary>
    public const string MySubmissionsViewPath = "Default/PublicInfo/MySubmissions";

    /// <summary>
    /// Path of the storefront view of a submission of the customer, resolved in the views folder of the theme or the plugin
    /// </summary>
    public const string MySubmissionDetailsViewPath = "Default/PublicInfo/SubmissionDetails";
}
