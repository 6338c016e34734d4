/*
 * Converts between posted form data and an XML string that records which custom form fields a
 * submission filled in and with what values, and checks that string for errors. Each field is a
 * CustomFormField element under the Attributes root, keyed by an ID attribute, with one
 * CustomFormFieldValue child per value. ParsePostedFieldsAsync builds the XML by calling
 * AddFieldAsync once per accepted value, then drops fields whose condition fails with
 * RemoveFieldAsync. GetFieldWarningsAsync and IsConditionMetAsync read the XML back through
 * ParseFieldsAsync and ParseValuesAsync. Each call parses the string afresh and returns a new
 * string, so no document state is shared between calls.
 */
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;
using MelveVo.Plugin.Misc.CustomForms.Domain;
using MelveVo.Plugin.Misc.CustomForms.Extensions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Nop.Core;
using Nop.Services.Localization;
using Nop.Services.Media;

namespace MelveVo.Plugin.Misc.CustomForms.Services;

/// <summary>
/// Represents the custom form field parser
/// </summary>
public class CustomFormFieldParser : ICustomFormFieldParser
{
    #region Constants

    /// <summary>
    /// These names shape the stored XML as Attributes, then CustomFormField with an ID, then
    /// CustomFormFieldValue, then Value; if any of them changes, the parse methods find no nodes in
    /// XML stored under the old names.
    /// </summary>
    private const string XML_ROOT_ELEMENT_NAME = "Attributes";
    private const string XML_FIELD_ELEMENT_NAME = "CustomFormField";
    private const string XML_FIELD_ID_ATTRIBUTE_NAME = "ID";
    private const string XML_VALUE_ELEMENT_NAME = "CustomFormFieldValue";
    /// <summary>
    /// AddFieldAsync uses this as the name of a child element that holds the value text, not as an
    /// attribute name.
    /// </summary>
    private const string XML_VALUE_ATTRIBUTE_NAME = "Value";

    #endregion

    #region Fields

    /// <summary>
    /// Accepts an optional leading # followed by exactly 3 or 6 hex digits, because the three-digit
    /// group repeats once or twice: #abc and a1b2c3 match, #abcd does not.
    /// </summary>
    private static readonly Regex _colorRegex = new(@"^#?([0-9a-fA-F]{3}){1,2}$", RegexOptions.Compiled);

    /// <summary>
    /// Field and value lookups, the download lookup for file uploads, and localized names and
    /// messages for warnings all come through these services.
    /// </summary>
    private readonly ICustomFormService _customFormService;
    private readonly IDownloadService _downloadService;
    private readonly ILocalizationService _localizationService;

    #endregion

    #region Ctor

    /// <summary>
    /// Ctor
    /// </summary>
    /// <param name="customFormService">Custom field service</param>
    /// <param name="downloadService">Download service</param>
    /// <param name="localizationService">Localization service</param>
    public CustomFormFieldParser(ICustomFormService customFormService, IDownloadService downloadService, ILocalizationService localizationService)
    {
        _customFormService = customFormService;
        _downloadService = downloadService;
        _localizationService = localizationService;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Returns field IDs in document order, keeps duplicates and skips elements whose ID is missing
    /// or not an integer. Malformed XML is caught and written to the debug output, so the caller
    /// gets an empty list when loading fails.
    /// </summary>
    protected virtual IList<int> ParseFieldIds(string fieldsXml)
    {
        var ids = new List<int>();

        if (string.IsNullOrEmpty(fieldsXml))
            return ids;

        try
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(fieldsXml);

            // The absolute path matches field elements only when they sit directly under an
            // Attributes root; any other root yields no IDs.
            var fieldNodes = xmlDoc.SelectNodes($@"/{XML_ROOT_ELEMENT_NAME}/{XML_FIELD_ELEMENT_NAME}");
            if (fieldNodes == null)
                return ids;

            foreach (XmlNode fieldNode in fieldNodes)
            {
                //field ID
                if (fieldNode.Attributes?[XML_FIELD_ID_ATTRIBUTE_NAME] != null)
                {
                    var idStr = fieldNode.Attributes[XML_FIELD_ID_ATTRIBUTE_NAME]!.InnerText.Trim();
                    if (int.TryParse(idStr, out var id))
                    {
                        ids.Add(id);
                    }
                }
            }
        }
        catch (Exception err)
        {
            //XML exception
            Debug.WriteLine(err);
        }

        return ids;
    }

