/*
 * Turns the XML of a submitted custom form into display markup: it parses the fields and their
 * values with the field parser, then builds one "<p><em>name</em></p><p>value" entry per value.
 * Fields that take free input show the raw value, shaped by control type: multiline text, a file
 * download link, a colour swatch or plain text. Fields with predefined values store value ids,
 * which are looked up and shown by their localized name. Entries are joined with the separator,
 * and a store base URL is fetched lazily, at most once per call, for download links.
 */
using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.CustomForms.Domain;
using MelveVo.Plugin.Misc.CustomForms.Extensions;
using Nop.Core;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Stores;
using Nop.Services.Html;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Media;

namespace MelveVo.Plugin.Misc.CustomForms.Services;

/// <summary>
/// Formats custom form field values
/// </summary>
public class CustomFormFieldFormatter : ICustomFormFieldFormatter
{
    private readonly IStoreContext _storeContext;
    private readonly IWorkContext _workContext;
    private readonly ICustomFormService _customFormService;
    private readonly IDownloadService _downloadService;
    private readonly ICustomFormFieldParser _customFormFieldParser;
    private readonly ILocalizationService _localizationService;
    private readonly IWebHelper _webHelper;
    private readonly IHtmlFormatter _htmlFormatter;
    /// <summary>
    /// Accepts only '#' followed by exactly 3 or 6 lowercase hex digits, so input must be
    /// lowercased before matching.
    /// </summary>
    private static readonly Regex HexColorRegex = new(@"^#([0-9a-f]{3}|[0-9a-f]{6})$", RegexOptions.Compiled);

    #region Ctor
    
    public CustomFormFieldFormatter(IStoreContext storeContext,
        IWorkContext workContext,
        ICustomFormService customFormService,
        IDownloadService downloadService,
        ICustomFormFieldParser customFormFieldParser,
        ILocalizationService localizationService,
        IWebHelper webHelper,
        IHtmlFormatter htmlFormatter)
    {
        _storeContext = storeContext;
        _workContext = workContext;
        _customFormService = customFormService;
        _downloadService = downloadService;
        _customFormFieldParser = customFormFieldParser;
        _localizationService = localizationService;
        _webHelper = webHelper;
        _htmlFormatter = htmlFormatter;
    }
    
    #endregion
    
    #region Methods
    
