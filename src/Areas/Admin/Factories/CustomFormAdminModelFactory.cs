/*
 * Builds the admin-side view models for custom forms, their fields, field values, placements and
 * placement items, reading entities through the form service and adding localized text, dropdown
 * lists and display labels. The grid methods fetch entities, page them and turn each row into a
 * model inside PrepareToGridAsync, often making more service calls per row. The edit methods share
 * one pattern: when an entity is given and no model was passed in, the model is mapped from the
 * entity; otherwise the passed model keeps its values. Select lists are then rebuilt, and
 * excludeProperties stops stored locale values from replacing posted ones. Preparing a form model
 * also gets or creates the store-owner and customer message templates each time it runs.
 */
using MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models;
using MelveVo.Plugin.Misc.CustomForms.Domain;
using MelveVo.Plugin.Misc.CustomForms.Extensions;
using MelveVo.Plugin.Misc.CustomForms.Services;
using Mapster;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Services.Customers;
using Nop.Services.Catalog;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Services.Topics;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Framework.Factories;
using Nop.Web.Framework.Models.Extensions;
using Nop.Core.Domain.Media;

namespace MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Factories;

/// <summary>
/// Represents the custom form model factory implementation
/// </summary>
public class CustomFormAdminModelFactory : ICustomFormAdminModelFactory
{
    #region Fields

    private readonly ILocalizedModelFactory _localizedModelFactory;
    private readonly IAclSupportedModelFactory _aclSupportedModelFactory;
    private readonly IStoreMappingSupportedModelFactory _storeMappingSupportedModelFactory;
    private readonly ICustomFormService _customFormService;
    private readonly ICustomFormProcessingService _customFormProcessingService;
    /// <summary>
    /// Used only by the field edit model, to read the stored condition XML back into the condition
    /// field and its selected values.
    /// </summary>
    private readonly ICustomFormFieldParser _customFormFieldParser;
    private readonly IStoreService _storeService;
    private readonly ICustomerService _customerService;
    private readonly IEmailAccountService _emailAccountService;
    private readonly IMessageTemplateService _messageTemplateService;
    private readonly IProductService _productService;
    private readonly ICategoryService _categoryService;
    private readonly IManufacturerService _manufacturerService;
    private readonly ITopicService _topicService;
    private readonly IPictureService _pictureService;
    private readonly ILocalizationService _localizationService;
    private readonly IUrlRecordService _urlRecordService;
    private readonly IDateTimeHelper _dateTimeHelper;
    /// <summary>
    /// Read only to copy the captcha on/off flag into the form edit model.
    /// </summary>
    private readonly Nop.Core.Domain.Security.CaptchaSettings _captchaSettings;
    /// <summary>
    /// Its default email account id is passed when the form's message templates are fetched or
    /// created.
    /// </summary>
    private readonly Nop.Core.Domain.Messages.EmailAccountSettings _emailAccountSettings;

    #endregion

    #region Ctor