    protected virtual bool IsValidWebAddress(string text)
    {
        return Uri.TryCreate(text, UriKind.Absolute, out var uri) &&
               (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) &&
               !string.IsNullOrEmpty(uri.Host);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Parse fields from the XML
    /// </summary>
    /// <param name="fieldsXml">Fields in XML format</param>
    /// <returns>Collection of the fields</returns>
    public virtual async Task<IList<CustomFormField>> ParseFieldsAsync(string fieldsXml)
    {
        var result = new List<CustomFormField>();
        if (string.IsNullOrEmpty(fieldsXml))
            return result;

        // Each ID costs one service lookup. IDs with no matching field are dropped, and a repeated
        // ID yields the same field twice.
        var ids = ParseFieldIds(fieldsXml);
        foreach (var id in ids)
        {
            var field = await _customFormService.GetFieldByIdAsync(id);
            if (field != null)
                result.Add(field);
        }

        return result;
    }

    /// <summary>
    /// Parse field values from the XML
    /// </summary>
    /// <param name="fieldsXml">Fields in XML format</param>
    /// <returns>Collection of field values</returns>
    public virtual async Task<IList<CustomFormFieldValue>> ParseFieldValuesAsync(string fieldsXml)
    {
        var values = new List<CustomFormFieldValue>();
        if (string.IsNullOrEmpty(fieldsXml))
            return values;

        // Only fields that exist and pass ShouldHaveValues are used, and the XML is parsed again
        // for each of them.
        var fields = await ParseFieldsAsync(fieldsXml);
        foreach (var field in fields)
        {
            if (!field.ShouldHaveValues())
                continue;

            //values
            var valuesStr = await ParseValuesAsync(fieldsXml, field.Id);
            foreach (var valueStr in valuesStr)
            {
                if (string.IsNullOrEmpty(valueStr))
                    continue;

                // Stored values are read as value IDs; any value that is not an integer, such as
                // free text, is skipped here and causes no error.
                if (!int.TryParse(valueStr, out var valueId))
                    continue;

                // Each value ID is looked up on its own, and IDs the service cannot find are
                // dropped.
                var value = await _customFormService.GetFieldValueByIdAsync(valueId);
                if (value != null)
                    values.Add(value);
            }
        }

        return values;
    }

    /// <summary>
    /// Parse values from the XML
    /// </summary>
    /// <param name="fieldsXml">Fields in XML format</param>
    /// <param name="fieldId">Custom field identifier</param>
    /// <returns>Collection of values</returns>
    public virtual Task<IList<string>> ParseValuesAsync(string fieldsXml, int fieldId)
    {
        // Runs synchronously and wraps the list in a completed task. It gathers the trimmed text
        // of every value node under each field element whose ID equals fieldId. Blank entries are
        // kept, and values from repeated elements with the same ID are joined in document order. A
        // parse error is logged and returns whatever was collected up to that point.
        IList<string> values = new List<string>();
        if (string.IsNullOrEmpty(fieldsXml))
            return Task.FromResult(values);

        try
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(fieldsXml);

            var fieldNodes = xmlDoc.SelectNodes($@"/{XML_ROOT_ELEMENT_NAME}/{XML_FIELD_ELEMENT_NAME}");
            if (fieldNodes == null)
                return Task.FromResult(values);

            foreach (XmlNode fieldNode in fieldNodes)
            {
                var idAttribute = fieldNode.Attributes?[XML_FIELD_ID_ATTRIBUTE_NAME];
                var idStr = idAttribute?.InnerText.Trim();
                // Elements with a missing, blank or non-integer ID are skipped and do not stop the
                // parse.
                if (string.IsNullOrEmpty(idStr) || !int.TryParse(idStr, out var id) || id != fieldId)
                    continue;

                // The relative name selects only the direct CustomFormFieldValue children of this
                // field element.
                var valueNodes = fieldNode.SelectNodes(XML_VALUE_ELEMENT_NAME);
                if (valueNodes == null)
                    continue;

                foreach (XmlNode valueNode in valueNodes)
                {
                    // InnerText joins the text of all descendants, so the nested Value element
                    // written by AddFieldAsync is read here through its parent.
                    var value = valueNode.InnerText.Trim();
                    values.Add(value);
                }
            }
        }
        catch (Exception err)
        {
            Debug.WriteLine(err);
        }

        return Task.FromResult(values);
    }