    /// <summary>
    /// Formats the custom field
    /// </summary>
    /// <param name="form">The custom form</param>
    /// <param name="fieldsXml">The fields XML</param>
    /// <param name="separator">The separator</param>
    /// <param name="htmlEncode">A value indicating whether to encode the value in order to support HTML tags as field display order content</param>
    /// <param name="allowHyperlinks">A value indicating whether to allow HTML hyperlink tags to rendered</param>
    /// <returns>The formatted custom field</returns>
    public virtual async Task<string> FormatFieldsAsync(CustomForm form, string fieldsXml, string separator = "<br />", bool htmlEncode = true, bool allowHyperlinks = true)
    {
        // Stays null until the first file upload needs a hyperlink, then is reused for every later
        // file field in this call.
        string storeUrl = null;
        // The working language is read once and used for both field names and value names.
        var languageId = (await _workContext.GetWorkingLanguageAsync()).Id;
        var stringBuilder = new StringBuilder();

        var fields = await _customFormFieldParser.ParseFieldsAsync(fieldsXml);
        foreach (var field in fields)
        {
            var name = await _localizationService.GetLocalizedAsync(field, x => x.Name, languageId);

            // The name is encoded once per field and reused by every value entry of that field.
            if (htmlEncode)
                name = WebUtility.HtmlEncode(name);
                
            var formattedField = string.Empty;

            // Each value of a field becomes its own entry, so a field with two values shows its
            // name twice.
            var values = await _customFormFieldParser.ParseValuesAsync(fieldsXml, field.Id);
            foreach (var value in values)
            {
                // Reset per value, so a value that produces no output does not repeat the previous
                // value's markup.
                formattedField = string.Empty;

                if (!field.ShouldHaveValues())
                {
                    switch (field.ControlType)
                    {
                        case CustomFormFieldControlType.MultilineTextbox:
                            // The htmlEncode flag is not consulted here; the text goes only
                            // through the HTML formatter.
                            formattedField = $"<p><em>{name}</em></p><p>{_htmlFormatter.FormatText(value)}";
                            break;
                        case CustomFormFieldControlType.FileUpload:
                        {
                            // The parse result is ignored; output appears only if the lookup
                            // returns a download.
                            Guid.TryParse(value, out var downloadGuid);
                            var download = await _downloadService.GetDownloadByGuidAsync(downloadGuid);
                            if (download != null)
                            {
                                // Without a stored filename, the download GUID text is used, so
                                // the shown name is that GUID followed by the extension.
                                var downloadFilename = download.Filename ?? download.DownloadGuid.ToString();
                                var filename = $"{downloadFilename}{download.Extension}";
                                if (htmlEncode)
                                    filename = WebUtility.HtmlEncode(filename);
                                var cellContents = filename;
                                if (allowHyperlinks)
                                {
                                    //hyperlinks are allowed

                                    storeUrl = storeUrl ?? await GetStoreUrlAsync();
                                    // With a store URL ending in '/', this yields that URL plus
                                    // "download/getfileupload?downloadGuid=" and the GUID.
                                    var downloadLink =
                                        $"{storeUrl}download/getfileupload?downloadGuid={download.DownloadGuid}";
                                    cellContents = $"<a class=\"fileuploadattribute\" href=\"{downloadLink}\">{filename}</a>";
                                }

                                formattedField = $"<p><em>{name}</em></p><p>{cellContents}";
                            }

                            break;
                        }
                        case CustomFormFieldControlType.ColorPicker:
                        {
                            // Null becomes empty, and for example " #ABC " becomes "#abc", which
                            // then matches.
                            var colorCode = (value ?? string.Empty).Trim().ToLowerInvariant();
                            if (HexColorRegex.IsMatch(colorCode))
                            {
                                // The colour goes into the style attribute without encoding, since
                                // a match allows only '#' and hex digits.
                                formattedField = $"<p><em>{name}</em></p><p><span class=\"color-swatch-inline\" style=\"background-color:{colorCode};\" aria-hidden=\"true\"></span><span class=\"color-code\">{colorCode}";
                            }
                            else
                            {
                                // A value that is not a valid hex colour is shown as text only,
                                // trimmed and lowercased, without a swatch.
                                var encodedValue = htmlEncode ? WebUtility.HtmlEncode(colorCode) : colorCode;
                                formattedField = $"<p><em>{name}</em></p><p>{encodedValue}";
                            }

                            break;
                        }
                        default:
                        {
                            var encodedValue = htmlEncode ? WebUtility.HtmlEncode(value) : value;
                            formattedField = $"<p><em>{name}</em></p><p>{encodedValue}";
                            break;
                        }
                    }
                }
                else if (int.TryParse(value, out var valueId))
                {
                    var fieldValue = await _customFormService.GetFieldValueByIdAsync(valueId);
                    // An id with no matching field value is skipped silently.
                    if (fieldValue != null)
                    {
                        var fieldValueName = await _localizationService.GetLocalizedAsync(fieldValue, x => x.Name, languageId);
                        if (htmlEncode)
                            fieldValueName = WebUtility.HtmlEncode(fieldValueName);
                        formattedField = $"<p><em>{name}</em></p><p>{fieldValueName}";
                    }
                }

                // Empty entries are skipped and the separator goes only between entries, so three
                // entries get two separators and none at the start or end.
                if (!string.IsNullOrEmpty(formattedField)) 
                {
                    if (stringBuilder.Length > 0)
                        stringBuilder.Append(separator);
                    stringBuilder.Append(formattedField);
                }
            }
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Builds the store base URL with exactly one trailing slash.
    /// </summary>
    private async Task<string> GetStoreUrlAsync()
    {
        var store = await _storeContext.GetCurrentStoreAsync();
        // The configured store URL wins when not blank, otherwise the web helper's store location;
        // for example "x.test//" becomes "x.test" here and "x.test/" after the slash is appended.
        var storeUrl = (!string.IsNullOrWhiteSpace(store?.Url) ? store.Url.Trim() : _webHelper.GetStoreLocation())
            .TrimEnd('/');

        return storeUrl + '/';
    }
    
    #endregion
}