    public CustomFormAdminModelFactory(ILocalizedModelFactory localizedModelFactory,
        IAclSupportedModelFactory aclSupportedModelFactory,
        IStoreMappingSupportedModelFactory storeMappingSupportedModelFactory,
        ICustomFormService customFormService,
        ICustomFormProcessingService customFormProcessingService,
        ICustomFormFieldParser customFormFieldParser,
        IStoreService storeService,
        ICustomerService customerService,
        IEmailAccountService emailAccountService,
        IMessageTemplateService messageTemplateService,
        IProductService productService,
        ICategoryService categoryService,
        IManufacturerService manufacturerService,
        ITopicService topicService,
        IPictureService pictureService,
        ILocalizationService localizationService,
        IUrlRecordService urlRecordService,
        IDateTimeHelper dateTimeHelper,
        Nop.Core.Domain.Security.CaptchaSettings captchaSettings,
        Nop.Core.Domain.Messages.EmailAccountSettings emailAccountSettings)
    {
        _localizedModelFactory = localizedModelFactory;
        _aclSupportedModelFactory = aclSupportedModelFactory;
        _storeMappingSupportedModelFactory = storeMappingSupportedModelFactory;
        _customFormService = customFormService;
        _customFormProcessingService = customFormProcessingService;
        _customFormFieldParser = customFormFieldParser;
        _storeService = storeService;
        _customerService = customerService;
        _emailAccountService = emailAccountService;
        _messageTemplateService = messageTemplateService;
        _productService = productService;
        _categoryService = categoryService;
        _manufacturerService = manufacturerService;
        _topicService = topicService;
        _pictureService = pictureService;
        _localizationService = localizationService;
        _urlRecordService = urlRecordService;
        _dateTimeHelper = dateTimeHelper;
        _captchaSettings = captchaSettings;
        _emailAccountSettings = emailAccountSettings;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Display widget zone select list   
    /// </summary>
    protected virtual async Task PrepareWidgetZonesAsync(CustomFormPlacementModel model)
    {
        // Clearing first keeps the list from holding the zones twice when the same model instance
        // is prepared again.
        model.AvailableWidgetZones.Clear();

        // Each group is a localized resource key turned into a SelectListGroup heading, and every
        // zone in it is listed under that heading with its raw name as both text and value.
        foreach (var (groupResource, zones) in CustomFormWidgetZones.GetZoneGroups())
        {
            var group = new SelectListGroup { Name = await _localizationService.GetResourceAsync(groupResource) };

            foreach (var zone in zones)
            {
                // The comparison ignores case, so a stored zone "home_top" still selects the
                // listed entry "HOME_TOP".
                model.AvailableWidgetZones.Add(new SelectListItem
                {
                    Text = zone,
                    Value = zone,
                    Group = group,
                    Selected = zone.Equals(model.WidgetZone, StringComparison.InvariantCultureIgnoreCase)
                });
            }
        }

        //...and "Custom zone" special value
        model.AvailableWidgetZones.Add(new SelectListItem
        {
            Text = await _localizationService.GetResourceAsync("CustomForms.Placements.Fields.WidgetZone.Custom"),
            Value = CustomFormPlacementModel.CustomZoneValue,
            Selected = model.WidgetZone == CustomFormPlacementModel.CustomZoneValue
        });
    }

    /// <summary>
    /// Gets a formatted datetime string with time
    /// </summary>
    private async Task<string> FormatWithTimeAsync(DateTime? dateUtc)
    {
        // A missing date gives an empty string. Otherwise the UTC value is converted to the
        // current user's time zone and formatted with the "G" pattern, which is the culture's
        // short date plus long time.
        return dateUtc.HasValue
            ? (await _dateTimeHelper.ConvertToUserTimeAsync(dateUtc.Value, DateTimeKind.Utc)).ToString("G")
            : string.Empty;
    }

    #endregion

    /// <summary>
    /// Prepare custom form search model
    /// </summary>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// The task result contains the custom form search model
    /// </returns>
    public virtual Task<CustomFormSearchModel> PrepareCustomFormSearchModelAsync(CustomFormSearchModel searchModel)
    {
        // A null search model throws at once, before any grid settings are applied.
        ArgumentNullException.ThrowIfNull(searchModel);

        // Applies the configured admin grid page size to the search model.
        searchModel.SetGridPageSize();

        // Nothing here awaits, so the model is wrapped in a completed task to match the async
        // signature.
        return Task.FromResult(searchModel);
    }

    /// <summary>
    /// Prepare paged custom form list model
    /// </summary>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// The task result contains the custom form list model
    /// </returns>
    public virtual async Task<CustomFormListModel> PrepareCustomFormListModelAsync(CustomFormSearchModel searchModel)
    {
        // After the null check, forms are paged by the service itself. The grid's Page is 1-based,
        // so Page 1 becomes page index 0, and showHidden includes unpublished forms.
        ArgumentNullException.ThrowIfNull(searchModel);

        //get custom forms
        var forms = await _customFormService.GetAllFormsAsync(
            showHidden: true,
            pageIndex: searchModel.Page - 1,
            pageSize: searchModel.PageSize);

        //prepare grid model
        var model = await new CustomFormListModel().PrepareToGridAsync(searchModel, forms, () =>
        {
            //fill in model values from the entity
            return forms.SelectAwait(async form =>
            {
                // Each row adds three service calls on top of the mapping, so a page of 15 forms
                // makes 45 extra calls.
                var formModel = form.ToModel<CustomFormModel>();
                // The page URL comes from the processing service, and the grid shows it as it is
                // returned.
                formModel.PageUrl = await _customFormProcessingService.GetFormPageUrlAsync(form);
                // These counts cover every placement and submission of the form. They are not
                // limited by the grid's paging.
                formModel.PlacementCount = await _customFormService.GetPlacementCountByFormIdAsync(form.Id);
                formModel.SubmissionCount = await _customFormService.GetSubmissionCountByFormIdAsync(form.Id);

                // strip html on returned collection, as for large fields its a serious impact,
                // and its used on the web grid only where html cannot be rendered
                formModel.Description = null;
                // Only the row model loses these values; the form entity itself is not changed.
                formModel.ThankYouMessage = null;

                return formModel;
            });
        });

        // The grid model holds the converted rows plus the totals taken from the paged form list.
        return model;
    }

    /// <summary>
    /// Prepare custom form model to edit
    /// </summary>
    /// <returns>
    /// A task that represents the asynchronous operation
    /// The task result contains the custom form model
    /// </returns>
    public virtual async Task<CustomFormModel> PrepareCustomFormModelAsync(CustomFormModel model, CustomForm form, bool excludeProperties = false)
    {
        // When this stays null, locales are still prepared for each language, but no stored
        // translations are loaded into them.
        Func<CustomFormLocalizedModel, int, Task> localizedModelConfiguration = null;

        // An existing form is being edited. The ??= below keeps a model passed in by the caller,
        // so posted values are not replaced by entity values.
        if (form != null)
        {
            //fill in model values from the entity
            model ??= form.ToModel<CustomFormModel>();

            // Pointing the field grid's search model at this form lets the field grid on the edit
            // page load this form's fields.
            model.CustomFormFieldSearchModel.CustomFormId = form.Id;
            model.CustomFormFieldSearchModel.SetGridPageSize();

            // The placement grid on the same page is tied to this form in the same way.
            model.CustomFormPlacementSearchModel.CustomFormId = form.Id;
            model.CustomFormPlacementSearchModel.SetGridPageSize();

            //define localized model configuration action
            if (!excludeProperties)
            {
                // Runs once per language. The two false flags ask for only the value stored for
                // that language, without falling back to the form's standard value, so
                // untranslated entries stay empty.
                localizedModelConfiguration = async (locale, languageId) =>
                {
                    locale.PageTitle = await _localizationService.GetLocalizedAsync(form, entity => entity.PageTitle, languageId, false, false);
                    locale.Description = await _localizationService.GetLocalizedAsync(form, entity => entity.Description, languageId, false, false);
                    locale.ThankYouMessage = await _localizationService.GetLocalizedAsync(form, entity => entity.ThankYouMessage, languageId, false, false);
                    locale.SendButtonCaption = await _localizationService.GetLocalizedAsync(form, entity => entity.SendButtonCaption, languageId, false, false);
                    locale.MetaKeywords = await _localizationService.GetLocalizedAsync(form, entity => entity.MetaKeywords, languageId, false, false);
                    locale.MetaDescription = await _localizationService.GetLocalizedAsync(form, entity => entity.MetaDescription, languageId, false, false);
                    locale.MetaTitle = await _localizationService.GetLocalizedAsync(form, entity => entity.MetaTitle, languageId, false, false);
                    // Each language's SeName is read the same way, with no fallback to the
                    // standard slug.
                    locale.SeName = await _urlRecordService.GetSeNameAsync(form, languageId, false, false);
                };

                // Language 0 with fallback enabled gives the form's standard SeName. It is set
                // only when properties are not excluded, so a posted SeName is kept.
                model.SeName = await _urlRecordService.GetSeNameAsync(form, 0, true, false);
            }

            //public url and how shown
            model.PageUrl = await _customFormProcessingService.GetFormPageUrlAsync(form);
            // HowShown is rebuilt from scratch on every prepare, so entries from an earlier pass
            // do not pile up.
            model.HowShown.Clear();
            // The page line appears only when the processing service returned a non-empty URL for
            // the form.
            if (!string.IsNullOrEmpty(model.PageUrl))
                model.HowShown.Add(string.Format(await _localizationService.GetResourceAsync("CustomForms.Forms.HowShown.Page"), model.PageUrl));

            // Only published placements count toward where the form shows.
            var placements = (await _customFormService.GetPlacementsByFormIdAsync(form.Id)).Where(p => p.Published).ToList();
            if (placements.Any())
            {
                // Zone names are joined without case-sensitive duplicates, so "home_top" and
                // "HOME_TOP" are listed once, using the first spelling met.
                model.HowShown.Add(string.Format(
                    await _localizationService.GetResourceAsync("CustomForms.Forms.HowShown.Placement"),
                    string.Join(", ", placements.Select(p => p.WidgetZone).Distinct(StringComparer.InvariantCultureIgnoreCase))));
            }
            // With no page URL and no published placement, a single "nowhere" line is shown
            // instead.
            if (!model.HowShown.Any())
                model.HowShown.Add(await _localizationService.GetResourceAsync("CustomForms.Forms.HowShown.Nowhere"));
        }

        //set default values for the new model
        model ??= new CustomFormModel();

        // Locales are replaced only when properties are not excluded. A new form gets empty
        // entries, because the configuration is null.
        if (!excludeProperties)
            model.Locales = await _localizedModelFactory.PrepareLocalizedModelsAsync(localizedModelConfiguration);

        // Copied on every prepare, so the edit view always reflects the current captcha setting,
        // not a posted value.
        model.EnabledCaptcha = _captchaSettings.Enabled;

        // The account list is rebuilt on every prepare, so a redisplayed model does not keep stale
        // entries.
        model.AvailableEmailAccounts.Clear();
        // The first entry has the value "0" and stands for the default account. It is selected
        // when the model's EmailAccountId is 0, which includes a new model that has not set it.
        model.AvailableEmailAccounts.Add(new SelectListItem
        {
            Text = await _localizationService.GetResourceAsync("CustomForms.System.EmailAccount.Default"),
            Value = 0.ToString(),
            Selected = model.EmailAccountId == 0
        });

        // Accounts with a display name show as "Name (email)", and those without show only the
        // address. The entry whose id matches EmailAccountId is preselected.
        foreach (var emailAccount in await _emailAccountService.GetAllEmailAccountsAsync())
        {
            //add email account to the list
            model.AvailableEmailAccounts.Add(new SelectListItem
            {
                Text = string.IsNullOrEmpty(emailAccount.DisplayName) ? emailAccount.Email : $"{emailAccount.DisplayName} ({emailAccount.Email})",
                Value = emailAccount.Id.ToString(),
                Selected = emailAccount.Id == model.EmailAccountId
            });
        }

        //message template for store owner notification
        model.MessageTemplateStoreOwnerId = (await MessageTemplateCustom.GetOrCreateAsync(_messageTemplateService, MessageTemplateCustom.SystemNameStoreOwner, 0, _emailAccountSettings.DefaultEmailAccountId)).Id;

        //message template for customer notification
        model.MessageTemplateCustomerId = (await MessageTemplateCustom.GetOrCreateAsync(_messageTemplateService, MessageTemplateCustom.SystemNameCustomer, 0, _emailAccountSettings.DefaultEmailAccountId)).Id;

        //prepare model customer roles
        if (form != null && !excludeProperties)
            await _aclSupportedModelFactory.PrepareModelCustomerRolesAsync(model, form, false);
        else
            await _aclSupportedModelFactory.PrepareModelCustomerRolesAsync(model);

        //prepare model store
        await _storeMappingSupportedModelFactory.PrepareModelStoresAsync(model, form, excludeProperties);

        // By this point the message template ids, customer roles and stores are filled. Store
        // selections are reloaded from the form only when properties are not excluded.
        return model;
    }

    /// <summary>
    /// Prepare paged custom form field list model
    /// </summary>
    public virtual async Task<CustomFormFieldListModel> PrepareCustomFormFieldListModelAsync(CustomFormFieldSearchModel searchModel)
    {
        // Fields are loaded in full and paged in memory. With 40 fields, page 2 and size 15, rows
        // 16 to 30 are shown.
        ArgumentNullException.ThrowIfNull(searchModel);

        //get form fields
        var fields = (await _customFormService.GetFieldsByFormIdAsync(searchModel.CustomFormId))
            .ToPagedList(searchModel);

        //prepare grid model
        var model = await new CustomFormFieldListModel().PrepareToGridAsync(searchModel, fields, () =>
        {
            //fill in model values from the entity
            return fields.SelectAwait(async field =>
            {
                // The mapped row gets a readable control type name.
                var fieldModel = field.ToModel<CustomFormFieldModel>();

                // The control type name is the enum's localized text, so the grid shows a readable
                // label instead of the enum member.
                fieldModel.ControlTypeName = await _localizationService.GetLocalizedEnumAsync(field.ControlType);

                return fieldModel;
            });
        });

        return model;
    }

    /// <summary>
    /// Prepare custom form field model to edit
    /// </summary>
    public virtual async Task<CustomFormFieldModel> PrepareCustomFormFieldModelAsync(CustomFormFieldModel model, CustomFormField field, bool excludeProperties = false)
    {
        // When this stays null, locales are prepared without stored values, which is the case for
        // a new field.
        Func<CustomFormFieldLocalizedModel, int, Task> localizedModelConfiguration = null;

        // An existing field is being edited. A model passed in by the caller is kept and not
        // re-mapped.
        if (field != null)
        {
            //fill in model values from the entity
            model ??= field.ToModel<CustomFormFieldModel>();

            // Ties the value grid on the field edit page to this field.
            model.CustomFormFieldValueSearchModel.CustomFormFieldId = field.Id;
            model.CustomFormFieldValueSearchModel.SetGridPageSize();

            //define localized model configuration action
            if (!excludeProperties)
            {
                // Loads the per-language Name, DefaultValue, Placeholder and HintText, with no
                // fallback to the standard values.
                localizedModelConfiguration = async (locale, languageId) =>
                {
                    locale.Name = await _localizationService.GetLocalizedAsync(field, entity => entity.Name, languageId, false, false);
                    locale.DefaultValue = await _localizationService.GetLocalizedAsync(field, entity => entity.DefaultValue, languageId, false, false);
                    locale.Placeholder = await _localizationService.GetLocalizedAsync(field, entity => entity.Placeholder, languageId, false, false);
                    locale.HintText = await _localizationService.GetLocalizedAsync(field, entity => entity.HintText, languageId, false, false);
                };
            }
        }

        //set default values for the new model
        model ??= new CustomFormFieldModel();
        // Conditions are offered for both new and existing fields.
        model.ConditionAllowed = true;

        //prepare conditions
        if (field != null)
        {
            // Only the first parsed field is used as the condition's target. Any further fields in
            // the XML are ignored here.
            var conditionFields = await _customFormFieldParser.ParseFieldsAsync(field.ConditionAttributeXml);
            var selectedField = conditionFields.FirstOrDefault();

            // The selected values are parsed from the same XML and matched to list entries by id.
            var selectedFieldValues = await _customFormFieldParser.ParseFieldValuesAsync(field.ConditionAttributeXml);

            // Candidates come from the same form as the field being edited.
            var formFields = await _customFormService.GetFieldsByFormIdAsync(field.CustomFormId);

            var conditionFieldModels = new List<CustomFormConditionFieldModel>();
            // The field itself is left out, since it cannot be its own condition, as are fields
            // that CanBeUsedAsCondition rejects.
            foreach (var conditionField in formFields.Where(f => f.Id != field.Id && f.CanBeUsedAsCondition()))
            {
                // This makes one value query per candidate field.
                var values = await _customFormService.GetFieldValuesAsync(conditionField.Id);
                // Values are marked selected only in the list of the chosen condition field. For a
                // condition on field 7 with value 21, field 7's list marks 21 and its
                // SelectedValueId is "21", while the other fields get null.
                conditionFieldModels.Add(new CustomFormConditionFieldModel
                {
                    Id = conditionField.Id,
                    Name = conditionField.Name,
                    ControlType = conditionField.ControlType,
                    Values = values
                        .Select(v => new SelectListItem
                        {
                            Text = v.Name,
                            Value = v.Id.ToString(),
                            Selected = selectedField != null && selectedField.Id == conditionField.Id && selectedFieldValues.Any(sv => sv.Id == v.Id)
                        }).ToList(),
                    SelectedValueId = selectedField?.Id == conditionField.Id ? selectedFieldValues.FirstOrDefault()?.Id.ToString() : null
                });
            }

            // The condition counts as enabled whenever any condition XML is stored.
            // SelectedFieldId 0 means no field was parsed from it.
            model.ConditionModel = new CustomFormFieldConditionModel
            {
                EnableCondition = !string.IsNullOrEmpty(field.ConditionAttributeXml),
                SelectedFieldId = selectedField?.Id ?? 0,
                ConditionFields = conditionFieldModels
            };
        }

        // The form is looked up from the model's CustomFormId, so a new field's model must already
        // carry it. If no form matches, FormName is null.
        var existingForm = await _customFormService.GetFormByIdAsync(model.CustomFormId);
        model.FormName = existingForm?.Name;

        // Locales are replaced only when properties are not excluded, which keeps posted
        // translations on redisplay.
        if (!excludeProperties)
            model.Locales = await _localizedModelFactory.PrepareLocalizedModelsAsync(localizedModelConfiguration);

        // Existing fields now carry the condition model and their form's name.
        return model;
    }

    /// <summary>
    /// Prepare paged custom form field value list model
    /// </summary>
    public virtual async Task<CustomFormFieldValueListModel> PrepareCustomFormFieldValueListModelAsync(CustomFormFieldValueSearchModel searchModel)
    {
        // After the null check, the parent field is loaded once and decides how every row is
        // shown. ColorSquares rows get the name "Red - #FF0000" style and the color flag.
        // ImageSquares rows set the picture flag, and a 75-pixel thumbnail URL is fetched only
        // when PictureId is above 0. A missing field leaves all flags false and shows plain names.
        ArgumentNullException.ThrowIfNull(searchModel);

        //get form field
        var field = await _customFormService.GetFieldByIdAsync(searchModel.CustomFormFieldId);

        //get form field attribute values
        var values = (await _customFormService.GetFieldValuesAsync(searchModel.CustomFormFieldId))
            .ToPagedList(searchModel);

        //prepare grid model
        var model = await new CustomFormFieldValueListModel().PrepareToGridAsync(searchModel, values, () =>
        {
            //fill in model values from the entity
            return values.SelectAwait(async value => new CustomFormFieldValueModel
            {
                Id = value.Id,
                CustomFormFieldId = value.CustomFormFieldId,
                Name = field?.ControlType == Domain.CustomFormFieldControlType.ColorSquares
                    ? value.Name + " - " + value.ColorSquaresRgb
                    : value.Name,
                ColorSquaresRgb = value.ColorSquaresRgb,
                DisplayColorSquaresRgb = field?.ControlType == Domain.CustomFormFieldControlType.ColorSquares,
                PictureId = value.PictureId,
                DisplayPicture = field?.ControlType == Domain.CustomFormFieldControlType.ImageSquares,
                PictureThumbnailUrl = value.PictureId > 0 ? await _pictureService.GetPictureUrlAsync(value.PictureId, 75, false, null, PictureType.Entity) : null,
                IsPreSelected = value.IsPreSelected,
                DisplayOrder = value.DisplayOrder
            });
        });

        // Values are paged in memory after being loaded in full, like the field list.
        return model;
    }

    /// <summary>
    /// Prepare custom form field value model to edit
    /// </summary>
    public virtual async Task<CustomFormFieldValueModel> PrepareCustomFormFieldValueModelAsync(CustomFormFieldValueModel model, CustomFormFieldValue value, CustomFormField field, bool excludeProperties = false)
    {
        // When no value entity is passed, locales are prepared without stored names.
        Func<CustomFormFieldValueLocalizedModel, int, Task> localizedModelConfiguration = null;

        // An existing value is being edited. A model passed in is kept, and only the ??= below
        // maps from the entity.
        if (value != null)
        {
            //fill in model values from the entity
            model ??= value.ToModel<CustomFormFieldValueModel>();

            //define localized model configuration action
            if (!excludeProperties)
            {
                // Only the value's Name is localized. It is read without falling back to the
                // standard name.
                localizedModelConfiguration = async (locale, languageId) =>
                {
                    locale.Name = await _localizationService.GetLocalizedAsync(value, entity => entity.Name, languageId, false, false);
                };
            }
        }

        //set default values for the new model
        model ??= new CustomFormFieldValueModel();

        // When a field is given, its id and display flags override whatever the model held,
        // including posted values. A new value is linked to its field this way.
        if (field != null)
        {
            //fill in model values from the field
            model.CustomFormFieldId = field.Id;
            // These flags decide whether the edit view shows the color input and the picture
            // input.
            model.DisplayColorSquaresRgb = field.ControlType == Domain.CustomFormFieldControlType.ColorSquares;
            model.DisplayPicture = field.ControlType == Domain.CustomFormFieldControlType.ImageSquares;
        }

        // Stored translations replace the model's locales only when properties are not excluded.
        if (!excludeProperties)
            model.Locales = await _localizedModelFactory.PrepareLocalizedModelsAsync(localizedModelConfiguration);

        // The returned model carries the field link and display flags whenever a field was passed.
        return model;
    }

    /// <summary>
    /// Prepare paged custom form placement list model
    /// </summary>
    public virtual async Task<CustomFormPlacementListModel> PrepareCustomFormPlacementListModelAsync(CustomFormPlacementSearchModel searchModel)
    {
        // Placements are loaded in full for the form and paged in memory.
        ArgumentNullException.ThrowIfNull(searchModel);

        var placements = (await _customFormService.GetPlacementsByFormIdAsync(searchModel.CustomFormId)).ToPagedList(searchModel);

        var model = await new CustomFormPlacementListModel().PrepareToGridAsync(searchModel, placements, () =>
        {
            // Each row calls PrepareRulesSummaryAsync, which runs its own item, store and role
            // lookups, so wide pages cost many calls.
            return placements.SelectAwait(async placement => new CustomFormPlacementModel
            {
                Id = placement.Id,
                CustomFormId = placement.CustomFormId,
                WidgetZone = placement.WidgetZone,
                DisplayOrder = placement.DisplayOrder,
                Published = placement.Published,
                RulesSummary = await PrepareRulesSummaryAsync(placement)
            });
        });

        // Each row in the grid model carries its generated rules summary text.
        return model;
    }

    /// <summary>
    /// Prepare custom form placement model to edit
    /// </summary>
    public virtual async Task<CustomFormPlacementModel> PrepareCustomFormPlacementModelAsync(CustomFormPlacementModel model, CustomFormPlacement placement, CustomForm form, bool excludeProperties = false)
    {
        // An existing placement is being edited. Entity values are mapped only when no model was
        // passed in, so posted selections survive a redisplay.
        if (placement != null)
        {
            if (model == null)
            {
                model = placement.ToModel<CustomFormPlacementModel>();
                // Store and role ids are parsed from strings stored on the placement.
                model.SelectedStoreIds = CustomFormPlacementService.ParseIds(placement.StoreIds);
                model.SelectedCustomerRoleIds = CustomFormPlacementService.ParseIds(placement.CustomerRoleIds);
                // Topic selections are read from the placement's Topic-type items instead of from
                // a column on the placement.
                model.SelectedTopicIds = (await _customFormService.GetPlacementItemsAsync(placement.Id, CustomFormPlacementItemType.Topic))
                    .Select(item => item.EntityId)
                    .ToList();

                // A zone that is not in the listed groups is moved into CustomWidgetZone, and the
                // dropdown is switched to the "custom" entry. A stored "my_zone" becomes
                // WidgetZone = CustomZoneValue with CustomWidgetZone "my_zone".
                if (!CustomFormWidgetZones.IsListedZone(placement.WidgetZone))
                {
                    model.CustomWidgetZone = placement.WidgetZone;
                    model.WidgetZone = CustomFormPlacementModel.CustomZoneValue;
                }
            }

            // The three item grids share one search model type and differ only in EntityTypeId,
            // which filters the items of each grid.
            model.ProductSearchModel.CustomFormPlacementId = placement.Id;
            model.ProductSearchModel.EntityTypeId = (int)CustomFormPlacementItemType.Product;
            model.ProductSearchModel.SetGridPageSize();

            model.CategorySearchModel.CustomFormPlacementId = placement.Id;
            model.CategorySearchModel.EntityTypeId = (int)CustomFormPlacementItemType.Category;
            model.CategorySearchModel.SetGridPageSize();

            model.ManufacturerSearchModel.CustomFormPlacementId = placement.Id;
            model.ManufacturerSearchModel.EntityTypeId = (int)CustomFormPlacementItemType.Manufacturer;
            model.ManufacturerSearchModel.SetGridPageSize();
        }

        // A new placement starts from an empty model.
        if (model == null)
            model = new CustomFormPlacementModel();

        // The form supplies the id and name, so a new placement is linked to its form here.
        if (form != null)
        {
            model.CustomFormId = form.Id;
            model.FormName = form.Name;
        }

        // This has to run after the custom-zone swap above, so that the "custom" entry is the one
        // marked selected.
        await PrepareWidgetZonesAsync(model);

        // Stores are listed fresh each time and marked from SelectedStoreIds.
        model.AvailableStores.Clear();
        foreach (var store in await _storeService.GetAllStoresAsync())
        {
            model.AvailableStores.Add(new SelectListItem
            {
                Text = store.Name,
                Value = store.Id.ToString(),
                Selected = model.SelectedStoreIds.Contains(store.Id)
            });
        }

        model.AvailableCustomerRoles.Clear();
        // showHidden includes hidden roles too, so any role can be chosen.
        foreach (var customerRole in await _customerService.GetAllCustomerRolesAsync(showHidden: true))
        {
            model.AvailableCustomerRoles.Add(new SelectListItem
            {
                Text = customerRole.Name,
                Value = customerRole.Id.ToString(),
                Selected = model.SelectedCustomerRoleIds.Contains(customerRole.Id)
            });
        }

        model.AvailableTopics.Clear();
        // Topics from all stores are listed, ignoring ACL and including hidden ones. Each shows
        // its SystemName, or its Title when the SystemName is empty.
        foreach (var topic in await _topicService.GetAllTopicsAsync(0, ignoreAcl: true, showHidden: true))
        {
            model.AvailableTopics.Add(new SelectListItem
            {
                Text = !string.IsNullOrEmpty(topic.SystemName) ? topic.SystemName : topic.Title,
                Value = topic.Id.ToString(),
                Selected = model.SelectedTopicIds.Contains(topic.Id)
            });
        }

        // The model's widget zone, store, role and topic lists are all rebuilt by this point.
        return model;
    }

    /// <summary>
    /// Prepare paged custom form placement item list model
    /// </summary>
    public virtual async Task<CustomFormPlacementItemListModel> PrepareCustomFormPlacementItemListModelAsync(CustomFormPlacementItemSearchModel searchModel)
    {
        // Only the items of the requested entity type are loaded, then paged in memory.
        ArgumentNullException.ThrowIfNull(searchModel);

        var items = (await _customFormService.GetPlacementItemsAsync(searchModel.CustomFormPlacementId, searchModel.EntityType))
            .ToPagedList(searchModel);

        var model = await new CustomFormPlacementItemListModel().PrepareToGridAsync(searchModel, items, () =>
        {
            return items.SelectAwait(async item =>
            {
                // The item's ids are copied first, and the name and published flag are filled in
                // by type below.
                var itemModel = new CustomFormPlacementItemModel
                {
                    Id = item.Id,
                    CustomFormPlacementId = item.CustomFormPlacementId,
                    EntityTypeId = item.EntityTypeId,
                    EntityId = item.EntityId
                };

                // The entity is looked up per row, so each row costs one query.
                switch (item.EntityType)
                {
                    case CustomFormPlacementItemType.Product:
                        // A missing or deleted product shows as "#id" and counts as unpublished.
                        var product = await _productService.GetProductByIdAsync(item.EntityId);
                        itemModel.EntityName = product is null || product.Deleted ? $"#{item.EntityId}" : product.Name;
                        itemModel.Published = product?.Published == true && !product.Deleted;
                        break;
                    case CustomFormPlacementItemType.Category:
                        // A live category shows its full breadcrumb path instead of its bare name.
                        var category = await _categoryService.GetCategoryByIdAsync(item.EntityId);
                        itemModel.EntityName = category is not null && !category.Deleted
                            ? await _categoryService.GetFormattedBreadCrumbAsync(category)
                            : $"#{item.EntityId}";
                        // A null category gives false before the deleted check is reached.
                        itemModel.Published = (category?.Published ?? false) && !category.Deleted;
                        break;
                    case CustomFormPlacementItemType.Manufacturer:
                        var manufacturer = await _manufacturerService.GetManufacturerByIdAsync(item.EntityId);
                        // Manufacturers follow the same rule as products.
                        itemModel.EntityName = manufacturer is null || manufacturer.Deleted ? $"#{item.EntityId}" : manufacturer.Name;
                        itemModel.Published = manufacturer?.Published == true && !manufacturer.Deleted;
                        break;
                    // Any other type, such as topics, shows only "#id" and leaves Published at its
                    // default.
                    default:
                        itemModel.EntityName = $"#{item.EntityId}";
                        break;
                }

                // The row is returned with whatever name and flag its type set.
                return itemModel;
            });
        });

        // Each row of the returned model holds the resolved entity name and published flag.
        return model;
    }

    /// <summary>
    /// Prepare rules summary text for the list
    /// </summary>
    public virtual async Task<string> PrepareRulesSummaryAsync(CustomFormPlacement placement)
    {
        // A null placement throws. Otherwise the summary is built from parts joined together at
        // the end.
        ArgumentNullException.ThrowIfNull(placement);

        // All items are fetched once, without a type filter, and counted in memory below.
        var items = await _customFormService.GetPlacementItemsAsync(placement.Id);
        var parts = new List<string>();

        // The home page flag becomes its own part when set.
        if (placement.ShowOnHomePage)
            parts.Add(await _localizationService.GetResourceAsync("CustomForms.Placements.Rules.SummaryHomePage"));

        // Each entity type adds a part only when it has items. With 3 products and 1 category, two
        // parts are added, formatted with 3 and 1.
        var products = items.Count(i => i.EntityType == CustomFormPlacementItemType.Product);
        if (products > 0)
            parts.Add(string.Format(await _localizationService.GetResourceAsync("CustomForms.Placements.Rules.SummaryProducts"), products));
        var categories = items.Count(i => i.EntityType == CustomFormPlacementItemType.Category);
        if (categories > 0)
            parts.Add(string.Format(await _localizationService.GetResourceAsync("CustomForms.Placements.Rules.SummaryCategories"), categories));
        var manufacturers = items.Count(i => i.EntityType == CustomFormPlacementItemType.Manufacturer);
        if (manufacturers > 0)
            parts.Add(string.Format(await _localizationService.GetResourceAsync("CustomForms.Placements.Rules.SummaryManufacturers"), manufacturers));
        var topics = items.Count(i => i.EntityType == CustomFormPlacementItemType.Topic);
        if (topics > 0)
            parts.Add(string.Format(await _localizationService.GetResourceAsync("CustomForms.Placements.Rules.SummaryTopics"), topics));

        // With no home page flag and no items, the placement applies to all pages. Store, role and
        // schedule parts can still follow.
        if (!parts.Any())
            parts.Add(await _localizationService.GetResourceAsync("CustomForms.Placements.Rules.SummaryAllPages"));

        // Each store id needs its own lookup, and a missing store shows as "#id".
        var storeIds = CustomFormPlacementService.ParseIds(placement.StoreIds);
        if (storeIds.Any())
        {
            var stores = new List<string>();
            foreach (var storeId in storeIds)
            {
                var store = await _storeService.GetStoreByIdAsync(storeId);
                stores.Add(store?.Name ?? $"#{storeId}");
            }

            parts.Add(string.Format(await _localizationService.GetResourceAsync("CustomForms.Placements.Rules.SummaryStores"), string.Join(", ", stores)));
        }

        // Roles are resolved the same way, with missing ones shown as "#id".
        var customerRoleIds = CustomFormPlacementService.ParseIds(placement.CustomerRoleIds);
        if (customerRoleIds.Any())
        {
            var roles = new List<string>();
            foreach (var customerRoleId in customerRoleIds)
            {
                var customerRole = await _customerService.GetCustomerRoleByIdAsync(customerRoleId);
                roles.Add(customerRole?.Name ?? $"#{customerRoleId}");
            }

            parts.Add(string.Format(await _localizationService.GetResourceAsync("CustomForms.Placements.Rules.SummaryRoles"), string.Join(", ", roles)));
        }

        // Either date alone is enough to add a schedule part, and the missing one is formatted as
        // an empty string.
        if (placement.StartDateUtc.HasValue || placement.EndDateUtc.HasValue)
        {
            parts.Add(string.Format(
                await _localizationService.GetResourceAsync("CustomForms.Placements.Rules.SummarySchedule"),
                await FormatWithTimeAsync(placement.StartDateUtc),
                await FormatWithTimeAsync(placement.EndDateUtc)));
        }

        // The parts are joined with " | ", giving text such as the home page part, then the
        // products part, then the stores part.
        return string.Join(" | ", parts);
    }
}