    /// <summary>
    /// Add field
    /// </summary>
    /// <param name="fieldsXml">Fields in XML format</param>
    /// <param name="field">Field</param>
    /// <param name="value">Value</param>
    /// <returns>Updated fields in XML format</returns>
    public virtual Task<string> AddFieldAsync(string fieldsXml, CustomFormField field, string value)
    {
        ArgumentNullException.ThrowIfNull(field);

        // Starts empty, so any exception, including one from malformed input XML, returns an empty
        // string and not the input. A caller that chains calls then starts its next call from a
        // new document.
        var result = string.Empty;
        try
        {
            var xmlDoc = new XmlDocument();
            // Empty input gets a new document holding only the Attributes root, so the first value
            // can be added with no prior XML.
            if (string.IsNullOrEmpty(fieldsXml))
            {
                var newRootElement = xmlDoc.CreateElement(XML_ROOT_ELEMENT_NAME);
                xmlDoc.AppendChild(newRootElement);
            }
            else
            {
                xmlDoc.LoadXml(fieldsXml);
            }

            // Selects the Attributes element as a child of the document node. If the loaded XML
            // has a different root, this is null, appending a new field element below throws, and
            // the catch turns that into an empty result.
            var rootElement = (XmlElement)xmlDoc.SelectSingleNode(XML_ROOT_ELEMENT_NAME);
            XmlElement? fieldElement = null;

            //find existing
            var fieldNodes = xmlDoc.SelectNodes($@"/{XML_ROOT_ELEMENT_NAME}/{XML_FIELD_ELEMENT_NAME}");
            // Reuses the first element with a matching ID, so repeated calls for one field, such
            // as one per checked box, collect all values under a single element.
            if (fieldNodes != null)
                foreach (XmlNode fieldNode in fieldNodes)
                {
                    if (fieldNode.Attributes?[XML_FIELD_ID_ATTRIBUTE_NAME] == null)
                        continue;

                    var idAttribute = fieldNode.Attributes[XML_FIELD_ID_ATTRIBUTE_NAME];
                    var idStr = idAttribute?.InnerText.Trim();
                    if (string.IsNullOrEmpty(idStr))
                        continue;

                    if (!int.TryParse(idStr, out var id))
                        continue;

                    if (id != field.Id)
                        continue;

                    fieldElement = (XmlElement)fieldNode;
                    break;
                }

            //create new one if not found
            if (fieldElement == null)
            {
                // A new element records the field's ID and its control type id. The type attribute
                // is written only here, so it keeps the control type from when the field was first
                // added.
                fieldElement = xmlDoc.CreateElement(XML_FIELD_ELEMENT_NAME);
                fieldElement.SetAttribute(XML_FIELD_ID_ATTRIBUTE_NAME, field.Id.ToString());
                fieldElement.SetAttribute(CustomFormNames.Xml.TYPE_ATTRIBUTE_NAME, field.ControlTypeId.ToString());
                rootElement.AppendChild(fieldElement);
            }

            // Values are always appended and never replaced: calling twice with the same field and
            // value stores that value twice.
            var customFormValueElement = xmlDoc.CreateElement(XML_VALUE_ELEMENT_NAME);
            fieldElement.AppendChild(customFormValueElement);

            var customFormValueValueElement = xmlDoc.CreateElement(XML_VALUE_ATTRIBUTE_NAME);
            customFormValueValueElement.InnerText = value;
            customFormValueElement.AppendChild(customFormValueValueElement);

            result = xmlDoc.OuterXml;
        }
        catch (Exception err)
        {
            Debug.WriteLine(err);
        }

        return Task.FromResult(result);
    }

