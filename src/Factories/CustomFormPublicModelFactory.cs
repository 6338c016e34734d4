/*
 * Builds the storefront model for one custom form, shown either as a standalone page or as a
 * widget placement. PrepareCustomFormModelAsync is the entry point: it copies localized form text,
 * sets captcha and honeypot options, fills contact details from the current customer on a first
 * render, fills the country and state lists, and then calls PrepareFieldsAsync. PrepareFieldsAsync
 * builds each field and restores its values either from posted field XML after a failed submit or
 * from query and route prefill on a first render, then evaluates field conditions. Widget instance
 * numbers are kept per request in HttpContext.Items, so repeated widgets get distinct DOM
 * identifiers.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using MelveVo.Plugin.Misc.CustomForms.Domain;
using MelveVo.Plugin.Misc.CustomForms.Extensions;
using MelveVo.Plugin.Misc.CustomForms.Models;
using Microsoft.AspNetCore.Http;
using Nop.Web.Framework.Mvc.Routing;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Localization;
using MelveVo.Plugin.Misc.CustomForms.Services;
using Nop.Core;

namespace MelveVo.Plugin.Misc.CustomForms.Factories;

/// <summary>Prepares data for rendering custom forms in the storefront, including fields, values, captcha, and honeypot settings.</summary>
public partial class CustomFormPublicModelFactory : ICustomFormPublicModelFactory
{
    /// <summary>
    /// Shared compiled pattern that decides whether a color value is acceptable. It is used both
    /// when applying a color prefill and when dropping a stored color picker default that does not
    /// match.
    /// </summary>
    private static readonly Regex ColorPickerRgbRegex = new(a.dav("Zega_NzPTy0wa5Nb9GhSU7vvRBywbNs1lb6ax9UKCuRQx0PC4O3yXPcwTAZq+yDhsK4_", 7332384903181147), RegexOptions.Compiled);
    private readonly ICustomFormService _customFormService;
    private readonly ICustomFormProcessingService _customFormProcessingService;
    private readonly ICustomFormFieldParser _customFormFieldParser;
    private readonly Nop.Services.Customers.ICustomerService _customerService;
    private readonly Nop.Services.Directory.ICountryService _countryService;
    private readonly Nop.Services.Directory.IStateProvinceService _stateProvinceService;
    private readonly Nop.Services.Media.IDownloadService _downloadService;
    private readonly Nop.Services.Media.IPictureService _pictureService;
    private readonly Nop.Services.Localization.ILanguageService _languageService;
    private readonly Nop.Services.Localization.ILocalizationService _localizationService;
    private readonly Nop.Services.Helpers.IDateTimeHelper _dateTimeHelper;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly INopUrlHelper _nopUrlHelper;
    private readonly IStoreContext _storeContext;
    private readonly Nop.Services.Helpers.IWebHelper _webHelper;
    private readonly IWorkContext _workContext;
    private readonly CaptchaSettings _captchaSettings;
    private readonly SecuritySettings _securitySettings;
    private readonly CustomFormsSettings _customFormsSettings;
    private readonly TestDataPlugin _testDataPlugin;

    /// <summary>Initializes a new instance of the <see cref="CustomFormPublicModelFactory"/> class.</summary>
    /// <param name="customFormService">Custom form service.</param>
    /// <param name="customFormProcessingService">Custom form processing service.</param>
    /// <param name="customFormFieldParser">Custom form field parser.</param>
    /// <param name="customerService">Customer service.</param>
    /// <param name="countryService">Country service.</param>
    /// <param name="stateProvinceService">State/province service.</param>
    /// <param name="downloadService">Download service.</param>
    /// <param name="pictureService">Picture service.</param>
    /// <param name="languageService">Language service.</param>
    /// <param name="localizationService">Localization service.</param>
    /// <param name="dateTimeHelper">Date time helper.</param>
    /// <param name="httpContextAccessor">HTTP context accessor.</param>
    /// <param name="nopUrlHelper">Nop URL helper.</param>
    /// <param name="storeContext">Store context.</param>
    /// <param name="webHelper">Web helper.</param>
    /// <param name="workContext">Work context.</param>
    /// <param name="captchaSettings">Captcha settings.</param>
    /// <param name="securitySettings">Security settings.</param>
    /// <param name="customFormsSettings">Custom forms settings.</param>
    /// <param name="testDataPlugin">Test data plugin.</param>
    public CustomFormPublicModelFactory(
        MelveVo.Plugin.Misc.CustomForms.Services.ICustomFormService customFormService,
        MelveVo.Plugin.Misc.CustomForms.Services.ICustomFormProcessingService customFormProcessingService,
        MelveVo.Plugin.Misc.CustomForms.Services.ICustomFormFieldParser customFormFieldParser,
        Nop.Services.Customers.ICustomerService customerService,
        Nop.Services.Directory.ICountryService countryService,
        Nop.Services.Directory.IStateProvinceService stateProvinceService,
        Nop.Services.Media.IDownloadService downloadService,
        Nop.Services.Media.IPictureService pictureService,
        Nop.Services.Localization.ILanguageService languageService,
        Nop.Services.Localization.ILocalizationService localizationService,
        Nop.Services.Helpers.IDateTimeHelper dateTimeHelper,
        IHttpContextAccessor httpContextAccessor,
        INopUrlHelper nopUrlHelper,
        IStoreContext storeContext,
        Nop.Services.Helpers.IWebHelper webHelper,
        IWorkContext workContext,
        CaptchaSettings captchaSettings,
        SecuritySettings securitySettings,
        CustomFormsSettings customFormsSettings,
        TestDataPlugin testDataPlugin)
    {
        _customFormService = customFormService;
        _customFormProcessingService = customFormProcessingService;
        _customFormFieldParser = customFormFieldParser;
        _customerService = customerService;
        _countryService = countryService;
        _stateProvinceService = stateProvinceService;
        _downloadService = downloadService;
        _pictureService = pictureService;
        _languageService = languageService;
        _localizationService = localizationService;
        _dateTimeHelper = dateTimeHelper;
        _httpContextAccessor = httpContextAccessor;
        _nopUrlHelper = nopUrlHelper;
        _storeContext = storeContext;
        _webHelper = webHelper;
        _workContext = workContext;
        _captchaSettings = captchaSettings;
        _securitySettings = securitySettings;
        _customFormsSettings = customFormsSettings;
        _testDataPlugin = testDataPlugin;
    }

    /// <summary>Gets the instance identifier for a form (or widget) in the current request.</summary>
    /// <param name="formId">The form identifier.</param>
    /// <param name="isWidget">A value indicating whether this is a widget.</param>
    /// <param name="placementId">The placement identifier for widgets.</param>
    /// <returns>The instance identifier.</returns>
    protected virtual string GetInstanceId(int formId, bool isWidget, int placementId)
    {
        // For a page form the identifier depends only on the form id, with a fixed prefix and
        // suffix and no counter. Widgets take the counter path below.
        if (!isWidget)
            return $"{a.dav("eXq2qI3qfrpHzev4MwGUMOSzvjrQZG8RZDZR5JkC0n8N8V6rm1p9PsNtTukMLCg4", 40871723180250)}{formId}{a.dav("ckG0HsI2060zDsokv0KmKw==", 13105857192633)}";
        // Numbering starts at 1. When there is no HttpContext the counter is neither read nor
        // stored, so every widget in that case gets instance 1.
        int instanceNumber = 1;
        System.Collections.Generic.IDictionary<object, object> items = _httpContextAccessor.HttpContext?.Items;
        if (items != null)
        {
            // The counter is one value shared by all widgets of all forms in the request, not one
            // per form: the first widget rendered gets 1 and the next gets 2, even if it shows a
            // different form. A stored value that is not an int is ignored and numbering restarts
            // at 1.
            if (items.TryGetValue(a.dav("FPWNQs6qEmegzGMo1FaaDdpxYVIGX4566X9mjUD0Wr4YL6xz1kuoX4Pa/rE5tga1lkHLjlDby5SKyI2eaWq+1Q==", 11549268543309), out object? value) && value is int lastInstanceNumber)
                instanceNumber = lastInstanceNumber + 1;
            // Writes back the number just used so the next call in the same request continues from
            // it.
            items[a.dav("FPWNQs6qEmegzGMo1FaaDdpxYVIGX4566X9mjUD0Wr4YL6xz1kuoX4Pa/rE5tga1lkHLjlDby5SKyI2eaWq+1Q==", 11549268543309)] = instanceNumber;
        }
        // Widget identifiers combine the form id, the placement id and the per-request number. For
        // example, form 5 in placement 3, rendered as the second widget, yields the prefix, 5, a
        // separator, 3, a separator, then 2.
        return $"{a.dav("eXq2qI3qfrpHzev4MwGUMOSzvjrQZG8RZDZR5JkC0n8N8V6rm1p9PsNtTukMLCg4", 40871723180250)}{formId}{a.dav("wKTdCiVqto0Rlr/AUCqeRZJ7/YGoZ7do6ZD5PdAp1UU=", 9244036978623)}{placementId}{a.dav("zEvVTlME5rCwEKWwvjGcwc3SL+OVMA69CdiEKnS9jio=", 7779688140596)}{instanceNumber}";
    }

    /// <summary>Gets the language code to use for reCAPTCHA hl parameter.</summary>
    /// <returns>The captcha language code. If automatic selection is enabled, best effort language match is used when supported.</returns>
    protected virtual async Task<string> GetCaptchaLanguageAsync()
    {
        // Lower-cased configured language, with null treated as empty. This is the result whenever
        // automatic choice is off or the working language is not in the supported list.
        string configuredLanguage = (_captchaSettings.ReCaptchaDefaultLanguage ?? string.Empty).ToLowerInvariant();
        if (!_captchaSettings.AutomaticallyChooseLanguage)
            return configuredLanguage;

        // Fixed set of codes accepted for automatic selection. Matching is an exact,
        // case-sensitive list lookup against the lower-cased two-letter name of the working
        // language.
        var supportedLanguageCodes = new List<string>
        {
            a.dav("IEhGLflwyxv6TGIAYMb1VAmAsigCl7fwZxXDyqqdahrtpq3GHo72m7Bhy5W3pnvnKQ==", 11488159102482),
            a.dav("JgiCwP6hhvRYjIlBBq7U3PpJkw==", 11936636238866),
            a.dav("UMM3g5LXmESs5l9UCwJGo7Q/", 14532462545498),
            a.dav("utqAVEiG8sRXOtnuqi8hijD5Ea6J", 13080980914531),
            a.dav("19TsH9iDIMla3DIBYbBbSqqkLEmS", 10615076422190),
            a.dav("MDBga8PzlimF3/PKgqP+v+X41q5vUC1UeMU=", 11966503686705),
            a.dav("FIDDQR26XsI1vmRzj4ejEl8pww==", 13204690258981),
            a.dav("iLAPXck96vPXLaYXysdDAGRELeL2", 13518274164753),
            a.dav("xn7VTe4phi+P+UF9mHNTzVyE/A==", 11531398999574),
            a.dav("3Y8fwjOQx3aEGZ9HMT0ukiXuAA==", 11570304663088),
            a.dav("FsF20uZVq83UczAtaXO009KAOg==", 10008993733858),
            a.dav("D+XLCBKxpQdkJOGgT806qA==", 12182366598259),
            a.dav("IFurhmzSNxiW3Wt2YBWIrFguqZ8zLQ==", 11673715780159),
            a.dav("KsD3WfywL9D2aVDi3DEmucff+ZjS", 11572497026949),
            a.dav("DLgiMdJQbY1F78cpLd5pL5nBOaSwrg==", 11544466578300),
            a.dav("GgonMouX8Y0VACxTyuPM5cVI/Q==", 13080969550292),
            a.dav("SdsCnyPIG2thMWEMrhYBdSjQJg==", 12126989117521),
            a.dav("MZt2FEe2HOyEUjrJ0WIOPEMQJw==", 10856650408237),
            a.dav("9he0CgKlRHlQUWBfvMe2wCPcuQ==", 11804099828153),
            a.dav("81w+kFhm9+0xmqWvNwymALbhtAj+WQ==", 14094850040392),
            a.dav("6jgWl0AG8f8Vm97HLrK9VvogeXo=", 10053966425046),
            a.dav("a6/5ythxfzV1UDhk/q93wzwG", 11600281229316),
            a.dav("BTl6qMBTojM47QEGwekm9eI5j2AL", 13807932013597),
            a.dav("2+04yV/QHBt63Nli", 12596192067715),
            a.dav("YjyFdylMnC174ZqRyhjtT4FARuuN", 11877820948530),
            a.dav("KP0vAn9xJ+ZphB7NbAxiSOcjsqA7", 14516079967560),
            a.dav("PvQiVQKhukIc1qf37aovapXUuQ==", 13498715415843),
            a.dav("8E33UFQ49wCfEC89mz8Iu5xn", 13879791047157),
            a.dav("oQPDvl/QinJgEBPCdFkmBw==", 11631761344157),
            a.dav("qesdJadOtg47zQWK/uA4+qzGsIx9KJWu", 12235237896880),
            a.dav("reR7xMgkrlf/Bx0NWwPRzq5dUQalWXq7nFOL", 11982222060040),
            a.dav("7bHa2Ac/uJd71+zw5GDUI6iud3/c/awZdaPtbVIY", 11559822504809),
            a.dav("FmIUh1rpQEJkEfez/4n4+1VZMg==", 11230308964443),
            a.dav("1WsLBZ4Etu7OZCvuggrwqcEfmE3R", 11361024212721),
            a.dav("DicDGZvS2OdGjBnK1BvUKBAUwA==", 14668503434205),
            a.dav("vr1LyUOixe7SwCBomr5yaw==", 10601445385946),
            a.dav("gmVelAX5qygA71VIWTEX2YR8RJI=", 10902357940084),
            a.dav("kjxTBG2pChRlqS7YkAqn+D0eRQ==", 12936719923954),
            a.dav("UiUYRTXPxj/Geg3Grg2FddW0uA==", 14033306306580),
            a.dav("N9sKl4nbbU8WE89o6x9FKnf1IU3NbqtJSC29f+LA", 12314009887679),
            a.dav("YT11XqT0e5xoZH+ysGl4xw==", 14418161034548),
            a.dav("tPz3E/O9F/BLCW80qvIORw==", 14268934550581),
            a.dav("TTg7CmM305vbHAh4lH2Ji7zflHk=", 14433411054493),
            a.dav("IoQ6csmhlfiKKit9KR9m8O8aTsNs+Q==", 11700815108112),
            a.dav("NrJdRIazRh5P3Oq37hY1Ti9h4aSX", 13783770390446),
            a.dav("eK3ewdnL9r2tj/alAT+AT66yblQxsQ==", 13291376415047),
            a.dav("XVN35v09FcQVAgzHn9MpamMX1PA=", 11345336590919),
            a.dav("QUlCnp5rREXroIMbBzNAfA==", 10412321161172),
            a.dav("82dmszJBW3xy3vlRKg36HsvA4YU5", 11267492600853),
            a.dav("HQnWVCPuWaDyWN3BzUmuLFq9", 11777024247183),
            a.dav("szsqN0c7uY8Ebw/uI3KI4A==", 14070514544990),
            a.dav("GeBryqj4KOp9KqoJ/r2rnSlOFUlErHJxIKs=", 12284738876892),
            a.dav("rkrWCwo8vcc6bEyKFK8sMA==", 10324282653350),
            a.dav("xKc4HwLE3toxn1sfVQnTUBdU7LWpYiZE0w==", 11351141290637),
            a.dav("hZA/YVyHVYNy21pAJpBvtw==", 11445963870668),
            a.dav("bwLtl08X7+JsJIgq9YFqKYricTnz7g==", 13382297919241)
        };

        Language? workingLanguage = await _workContext.GetWorkingLanguageAsync();

        // With no working language the code becomes empty, and it then goes through the same list
        // lookup.
        string currentLanguage = workingLanguage != null
            ? _languageService.GetTwoLetterIsoLanguageName(workingLanguage).ToLowerInvariant()
            : string.Empty;

        // With automatic choice on and a working language whose two-letter name is in the list,
        // that name is returned. Otherwise the configured setting is used, even if it is empty.
        return supportedLanguageCodes.Contains(currentLanguage)
            ? currentLanguage
            : configuredLanguage;
    }

    /// <summary>Gets the prefill value for a field from the request.</summary>
    /// <param name="field">The custom form field.</param>
    /// <param name="prefillValues">The request prefill values (from query and route data), or <c>null</c>.</param>
    /// <returns>The prefill value, or <c>null</c> if not available.</returns>
    protected virtual string? GetPrefillValue(CustomFormField field, IDictionary<string, string>? prefillValues)
    {
        // A missing or empty prefill source means no prefill at all.
        if (prefillValues == null || prefillValues.Count == 0)
            return null;

        // Keys to match: QueryStringKey (if set), then the field's form name
        var keysToMatch = new List<string>();
        if (!string.IsNullOrWhiteSpace(field.QueryStringKey))
            keysToMatch.Add(field.QueryStringKey.Trim());
        // The field's generated form name is always tried last, so a non-blank value under the
        // configured key wins over one under the field name.
        keysToMatch.Add(CustomFormNames.Field(field.Id));

        foreach (var key in keysToMatch)
        {
            // Key comparison ignores case. When no key matches, FirstOrDefault yields a default
            // pair whose Value is null, which the whitespace check below skips.
            var pair = prefillValues.FirstOrDefault(p => p.Key.Equals(key, StringComparison.OrdinalIgnoreCase));
            // A matching key that holds only whitespace does not end the search; the next key is
            // tried. Example: QueryStringKey " topic " with prefill {"TOPIC": " Sales "} returns
            // "Sales".
            if (!string.IsNullOrWhiteSpace(pair.Value))
                return pair.Value.Trim();
        }

        return null;
    }

    /// <summary>Resolves prefilled text values to choice IDs by matching field value IDs, names, or localized names.</summary>
    /// <param name="values">The field values to match against.</param>
    /// <param name="texts">The values to match (IDs, names, text).</param>
    /// <returns>The matching choice IDs.</returns>
    private async Task<List<int>> ResolvePrefilledChoiceIdsAsync(IList<CustomFormFieldValue> values, IEnumerable<string> texts)
    {
        var ids = new List<int>();
        // Each text is trimmed and blank ones are dropped before matching, so " Red " matches as
        // "Red" and an all-space part is skipped.
        foreach (string text in texts.Select(t => t.Trim()).Where(t => !string.IsNullOrEmpty(t)))
        {
            // A null values list is treated as empty, giving no matches.
            foreach (var value in values ?? new List<CustomFormFieldValue>())
            {
                // The localized name is looked up for every candidate value on every text, so cost
                // grows with the number of texts times the number of values.
                string localizedName = await _localizationService.GetLocalizedAsync(value, x => x.Name);
                // A text matches a value by its id, its stored name or its localized name, all
                // compared case-insensitively. For example, "7" or "red" would each select value 7
                // named "Red".
                if (!text.Equals(value.Id.ToString(), StringComparison.InvariantCultureIgnoreCase) &&
                    !text.Equals(value.Name?.Trim(), StringComparison.InvariantCultureIgnoreCase) &&
                    !text.Equals(localizedName?.Trim(), StringComparison.InvariantCultureIgnoreCase))
                    continue;
                // Duplicates are collapsed, so two texts naming the same value add its id once.
                // Ids keep the order of the texts that matched.
                if (!ids.Contains(value.Id))
                    ids.Add(value.Id);
                // Only the first matching value is taken per text, so if two values share a name,
                // the earlier one in the list wins.
                break;
            }
        }
        return ids;
    }

    /// <summary>Applies a prefill value to a field model (selects choices or sets default value).</summary>
    /// <param name="fieldModel">The field model to update.</param>
    /// <param name="field">The custom form field.</param>
    /// <param name="values">The field values (for choice-based fields).</param>
    /// <param name="prefillValue">The prefill value from the request.</param>
    protected virtual async Task ApplyPrefillValueAsync(PublicCustomFormModel.FieldModel fieldModel, CustomFormField field, IList<CustomFormFieldValue> values, string prefillValue)
    {
        // A blank or missing prefill leaves the field's stored defaults untouched.
        if (string.IsNullOrWhiteSpace(prefillValue))
            return;

        // Control types not listed below, such as date pickers and file uploads, ignore prefill.
        switch (field.ControlType)
        {
            case CustomFormFieldControlType.DropdownList:
            case CustomFormFieldControlType.RadioList:
            case CustomFormFieldControlType.ColorSquares:
            case CustomFormFieldControlType.ImageSquares:
                // Single-choice controls use only the first resolved id.
                var listIds = await ResolvePrefilledChoiceIdsAsync(values, new[] { prefillValue });
                // When nothing matches, the stored pre-selections are kept rather than cleared.
                // When something matches, every other value is deselected.
                if (listIds.Any())
                    foreach (var item in fieldModel.Values)
                        item.IsPreSelected = item.Id == listIds[0];
                break;

            case CustomFormFieldControlType.Checkboxes:
                // Checkbox prefill is a comma-separated list. For example, "Red, 3" resolves to
                // the value named Red and the value with id 3, when such values exist, and exactly
                // those boxes are checked.
                var parts = prefillValue.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                var checkIds = await ResolvePrefilledChoiceIdsAsync(values, parts);
                if (checkIds.Any())
                    foreach (var item in fieldModel.Values)
                        item.IsPreSelected = checkIds.Contains(item.Id);
                break;

            case CustomFormFieldControlType.TextBox:
            case CustomFormFieldControlType.MultilineTextbox:
                // Text prefill replaces the default and is cut to
                // CustomFormsDefaults.MaxPrefillTextLength characters; a shorter value is used
                // whole.
                fieldModel.DefaultValue = prefillValue.Length <= CustomFormsDefaults.MaxPrefillTextLength ? prefillValue : prefillValue[..CustomFormsDefaults.MaxPrefillTextLength];
                break;

            case CustomFormFieldControlType.ColorPicker:
                // The color is trimmed and lower-cased, and a fixed prefix is added when it does
                // not start with '#'. It is used only if the shared color pattern then matches;
                // otherwise the stored default stays.
                var colorValue = prefillValue.Trim().ToLowerInvariant();
                if (!colorValue.StartsWith('#'))
                    colorValue = a.dav("JRqnPictjR4bgIC0k8xg7w==", 13130857633644u) + colorValue;
                if (ColorPickerRgbRegex.IsMatch(colorValue))
                    fieldModel.DefaultValue = colorValue;
                break;
        }
    }

    /// <summary>Prepares the custom form fields for storefront rendering.</summary>
    /// <param name="model">The custom form model.</param>
    /// <param name="form">The custom form entity.</param>
    /// <param name="overrideFieldsXml">Optional override fields XML (from POST). When set, fields are rendered with the submitted values.</param>
    /// <param name="prefillValues">Optional prefill values from request (query and route data).</param>
    protected virtual async Task PrepareFieldsAsync(PublicCustomFormModel model, CustomForm form, string overrideFieldsXml, IDictionary<string, string>? prefillValues)
    {
        // Fields are rebuilt from scratch on every call, so a reused model does not collect
        // duplicate fields.
        model.Fields.Clear();
        // Override mode is chosen by a null check alone, so an empty string still takes the
        // posted-values path below.
        bool hasOverrideFields = overrideFieldsXml != null;
        string fieldXml = overrideFieldsXml ?? string.Empty;
        // A non-positive configured picture size falls back to
        // CustomFormsDefaults.DefaultImageSquaresPictureSize. The chosen size is also exposed on
        // the model for the view.
        int imageSquaresSize = _customFormsSettings.ImageSquaresPictureSize > 0 ? _customFormsSettings.ImageSquaresPictureSize : CustomFormsDefaults.DefaultImageSquaresPictureSize;
        model.ImageSquaresPictureSize = imageSquaresSize;

        var fields = await _customFormService.GetFieldsByFormIdAsync(form.Id);

        foreach (var field in fields)
        {
            var fieldModel = new PublicCustomFormModel.FieldModel
            {
                Id = field.Id,
                Name = await _localizationService.GetLocalizedAsync(field, x => x.Name),
                IsRequired = field.IsRequired,
                ControlType = field.ControlType,
                DefaultValue = await _localizationService.GetLocalizedAsync(field, x => x.DefaultValue),
                Placeholder = await _localizationService.GetLocalizedAsync(field, x => x.Placeholder),
                HintText = await _localizationService.GetLocalizedAsync(field, x => x.HintText),
                ValidationType = field.ValidationType
            };

            // Handle file upload specific validation
            if (!string.IsNullOrEmpty(field.ValidationFileAllowedExtensions))
                fieldModel.AllowedFileExtensions = field.ValidationFileAllowedExtensions
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => x.Trim().TrimStart('.'))
                    .Where(x => !string.IsNullOrEmpty(x))
                    .ToList();

            // Choice values are loaded only for control types that carry values. Other fields get
            // null here and an empty list when prefill is applied.
            var values = field.ShouldHaveValues() ? await _customFormService.GetFieldValuesAsync(field.Id) : null;

            if (field.ShouldHaveValues() && values != null)
            {
                foreach (var value in values)
                {
                    // Each choice starts from its stored pre-selection, which the override or
                    // prefill steps below may replace. Picture URLs are produced only for image
                    // squares that have a picture set: a thumbnail at the chosen size, and a
                    // full-size URL requested with size 0.
                    fieldModel.Values.Add(new()
                    {
                        Id = value.Id,
                        Name = await _localizationService.GetLocalizedAsync(value, x => x.Name),
                        ColorSquaresRgb = value.ColorSquaresRgb,
                        IsPreSelected = value.IsPreSelected,
                        PictureUrl = value.PictureId > 0 && field.ControlType == CustomFormFieldControlType.ImageSquares ? await _pictureService.GetPictureUrlAsync(value.PictureId, imageSquaresSize, false) : null,
                        FullPictureUrl = value.PictureId > 0 && field.ControlType == CustomFormFieldControlType.ImageSquares ? await _pictureService.GetPictureUrlAsync(value.PictureId, 0, false) : null,
                    });
                }
            }

            // Posted values take priority: the form is redrawn with what the user sent, and query
            // or route prefill is not applied.
            if (hasOverrideFields)
            {
                switch (field.ControlType)
                {
                    case CustomFormFieldControlType.DropdownList:
                    case CustomFormFieldControlType.RadioList:
                    case CustomFormFieldControlType.Checkboxes:
                    case CustomFormFieldControlType.ColorSquares:
                    case CustomFormFieldControlType.ImageSquares:
                        // Stored pre-selections are cleared first, so only the posted choices
                        // remain selected; none are selected when nothing was posted for the
                        // field.
                        foreach (var fieldValue in fieldModel.Values)
                            fieldValue.IsPreSelected = false;

                        // Posted values are parsed as ids, and a non-numeric entry becomes 0.
                        var valueIds = (await _customFormFieldParser.ParseValuesAsync(fieldXml, field.Id)).Select(v => int.TryParse(v, out var id) ? id : 0).ToList();

                        foreach (var fieldValue in fieldModel.Values)
                            fieldValue.IsPreSelected = valueIds.Contains(fieldValue.Id);

                        break;

                    case CustomFormFieldControlType.TextBox:
                    case CustomFormFieldControlType.MultilineTextbox:
                    case CustomFormFieldControlType.ColorPicker:
                        var textValues = await _customFormFieldParser.ParseValuesAsync(fieldXml, field.Id);
                        // The first posted value replaces the default. With nothing posted, the
                        // field is shown empty rather than with its stored default.
                        fieldModel.DefaultValue = textValues.FirstOrDefault() ?? string.Empty;
                        break;

                    case CustomFormFieldControlType.Datepicker:
                        var dateValues = await _customFormFieldParser.ParseValuesAsync(fieldXml, field.Id);
                        // The posted date must match a fixed exact format under the current
                        // culture. If it does not parse, day, month and year stay unset.
                        if (dateValues.Any() && DateTime.TryParseExact(dateValues[0], a.dav("XYEjQ4Dp9/C8dlPmp1j9oh4yno1C", 8266026110282u), CultureInfo.CurrentCulture, DateTimeStyles.None, out var parsedDate))
                        {
                            fieldModel.SelectedDay = parsedDate.Day;
                            fieldModel.SelectedMonth = parsedDate.Month;
                            fieldModel.SelectedYear = parsedDate.Year;
                        }

                        break;

                    case CustomFormFieldControlType.FileUpload:
                        // The stored default is cleared first, so a file field never shows it. It
                        // is then restored only from a posted download guid that resolves to a
                        // download.
                        fieldModel.DefaultValue = string.Empty;
                        var downloadValues = await _customFormFieldParser.ParseValuesAsync(fieldXml, field.Id);

                        // A missing or malformed guid leaves the field empty.
                        if (!Guid.TryParse(downloadValues.FirstOrDefault(), out var downloadGuid))
                            break;

                        var download = await _downloadService.GetDownloadByGuidAsync(downloadGuid);

                        if (download == null)
                            break;

                        fieldModel.DefaultValue = download.DownloadGuid.ToString();
                        // The shown name is the download's file name, or its guid when the name is
                        // null, followed by the extension.
                        fieldModel.UploadedFileName = $"{download.Filename ?? download.DownloadGuid.ToString()}{download.Extension}";
                        // The link to the uploaded file is built from a fixed route name with the
                        // download guid as its parameter.
                        fieldModel.UploadedFileUrl = _nopUrlHelper.RouteUrl(a.dav("FYhGMps0etFAn31eg7p9fqf4dYiQG4AA", 13909440331510u), new { downloadId = download.DownloadGuid });
                        break;

                    // Read-only checkboxes and any other control type keep their stored state on
                    // redraw.
                    case CustomFormFieldControlType.ReadonlyCheckboxes:
                    default:
                        break;
                }
            }
            else
            {
                // On a first render a file field likewise never shows a stored default value.
                if (field.ControlType == CustomFormFieldControlType.FileUpload)
                    fieldModel.DefaultValue = string.Empty;

                string? prefillValue = GetPrefillValue(field, prefillValues);
                // Choice fields without loaded values get an empty list, so prefill for them finds
                // no matches.
                await ApplyPrefillValueAsync(fieldModel, field, values ?? new List<CustomFormFieldValue>(), prefillValue);
            }

            // On a first render, a color picker default that fails the shared color pattern is
            // dropped so the picker starts empty. Posted colors are left as submitted.
            if (field.ControlType == CustomFormFieldControlType.ColorPicker && !string.IsNullOrEmpty(fieldModel.DefaultValue) && !hasOverrideFields && !ColorPickerRgbRegex.IsMatch(fieldModel.DefaultValue.Trim().ToLowerInvariant()))
                fieldModel.DefaultValue = string.Empty;

            model.Fields.Add(fieldModel);
        }

        // Both flags are computed over all fields, not only visible ones. HasFileUpload is true if
        // any field is a file upload.
        model.HasConditions = fields.Any(f => !string.IsNullOrEmpty(f.ConditionAttributeXml));
        model.HasFileUpload = fields.Any(f => f.ControlType == CustomFormFieldControlType.FileUpload);

        if (model.HasConditions)
        {
            // Condition evaluation starts from an empty attribute XML that collects every
            // pre-selected choice across all value-bearing fields. This way conditions see the
            // state after override or prefill.
            var attributeXml = string.Empty;

            var checkableFields = model.Fields
                .Where(f => f.ControlType.ShouldHaveValues());

            foreach (var fieldModel in checkableFields)
            {
                // Each field model was built from this fields list, so the lookup by id finds its
                // entity.
                var field = fields.First(f => f.Id == fieldModel.Id);

                // Each selected choice is added separately, so a checkbox field with two boxes
                // checked contributes two entries.
                foreach (var valueModel in fieldModel.Values.Where(v => v.IsPreSelected))
                    attributeXml = await _customFormFieldParser.AddFieldAsync(attributeXml, field, valueModel.Id.ToString());
            }

            // This runs only after the selection XML is complete, because a field's condition may
            // depend on fields that come later in the list.
            foreach (var fieldModel in model.Fields)
            {
                var field = fields.First(f => f.Id == fieldModel.Id);
                // A field is hidden only when the condition check returns false; any other result
                // leaves it visible.
                fieldModel.IsHidden = await _customFormFieldParser.IsConditionMetAsync(field, attributeXml) == false;
            }
        }
    }

    #region Methods

    /// <summary>Prepares the custom form model for a form or widget.</summary>
    /// <param name="model">The custom form model to update; if <c>null</c>, a new instance is created.</param>
    /// <param name="form">The custom form entity.</param>
    /// <param name="isWidget">A value indicating whether the form is rendered as a widget.</param>
    /// <param name="placementRule">The placement rule when the form is rendered as a widget.</param>
    /// <param name="pageContext">The current page context.</param>
    /// <param name="overrideFieldsXml">Optional override fields XML (from POST). When set, fields are rendered with these values (e.g. after validation failure).</param>
    /// <param name="prefillValues">Optional prefill values from request (query then route data).</param>
    /// <returns>The prepared custom form model.</returns>
    public virtual async Task<PublicCustomFormModel> PrepareCustomFormModelAsync(PublicCustomFormModel? model, CustomForm form, bool isWidget, CustomFormPlacementRule? placementRule, CustomFormPageContext pageContext, string overrideFieldsXml = null, IDictionary<string, string>? prefillValues = null)
    {
        // The form is required. A null model is allowed and replaced, while a passed-in model
        // keeps its user-entered values and errors for a redraw.
        ArgumentNullException.ThrowIfNull(form);
        model ??= new PublicCustomFormModel();
        model.Id = form.Id;
        model.IsWidget = isWidget;
        // Non-widget renders always use placement 0 and no widget zone. A widget without a
        // placement rule also gets placement 0.
        model.PlacementId = isWidget ? placementRule?.PlacementId ?? 0 : 0;
        model.WidgetZone = isWidget ? placementRule?.WidgetZone : null;
        // The instance id is computed once per render because widget ids consume the per-request
        // counter. The form DOM id is that id plus a fixed suffix.
        model.InstanceId = GetInstanceId(form.Id, isWidget, model.PlacementId);
        model.FormDomId = $"{model.InstanceId}{a.dav("TnuSGAYTUF+6b16pF1xQyw==", 9372174414401)}";
        model.CssClass = form.CssClass?.Trim() ?? string.Empty;
        model.PageTitle = await _localizationService.GetLocalizedAsync(form, x => x.PageTitle);
        model.Description = await _localizationService.GetLocalizedAsync(form, x => x.Description);
        model.ThankYouMessage = await _localizationService.GetLocalizedAsync(form, x => x.ThankYouMessage);
        model.SendButtonCaption = await _localizationService.GetLocalizedAsync(form, x => x.SendButtonCaption);

        // An empty localized caption falls back to a shared resource string.
        if (string.IsNullOrWhiteSpace(model.SendButtonCaption))
            model.SendButtonCaption = await _localizationService.GetResourceAsync(a.dav("uIedXi2p8Hw404611+ylv9+JlfhBMXT3eW6QQMiogBfbNhcs7H6f", 8478940448065));
        // Page forms always show the title and description. Widgets show them only when the
        // placement rule explicitly enables them, so a widget with no rule shows neither.
        model.ShowTitle = !isWidget || placementRule?.ShowTitle == true;
        model.ShowDescription = !isWidget || placementRule?.ShowDescription == true;
        // Captcha needs both the global captcha switch and the form's own flag. When it is off,
        // the captcha fields below keep their defaults.
        model.DisplayCaptcha = _captchaSettings.Enabled && form.DisplayCaptcha;

        if (model.DisplayCaptcha)
        {
            // reCAPTCHA v3 maps to one type value; every other captcha type maps to the other.
            model.CaptchaType = _captchaSettings.CaptchaType == CaptchaType.ReCaptchaV3
                ? a.dav("0uwx5YV25Fbshjxd2EmqW6YamjiDkA==", 9987589998206)
                : a.dav("B8nUtlN09RTtsGBvvP8zRw==", 7921422641898);
            model.CaptchaSiteKey = _captchaSettings.ReCaptchaPublicKey ?? string.Empty;
            string configTheme = (_captchaSettings.ReCaptchaTheme ?? string.Empty).ToLowerInvariant();
            // Either of two accepted theme settings collapses to the second of them. Anything
            // else, including an empty setting, uses a third fixed value.
            model.CaptchaTheme = configTheme == a.dav("8hEhgbQHY7nA2Cm+RhZf02gY", 13024018032663u) || configTheme == a.dav("Hx85P7IKYFM54nKeDvpm+p4Z", 11850928442346u) ? a.dav("Hx85P7IKYFM54nKeDvpm+p4Z", 11850928442346u) : a.dav("ic4dqx7gBBvLWS+It+3MtEHJQ272", 13824067093653);
            model.CaptchaApiUrl = _captchaSettings.ReCaptchaApiUrl ?? string.Empty;
            model.CaptchaLanguage = await GetCaptchaLanguageAsync();
        }

        // The honeypot is shown when either the store's security setting or this plugin's setting
        // enables it, but never without a configured input name.
        model.DisplayHoneypot = (_securitySettings.HoneypotEnabled || _customFormsSettings.HoneypotEnabled) && !string.IsNullOrEmpty(_securitySettings.HoneypotInputName);
        model.HoneypotInputName = _securitySettings.HoneypotInputName;
        // IsRegisted reflects whether the plugin's license status is Registered.
        model.IsRegisted = await _testDataPlugin.GetLicenseStatusAsync() == LicenseStatus.Registered;
        model.NameEnabled = form.NameEnabled;
        model.NameRequired = form.NameRequired;
        model.EmailEnabled = form.EmailEnabled;
        model.EmailRequired = form.EmailRequired;
        model.PhoneEnabled = form.PhoneEnabled;
        model.PhoneRequired = form.PhoneRequired;
        model.CountryEnabled = form.CountryEnabled;
        model.CountryRequired = form.CountryRequired;
        // State selection is enabled only when country selection is too, since its list depends on
        // the chosen country. The required flag is copied as stored.
        model.StateProvinceEnabled = form.CountryEnabled && form.StateProvinceEnabled;
        model.StateProvinceRequired = form.StateProvinceRequired;

        var customer = await _workContext.GetCurrentCustomerAsync();

        // A first render has no posted field XML and no errors. Only then are customer details and
        // request prefill used, so a redraw keeps what the user typed.
        bool isInitialRequest = string.IsNullOrEmpty(overrideFieldsXml) && !model.Errors.Any();

        if (isInitialRequest)
        {
            // Each contact value is filled only when blank, so values already on the model are
            // never overwritten.
            if (string.IsNullOrWhiteSpace(model.EmailAddress))
                model.EmailAddress = customer.Email;

            if (string.IsNullOrWhiteSpace(model.Phone))
                model.Phone = customer.Phone;

            if (string.IsNullOrWhiteSpace(model.Name))
                model.Name = $"{customer.FirstName}{a.dav("ncgbMYLoxjpt9qHi0BmGDA==", 8227165413627)}{customer.LastName}".Trim();

            if (string.IsNullOrWhiteSpace(model.Name))
                model.Name = customer.Username;

            // Zero means no country is chosen. The customer's stored country and state are used
            // only then.
            if (model.CountryId == 0)
                model.CountryId = customer.CountryId;

            if (model.StateProvinceId == 0)
                model.StateProvinceId = customer.StateProvinceId;
        }

        if (model.CountryEnabled)
        {
            int languageId = (await _workContext.GetWorkingLanguageAsync()).Id;

            // The lists are cleared first so a reused model does not repeat entries.
            model.AvailableCountries.Clear();
            // A placeholder entry with a fixed value comes first, ahead of the countries.
            model.AvailableCountries.Add(new()
            {
                Text = await _localizationService.GetResourceAsync(a.dav("BV0bxLdPiKEVF8Z6T3MbJVqG", 7773270888311)),
                Value = a.dav("aqOrlpReldA8qToRaka6vg==", 13679930616550)
            });

            var countries = await _countryService.GetAllCountriesAsync(languageId, false);

            // Countries are fetched for the working language, and the one whose id equals
            // CountryId is marked selected.
            foreach (var country in countries)
                model.AvailableCountries.Add(new()
                {
                    Text = await _localizationService.GetLocalizedAsync(country, x => x.Name),
                    Value = country.Id.ToString(),
                    Selected = country.Id == model.CountryId
                });

            if (model.StateProvinceEnabled)
            {
                model.AvailableStates.Clear();

                // States are loaded for the current CountryId, which may be 0 when no country is
                // chosen.
                var states = await _stateProvinceService.GetStateProvincesByCountryIdAsync(model.CountryId, languageId, false);

                // When the country has states, a placeholder entry precedes them and the one whose
                // id equals StateProvinceId is selected.
                if (states.Any())
                {
                    model.AvailableStates.Add(new()
                    {
                        Text = await _localizationService.GetResourceAsync(a.dav("eQRZ+AbWCwPJYeZ+AlpvDG5F", 9735986974830u)),
                        Value = a.dav("AqIa0wUXg94T3EKVAzY/ZQ==", 4375365092314)
                    });

                    foreach (var state in states)
                        model.AvailableStates.Add(new()
                        {
                            Text = await _localizationService.GetLocalizedAsync(state, x => x.Name),
                            Value = state.Id.ToString(),
                            Selected = state.Id == model.StateProvinceId
                        });
                }
                else
                {
                    // With no states, a single fixed-value entry is added. Its resource text
                    // depends on whether any country in the list is selected.
                    bool anyCountrySelected = model.AvailableCountries.Any(x => x.Selected);

                    model.AvailableStates.Add(new()
                    {
                        Text = await _localizationService.GetResourceAsync(anyCountrySelected ? a.dav("/N5dmuwtvIsFF0Si2+Umw3Guqv5K", 14666147453821u) : a.dav("6YzaA7z+ejOb7+ghJuj76Ul9", 13303384083826)),
                        Value = a.dav("B+NukPevcLLt2k9fvlEeTg==", 13377566114913)
                    });
                }
            }
        }

        // Fields are prepared after the contact section. Prefill is passed only on a first render,
        // while posted XML is passed through either way.
        await PrepareFieldsAsync(model, form, overrideFieldsXml, isInitialRequest ? prefillValues : null);

        // The search name and meta text come from the form regardless of widget mode.
        model.SeName = await _customFormProcessingService.GetFormSeNameAsync(form);
        model.MetaTitle = await _localizationService.GetLocalizedAsync(form, x => x.MetaTitle);
        model.MetaDescription = await _localizationService.GetLocalizedAsync(form, x => x.MetaDescription);
        model.MetaKeywords = await _localizationService.GetLocalizedAsync(form, x => x.MetaKeywords);

        // Only page forms get an action URL and a canonical URL; the canonical URL uses the
        // current request protocol.
        if (!isWidget)
        {
            model.FormActionUrl = await _customFormProcessingService.GetFormPageUrlAsync(form);
            model.CanonicalUrl = await _customFormProcessingService.GetFormPageUrlAsync(form, _webHelper.GetCurrentRequestProtocol());
        }

        // Without a page context, the source fields keep whatever the model already held.
        if (pageContext is not null)
        {
            model.SourcePageUrl = pageContext.PageUrl;
            // Each source id is kept only when the page type matches. For example, on a category
            // page the product and manufacturer ids are set to 0.
            model.SourceProductId = pageContext.PageType == CustomFormPageType.Product ? pageContext.ProductId : 0;
            model.SourceCategoryId = pageContext.PageType == CustomFormPageType.Category ? pageContext.CategoryId : 0;
            model.SourceManufacturerId = pageContext.PageType ==  CustomFormPageType.Manufacturer ? pageContext.ManufacturerId : 0;
        }

        return model;
    }

    #endregion Methods
}