    /// <summary>
    /// Remove field
    /// </summary>
    /// <param name="fieldsXml">Fields in XML format</param>
    /// <param name="field">Field</param>
    /// <returns>Updated fields in XML format</returns>
    public virtual Task<string> RemoveFieldAsync(string fieldsXml, CustomFormField field)
    {
        ArgumentNullException.ThrowIfNull(field);

        // Null or empty input is returned as given. On failure the original input comes back
        // unchanged, whereas AddFieldAsync returns an empty string.
        if (string.IsNullOrEmpty(fieldsXml))
            return Task.FromResult(fieldsXml);

        var result = fieldsXml;
        try
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(fieldsXml);

            var rootElement = (XmlElement)xmlDoc.SelectSingleNode(XML_ROOT_ELEMENT_NAME);

            var fieldNodes = xmlDoc.SelectNodes($@"/{XML_ROOT_ELEMENT_NAME}/{XML_FIELD_ELEMENT_NAME}");
            if (fieldNodes != null)
                foreach (XmlNode fieldNode in fieldNodes)
                {
                    if (fieldNode.Attributes?[XML_FIELD_ID_ATTRIBUTE_NAME] == null)
                        continue;

                    var idAttribute = fieldNode.Attributes[XML_FIELD_ID_ATTRIBUTE_NAME];
                    var idStr = idAttribute?.InnerText.Trim();
                    if (string.IsNullOrEmpty(idStr))
                        continue;

                    if (!int.TryParse(idStr, out var id))
                        continue;

                    if (id != field.Id)
                        continue;

                    // Only the first element with the matching ID is removed, and the loop ends
                    // right after the removal.
                    rootElement.RemoveChild(fieldNode);
                    break;
                }

            result = xmlDoc.OuterXml;
        }
        catch (Exception err)
        {
            Debug.WriteLine(err);
        }

        return Task.FromResult(result);
    }

    /// <summary>
    /// Parse custom fields from passed form values
    /// </summary>
    /// <param name="form">Form</param>
    /// <param name="formValues">Form values should be include</param>
    /// <returns>Fields in XML format</returns>
    public virtual async Task<string> ParsePostedFieldsAsync(CustomForm form, IFormCollection formValues)
    {
        ArgumentNullException.ThrowIfNull(form);
        ArgumentNullException.ThrowIfNull(formValues);
        // The XML is built from scratch for this request; nothing stored earlier is merged in.
        var fieldsXml = string.Empty;

        // Fields are handled in the order the service returns them. That order sets the order of
        // elements in the XML and of the condition checks below.
        var fields = await _customFormService.GetFieldsByFormIdAsync(form.Id);

        //store fields
        foreach (var field in fields)
        {
            // Posted values are keyed by the name built from the field's ID; the datepicker adds a
            // suffix to it for each of its three parts.
            var controlId = CustomFormNames.Field(field.Id);

            switch (field.ControlType)
            {
                case CustomFormFieldControlType.DropdownList:
                case CustomFormFieldControlType.RadioList:
                case CustomFormFieldControlType.ColorSquares:
                case CustomFormFieldControlType.ImageSquares:
                {
                    var ctrlPostedAttribute = formValues[controlId];

                    if (StringValues.IsNullOrEmpty(ctrlPostedAttribute))
                        break;

                    // A non-numeric or non-positive selection is ignored, so posting 0 or -1
                    // records nothing for the field.
                    if (!int.TryParse(ctrlPostedAttribute.ToString(), out var selectedValueId) || selectedValueId <= 0)
                        break;

                    var selectedCustomFormValues = await _customFormService.GetFieldValuesAsync(field.Id);

                    // The ID must be in this field's own value list; an ID that belongs to another
                    // field's value is dropped and not stored.
                    if (selectedCustomFormValues.Any(v => v.Id == selectedValueId))
                        fieldsXml = await AddFieldAsync(fieldsXml, field, selectedValueId.ToString());
                    break;
                }

                case CustomFormFieldControlType.Checkboxes:
                {
                    var cblPostedAttribute = formValues[controlId];

                    if (StringValues.IsNullOrEmpty(cblPostedAttribute))
                        break;

                    var selectedCustomFormValues = await _customFormService.GetFieldValuesAsync(field.Id);

                    // Checked boxes arrive joined by commas. For example, "3, 7,,x,0" yields 3 and
                    // 7; each is stored only if it belongs to this field, and each is added as a
                    // separate value under the same field element.
                    foreach (var item in cblPostedAttribute.ToString().Split([','], StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (!int.TryParse(item.Trim(), out var selectedValueId))
                            continue;
                        if (selectedValueId <= 0)
                            continue;

                        if (selectedCustomFormValues.Any(v => v.Id == selectedValueId))
                            fieldsXml = await AddFieldAsync(fieldsXml, field, selectedValueId.ToString());
                    }

                    break;
                }

                case CustomFormFieldControlType.ReadonlyCheckboxes:
                {
                    //load read-only (already server-side selected) values
                    var selectedCustomFormValues = await _customFormService.GetFieldValuesAsync(field.Id);
                    // Posted data is ignored for this type. Every value marked pre-selected is
                    // stored, so the submitted form has no effect on the selection.
                    foreach (var value in selectedCustomFormValues.Where(f => f.IsPreSelected))
                        fieldsXml = await AddFieldAsync(fieldsXml, field, value.Id.ToString());
                }

                    break;
                case CustomFormFieldControlType.TextBox:
                case CustomFormFieldControlType.MultilineTextbox:
                {
                    var ctrlAttributes = formValues[controlId];
                    if (StringValues.IsNullOrEmpty(ctrlAttributes))
                        break;

                    // Text is trimmed before storing. Whitespace-only input records nothing, and
                    // the required check later reports it as missing.
                    var enteredText = ctrlAttributes.ToString().Trim();
                    if (!string.IsNullOrEmpty(enteredText))
                        fieldsXml = await AddFieldAsync(fieldsXml, field, enteredText);
                }

                    break;
                case CustomFormFieldControlType.ColorPicker:
                {
                    var ctrlAttributes = formValues[controlId];
                    if (StringValues.IsNullOrEmpty(ctrlAttributes))
                        break;

                    // The value is lowercased and cut to its first 50 characters before storing.
                    // Its format is checked later in GetFieldWarningsAsync, not here.
                    var enteredText = ctrlAttributes.ToString().Trim().ToLowerInvariant();
                    if (!string.IsNullOrEmpty(enteredText))
                        fieldsXml = await AddFieldAsync(fieldsXml, field, enteredText.Length > 50 ? enteredText[..50] : enteredText);
                }

                    break;
                case CustomFormFieldControlType.Datepicker:
                {
                    var controlYear = formValues[controlId + CustomFormNames.Field_Datepicker_Date_Year];
                    var controlMonth = formValues[controlId + CustomFormNames.Field_Datepicker_Date_Month];
                    var controlDay = formValues[controlId + CustomFormNames.Field_Datepicker_Date_Day];
                    DateTime? selectedDate = null;
                    try
                    {
                        // A missing, non-numeric or impossible part throws and leaves the date
                        // null, so nothing is stored; for example, month 2 with day 30 throws in
                        // any year.
                        selectedDate = new DateTime(int.Parse(controlYear!), int.Parse(controlMonth!), int.Parse(controlDay!));
                    }
                    catch
                    {
                        // ignored
                    }

                    // The invariant culture's default format includes a midnight time, so the
                    // stored text has the form MM/dd/yyyy HH:mm:ss.
                    if (selectedDate.HasValue)
                        fieldsXml = await AddFieldAsync(fieldsXml, field, selectedDate.Value.ToString(CultureInfo.InvariantCulture));
                }

                    break;
                case CustomFormFieldControlType.FileUpload:
                {
                    // Only a non-empty GUID is looked up as a download.
                    if (Guid.TryParse(formValues[controlId], out var formFileValue) && formFileValue != Guid.Empty)
                    {
                        var download = await _downloadService.GetDownloadByGuidAsync(formFileValue);

                        // The download must exist and not use a download URL, and its DownloadUrl
                        // must match, ordinally, the pending-upload marker built for this field's
                        // ID; otherwise nothing is stored for the field.
                        if (download is not { UseDownloadUrl: false })
                            break;
                        if (!string.Equals(download.DownloadUrl, CustomFormsDefaults.GetPendingUploadMarker(field.Id), StringComparison.Ordinal))
                            break;

                        fieldsXml = await AddFieldAsync(fieldsXml, field, download.DownloadGuid.ToString());
                    }
                }

                    break;
            }
        }

        // Conditions are checked only after every field has been added, because a condition reads
        // another field's values from fieldsXml. The XML is updated as fields are removed, so a
        // field checked later sees earlier removals. If B depends on A and A was removed earlier
        // in the loop, B finds no selected values for A, which fails unless B's condition lists no
        // values.
        foreach (var field in fields)
        {
            var conditionMet = await IsConditionMetAsync(field, fieldsXml);
            // A null result means the field has no condition, and it is kept.
            if (conditionMet.HasValue && !conditionMet.Value)
                fieldsXml = await RemoveFieldAsync(fieldsXml, field);
        }

        return fieldsXml;
    }

    /// <summary>
    /// Validate custom fields
    /// </summary>
    /// <param name="fieldsXml">Fields in XML format</param>
    /// <param name="formId">Form identifier</param>
    /// <returns>Attribute warnings</returns>
    public virtual async Task<IList<CustomFormFieldError>> GetFieldWarningsAsync(string fieldsXml, int formId)
    {
        var warnings = new List<CustomFormFieldError>();
        // Parsed once up front and used only to check whether a field appears in the XML at all
        // before its values are read.
        var checkedFields = await ParseFieldsAsync(fieldsXml);

        //validate only the fields whose conditions are met
        var fieldsToValidate = new List<CustomFormField>();
        // Fields come from the form and not from the XML, so a required field that was never
        // submitted is still checked. Fields whose condition is false are skipped entirely,
        // including their required check.
        var allFieldsForForm = await _customFormService.GetFieldsByFormIdAsync(formId);
        foreach (var formField in allFieldsForForm)
        {
            var conditionMet = await IsConditionMetAsync(formField, fieldsXml);
            if (!conditionMet.HasValue || conditionMet.Value)
                fieldsToValidate.Add(formField);
        }

        foreach (var field in fieldsToValidate)
        {
            var controlId = CustomFormNames.Field(field.Id);
            // The localized field name is put into each warning message.
            var fieldName = await _localizationService.GetLocalizedAsync(field, f => f.Name);

            // Get field value(s) from parsed XML
            var valuesStr = checkedFields.Any(checkedField => checkedField.Id == field.Id)
                ? await ParseValuesAsync(fieldsXml, field.Id)
                : new List<string>();
            // Blank and whitespace-only values do not count as provided.
            var submittedValueStr = valuesStr.Where(value => !string.IsNullOrWhiteSpace(value?.Trim()));

            // Basic validations

            bool hasProvidedValue()
            {
                return submittedValueStr.Any();
            }

            // A missing required value gives exactly one warning for the field and skips its
            // length and format checks.
            if (field.IsRequired && !hasProvidedValue())
            {
                warnings.Add(new CustomFormFieldError(controlId, string.Format(await _localizationService
                    .GetResourceAsync("CustomForm.FieldIsRequired"), fieldName)));
                continue; // Skip to next attribute
            }

            // Length and format checks look only at the first stored value. For a text box this is
            // the whole text, and for the color picker it is the color string.
            var firstValueRaw = valuesStr.FirstOrDefault()?.Trim(); // Use raw value

            // Validate based on ControlType
            if (field.ControlType is CustomFormFieldControlType.TextBox or CustomFormFieldControlType.MultilineTextbox)
            {
                // Text Box validations
                var length = string.IsNullOrEmpty(firstValueRaw) ? 0 : firstValueRaw.Length;

                // The minimum applies only to non-empty text, so an optional field left empty
                // passes. With a minimum of 5, "abc" warns and an empty value does not.
                if (field.ValidationMinLength is not null && length > 0 && field.ValidationMinLength.Value > length)
                    warnings.Add(new CustomFormFieldError(controlId, string.Format(await _localizationService
                        .GetResourceAsync("CustomForm.FieldTextBoxMinimumLength"), fieldName,
                        field.ValidationMinLength.Value)));

                // Max length (Use default if 0 or null for validation purposes)
                // Set default max lengths based on control type if not specified
                var maxLength = field.ValidationMaxLength.HasValue && field.ValidationMaxLength.Value > 0
                    ? field.ValidationMaxLength.Value
                    : field.ControlType == CustomFormFieldControlType.MultilineTextbox ? CustomFormsDefaults.DefaultMultilineTextboxMaxLength : CustomFormsDefaults.DefaultTextBoxMaxLength;

                // A configured maximum of null or 0 falls back to the control type's default, so
                // some limit always applies.
                if (length > maxLength)
                    warnings.Add(new CustomFormFieldError(controlId, string.Format(await _localizationService
                        .GetResourceAsync("CustomForm.FieldTextBoxMaximumLength"), fieldName, maxLength)));
            }

            // (File upload presence is handled by generic required check above.)

            // Validate the format if a value exists
            if (!string.IsNullOrEmpty(firstValueRaw))
            {
                // Url and Email checks apply only to single-line text boxes; a multiline box with
                // those validation types gets no format check.
                if (field.ControlType == CustomFormFieldControlType.TextBox)
                {
                    // Validation FORMAT checks (using validation type from custom field)
                    if (field.ValidationType == CustomFormFieldValidationType.Url && !IsValidWebAddress(firstValueRaw))
                        warnings.Add(new CustomFormFieldError(controlId,
                            string.Format(await _localizationService.GetResourceAsync("CustomForm.FieldTextBoxInvalidUrl"),
                                fieldName)));

                    if (field.ValidationType == CustomFormFieldValidationType.Email &&
                        !CommonHelper.IsValidEmail(firstValueRaw))
                        warnings.Add(new CustomFormFieldError(controlId,
                            string.Format(await _localizationService.GetResourceAsync("CustomForm.FieldTextBoxInvalidEmail"),
                                fieldName)));
                }

                // Color Picker format validation (specific check for ColorPicker type)
                if (field.ControlType == CustomFormFieldControlType.ColorPicker && !_colorRegex.IsMatch(firstValueRaw.ToLowerInvariant()))
                    warnings.Add(new CustomFormFieldError(controlId, string.Format(await _localizationService
                        .GetResourceAsync("CustomForm.FieldColorInvalidFormat"), fieldName)));
            }
        }

        // An empty list means the submission passed. Warnings follow field order and carry the
        // control name, so each one can be matched to its input.
        return warnings;
    }

    /// <summary>
    /// Whether dependencies are met
    /// </summary>
    /// <param name="field">Field</param>
    /// <param name="selectedFieldsXml">Fields in XML format</param>
    /// <returns>
    /// A <see cref="Task"/> containing the result
    /// </returns>
    public virtual async Task<bool?> IsConditionMetAsync(CustomFormField field, string selectedFieldsXml)
    {
        ArgumentNullException.ThrowIfNull(field);

        // The condition is stored in the same XML format: it names the field this one depends on
        // and the values that must be selected there.
        var conditionXml = field.ConditionAttributeXml;

        //load an attribute XML
        if (string.IsNullOrEmpty(conditionXml))
            return null;

        // Only the first existing field named in the condition is used. A condition that names no
        // existing field, or is malformed, counts as met.
        var fields = await ParseFieldsAsync(conditionXml);
        var dependOnField = fields.FirstOrDefault();

        if (dependOnField == null)
            return true;

        var dependOnFieldValues =
            await ParseValuesAsync(conditionXml, dependOnField.Id);

        // Empty entries in the condition are ignored, but the selected values below are counted
        // with their blanks.
        var valuesThatShouldBeSelected = dependOnFieldValues
            .Where((string x) => !string.IsNullOrEmpty(x))
            .ToList();

        //load selected customForm fields
        var selectedFieldValues =
            await ParseValuesAsync(selectedFieldsXml,
                dependOnField.Id);

        // The counts must match exactly before values are compared. With required values 5 and 8,
        // a selection of 8 and 5 gives true, 5 alone fails on the count, and 5 and 9 passes the
        // count but fails because 8 is missing.
        if (valuesThatShouldBeSelected.Count != selectedFieldValues.Count)
            return false;

        //compare each selected field (we do not need to compare all values)
        var allFound = true;
        // Duplicates are not paired off: required 5 and 5 against selected 5 and 9 gives true,
        // because each required value only has to appear somewhere.
        foreach (var requiredValue in valuesThatShouldBeSelected)
        {
            var found = false;
            foreach (var selectedValue in selectedFieldValues)
                if (requiredValue == selectedValue)
                    found = true;

            if (!found)
                allFound = false;
        }

        // A condition that names a field but lists no values is met only when nothing is selected
        // for that field, because both counts are then zero.
        return allFound;
    }

    #endregion
}
