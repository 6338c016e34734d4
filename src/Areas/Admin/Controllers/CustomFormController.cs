/*
 * Serves the admin pages that create, edit and delete custom forms, their fields, the values of
 * those fields, their placements and the items attached to a placement. GET actions load the
 * entity, redirect to List when it is missing, and let the model factory build the view model.
 * POST actions reload the entity and hand it to a private Save helper. Each helper validates with
 * the model's registered FluentValidation validator, maps the model onto the entity, inserts when
 * Id is 0 or else updates, then saves dependent data and writes an activity log entry. Grid
 * requests get the factory's list models back as JSON.
 */
using FluentValidation;
using MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Factories;
using MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models;
using MelveVo.Plugin.Misc.CustomForms.Domain;
using MelveVo.Plugin.Misc.CustomForms.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Security;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Controllers;

/// <summary>
/// Represents the admin controller for custom forms, their fields, field values and placements
/// </summary>
public class CustomFormController : BaseAdminController
{
    #region Fields

    private readonly ICustomFormAdminModelFactory _customFormAdminModelFactory;
    private readonly ICustomFormService _customFormService;
    private readonly ICustomFormFieldParser _customFormFieldParser;
    private readonly ICustomerActivityService _customerActivityService;
    private readonly ILocalizedEntityService _localizedEntityService;
    private readonly IUrlRecordService _urlRecordService;
    private readonly IAclService _aclService;
    private readonly IStoreMappingService _storeMappingService;

    #endregion

    #region Ctor

    /// <summary>
    /// The container supplies these collaborators. Validators are not injected here; IsValidAsync
    /// resolves them on each call.
    /// </summary>
    public CustomFormController(ICustomFormAdminModelFactory customFormAdminModelFactory,
        ICustomFormService customFormService,
        ICustomFormFieldParser customFormFieldParser,
        ICustomerActivityService customerActivityService,
        ILocalizedEntityService localizedEntityService,
        IUrlRecordService urlRecordService,
        IAclService aclService,
        IStoreMappingService storeMappingService)
    {
        _customFormAdminModelFactory = customFormAdminModelFactory;
        _customFormService = customFormService;
        _customFormFieldParser = customFormFieldParser;
        _customerActivityService = customerActivityService;
        _localizedEntityService = localizedEntityService;
        _urlRecordService = urlRecordService;
        _aclService = aclService;
        _storeMappingService = storeMappingService;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Builds the full Razor path, so ViewPath("Edit") gives
    /// {CustomFormsDefaults.ViewsPath}CustomFormAdmin/Edit.cshtml. Views are addressed by this
    /// explicit path rather than found through the usual controller view lookup.
    /// </summary>
    private static string ViewPath(string name) => $"{CustomFormsDefaults.ViewsPath}CustomFormAdmin/{name}.cshtml";

    /// <summary>
    /// Runs the registered validator of the model and adds its errors to the model state
    /// </summary>
    private async Task<bool> IsValidAsync<TModel>(TModel model)
    {
        // GetRequiredService throws when no IValidator<TModel> is registered, so every model type
        // passed here needs a validator in the container. Each validation error is keyed by its
        // property name so the view can show it beside the matching input.
        var result = await HttpContext.RequestServices.GetRequiredService<IValidator<TModel>>().ValidateAsync(model);
        foreach (var error in result.Errors)
            ModelState.AddModelError(error.PropertyName, error.ErrorMessage);

        // ModelState.IsValid also counts model-binding errors recorded before the action ran, so a
        // binding failure fails this check even when the validator itself passes.
        return ModelState.IsValid;
    }

    /// <summary>
    /// Saves the localized values of the form
    /// </summary>
    private async Task SaveLocalesAsync(CustomForm form, IList<CustomFormLocalizedModel> locales)
    {
        // Each locale row writes all seven localized properties for its LanguageId. The form's Id
        // must already exist, which is why SaveFormAsync calls this after the insert.
        foreach (var locale in locales)
        {
            await _localizedEntityService.SaveLocalizedValueAsync(form, entity => entity.PageTitle, locale.PageTitle, locale.LanguageId);
            await _localizedEntityService.SaveLocalizedValueAsync(form, entity => entity.Description, locale.Description, locale.LanguageId);
            await _localizedEntityService.SaveLocalizedValueAsync(form, entity => entity.ThankYouMessage, locale.ThankYouMessage, locale.LanguageId);
            await _localizedEntityService.SaveLocalizedValueAsync(form, entity => entity.SendButtonCaption, locale.SendButtonCaption, locale.LanguageId);
            await _localizedEntityService.SaveLocalizedValueAsync(form, entity => entity.MetaKeywords, locale.MetaKeywords, locale.LanguageId);
            await _localizedEntityService.SaveLocalizedValueAsync(form, entity => entity.MetaDescription, locale.MetaDescription, locale.LanguageId);
            await _localizedEntityService.SaveLocalizedValueAsync(form, entity => entity.MetaTitle, locale.MetaTitle, locale.LanguageId);
        }
    }

    /// <summary>
    /// Saves the localized values of the field
    /// </summary>
    private async Task SaveLocalesAsync(CustomFormField field, IList<CustomFormFieldLocalizedModel> locales)
    {
        // Writes the four localized field properties per language; SaveFieldAsync calls it only
        // after the field has been inserted or updated.
        foreach (var locale in locales)
        {
            await _localizedEntityService.SaveLocalizedValueAsync(field, entity => entity.Name, locale.Name, locale.LanguageId);
            await _localizedEntityService.SaveLocalizedValueAsync(field, entity => entity.DefaultValue, locale.DefaultValue, locale.LanguageId);
            await _localizedEntityService.SaveLocalizedValueAsync(field, entity => entity.Placeholder, locale.Placeholder, locale.LanguageId);
            await _localizedEntityService.SaveLocalizedValueAsync(field, entity => entity.HintText, locale.HintText, locale.LanguageId);
        }
    }

    /// <summary>
    /// Saves the localized values of the field value
    /// </summary>
    private async Task SaveLocalesAsync(CustomFormFieldValue value, IList<CustomFormFieldValueLocalizedModel> locales)
    {
        // Only the value's Name is localized, once for each language in the list.
        foreach (var locale in locales)
            await _localizedEntityService.SaveLocalizedValueAsync(value, entity => entity.Name, locale.Name, locale.LanguageId);
    }

    private async Task LogAsync(string systemKeyword, BaseEntity entity, string name)
    {
        // First throws when the keyword is not in ActivityLogTypeCustom.Types, so every keyword
        // passed here must be registered there. The entry text is the type's Name, then the
        // entity's name and its Id; for form 5 named Contact it reads "TypeName: Contact (#5)".
        var typeName = ActivityLogTypeCustom.Types.First(type => type.Keyword == systemKeyword).Name;
        await _customerActivityService.InsertActivityAsync(systemKeyword, $"{typeName}: {name} (#{entity.Id})", entity);
    }

    private async Task<IActionResult> SaveFormAsync(CustomForm form, CustomFormModel model, bool continueEditing)
    {
        // On failure the posted model goes back to the factory with excludeProperties true, so the
        // user's input is shown again with the errors added above. A form not yet saved (Id 0) is
        // passed as null.
        if (!await IsValidAsync(model))
            return View(ViewPath("Edit"), await _customFormAdminModelFactory.PrepareCustomFormModelAsync(model, form.Id > 0 ? form : null, true));

        // Read before the insert, because the insert gives the form its Id and this test would
        // then always say it exists.
        var isNew = form.Id == 0;
        form = model.ToEntity(form);
        form.UpdatedOnUtc = DateTime.UtcNow;
        // The ACL and store flags are on only when at least one role or store is selected. An
        // empty selection turns the flag off.
        form.SubjectToAcl = model.SelectedCustomerRoleIds.Any();
        form.LimitedToStores = model.SelectedStoreIds.Any();
        if (isNew)
            await _customFormService.InsertFormAsync(form);
        else
            await _customFormService.UpdateFormAsync(form);

        // Runs after the insert because slugs, locales, ACL and store mappings are keyed by the
        // form's Id. Language 0 holds the standard slug, built from SeName or else PageTitle with
        // ensureNotEmpty true. Each locale then gets its own slug from its SeName or PageTitle
        // with ensureNotEmpty false.
        await _urlRecordService.SaveSlugAsync(form, await _urlRecordService.ValidateSeNameAsync(form, model.SeName, form.PageTitle, true), 0);
        foreach (var locale in model.Locales)
            await _urlRecordService.SaveSlugAsync(form, await _urlRecordService.ValidateSeNameAsync(form, locale.SeName, locale.PageTitle, false), locale.LanguageId);

        await SaveLocalesAsync(form, model.Locales);
        await _aclService.SaveAclAsync(form, model.SelectedCustomerRoleIds);
        await _storeMappingService.SaveStoreMappingsAsync(form, model.SelectedStoreIds);
        await LogAsync(isNew ? ActivityLogTypeCustom.AddForm : ActivityLogTypeCustom.EditForm, form, form.Name);

        // ParameterBasedOnFormName sets continueEditing when the save-continue button was pressed,
        // which returns to this form's Edit page. A plain save goes back to the list.
        return continueEditing ? RedirectToAction(nameof(Edit), new { id = form.Id }) : RedirectToAction(nameof(List));
    }

    private async Task<IActionResult> SaveFieldAsync(CustomFormField field, CustomFormFieldModel model, bool continueEditing)
    {
        if (!await IsValidAsync(model))
            return View(ViewPath("FieldEdit"), await _customFormAdminModelFactory.PrepareCustomFormFieldModelAsync(model, field.Id > 0 ? field : null, true));

        var isNew = field.Id == 0;
        // The parent form Id is kept before mapping and written back after it, so the field stays
        // under the form it was loaded with, whatever CustomFormId the posted model carries.
        var formId = field.CustomFormId;
        field = model.ToEntity(field);
        field.CustomFormId = formId;
        field.ControlTypeId = model.ControlTypeId;

        //the condition is the selected value of another field of the form
        var condition = model.ConditionModel;
        // A condition is stored only when EnableCondition is on, the selected field exists, and
        // that field's row in ConditionFields has a non-empty SelectedValueId. If the field is not
        // found, its Id is null and no row matches.
        var conditionField = condition.EnableCondition ? await _customFormService.GetFieldByIdAsync(condition.SelectedFieldId) : null;
        var conditionValueId = condition.ConditionFields.FirstOrDefault(f => f.Id == conditionField?.Id)?.SelectedValueId;
        // The parser is called with a null starting XML. For example, with the condition on field
        // 7 and value "12" chosen, it gets field 7 and "12". Turning the condition off sets
        // ConditionAttributeXml to null.
        field.ConditionAttributeXml = string.IsNullOrEmpty(conditionValueId) ? null : await _customFormFieldParser.AddFieldAsync(null, conditionField, conditionValueId);

        if (isNew)
            await _customFormService.InsertFieldAsync(field);
        else
            await _customFormService.UpdateFieldAsync(field);

        await SaveLocalesAsync(field, model.Locales);
        await LogAsync(isNew ? ActivityLogTypeCustom.AddField : ActivityLogTypeCustom.EditField, field, field.Name);

        // Continue returns to this field. Otherwise the redirect goes to the parent form's Edit
        // page, using the formId kept above.
        return continueEditing ? RedirectToAction(nameof(FieldEdit), new { id = field.Id }) : RedirectToAction(nameof(Edit), new { id = formId });
    }

    private async Task<IActionResult> SaveFieldValueAsync(CustomFormFieldValue value, CustomFormFieldValueModel model, CustomFormField field)
    {
        if (!await IsValidAsync(model))
            return View(ViewPath("FieldValueEdit"), await _customFormAdminModelFactory.PrepareCustomFormFieldValueModelAsync(model, value.Id > 0 ? value : null, field, true));

        var isNew = value.Id == 0;
        value = model.ToEntity(value);
        // The parent comes from the field the caller looked up, not from the posted model, so on
        // edit a value always stays on the field it already belongs to.
        value.CustomFormFieldId = field.Id;
        if (isNew)
            await _customFormService.InsertFieldValueAsync(value);
        else
            await _customFormService.UpdateFieldValueAsync(value);

        await SaveLocalesAsync(value, model.Locales);
        await LogAsync(isNew ? ActivityLogTypeCustom.AddFieldValue : ActivityLogTypeCustom.EditFieldValue, value, value.Name);

        // Field values have no save-and-continue; every save returns to the parent field's page.
        return RedirectToAction(nameof(FieldEdit), new { id = field.Id });
    }

    private async Task<IActionResult> SavePlacementAsync(CustomFormPlacement placement, CustomFormPlacementModel model, CustomForm form, bool continueEditing)
    {
        if (!await IsValidAsync(model))
            return View(ViewPath("PlacementEdit"), await _customFormAdminModelFactory.PrepareCustomFormPlacementModelAsync(model, placement.Id > 0 ? placement : null, form, true));

        var isNew = placement.Id == 0;
        placement = model.ToEntity(placement);
        placement.CustomFormId = form.Id;
        placement.WidgetZone = model.GetEffectiveWidgetZone();
        // Store and role selections are stored as comma-separated id lists. For example, stores 1
        // and 3 become "1,3", and no selection gives an empty string.
        placement.StoreIds = string.Join(",", model.SelectedStoreIds);
        placement.CustomerRoleIds = string.Join(",", model.SelectedCustomerRoleIds);
        if (isNew)
            await _customFormService.InsertPlacementAsync(placement);
        else
            await _customFormService.UpdatePlacementAsync(placement);

        //topics are kept as placement items
        var topicItems = await _customFormService.GetPlacementItemsAsync(placement.Id, CustomFormPlacementItemType.Topic);
        // Topics are synced as a difference against the stored Topic items, after the save so
        // placement.Id is set. Items whose EntityId is no longer selected are deleted, and
        // selected ids without an item are inserted, so unchanged topics keep their rows. For
        // example, stored 2 and 5 with 5 and 8 selected deletes 2 and inserts 8. Items of other
        // types are left untouched.
        foreach (var item in topicItems.Where(item => !model.SelectedTopicIds.Contains(item.EntityId)))
            await _customFormService.DeletePlacementItemAsync(item);
        foreach (var topicId in model.SelectedTopicIds.Except(topicItems.Select(item => item.EntityId)))
            await _customFormService.InsertPlacementItemAsync(new CustomFormPlacementItem { CustomFormPlacementId = placement.Id, EntityType = CustomFormPlacementItemType.Topic, EntityId = topicId });

        // Placements are logged under their widget zone, since that is the name passed to
        // LogAsync.
        await LogAsync(isNew ? ActivityLogTypeCustom.AddPlacement : ActivityLogTypeCustom.EditPlacement, placement, placement.WidgetZone);

        // Continue stays on this placement; otherwise the redirect goes back to the form's Edit
        // page.
        return continueEditing ? RedirectToAction(nameof(PlacementEdit), new { id = placement.Id }) : RedirectToAction(nameof(Edit), new { id = form.Id });
    }

    #endregion

    #region Forms

    /// <summary>
    /// Every action in this controller carries the same check for the configuration permission to
    /// manage settings.
    /// </summary>
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> List()
    {
        // Only the empty search model is prepared here; the grid then fetches its rows through the
        // POST overload.
        var model = await _customFormAdminModelFactory.PrepareCustomFormSearchModelAsync(new CustomFormSearchModel());

        return View(ViewPath("List"), model);
    }

    /// <summary>
    /// Called by the grid; returns the factory's list model for the posted search as JSON.
    /// </summary>
    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> List(CustomFormSearchModel searchModel)
    {
        var model = await _customFormAdminModelFactory.PrepareCustomFormListModelAsync(searchModel);

        return Json(model);
    }

    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> Create()
    {
        var model = await _customFormAdminModelFactory.PrepareCustomFormModelAsync(new CustomFormModel(), null);

        return View(ViewPath("Edit"), model);
    }

    [HttpPost]
    [ParameterBasedOnFormName("save-continue", "continueEditing")]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> Create(CustomFormModel model, bool continueEditing)
    {
        // Only a new form gets CreatedOnUtc set here. Its Id of 0 tells SaveFormAsync to insert
        // it.
        return await SaveFormAsync(new CustomForm { CreatedOnUtc = DateTime.UtcNow }, model, continueEditing);
    }

    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> Edit(int id)
    {
        var form = await _customFormService.GetFormByIdAsync(id);
        // An unknown id sends the user back to the list and shows no error.
        if (form == null)
            return RedirectToAction(nameof(List));

        var model = await _customFormAdminModelFactory.PrepareCustomFormModelAsync(null, form);

        return View(ViewPath("Edit"), model);
    }

    [HttpPost]
    [ParameterBasedOnFormName("save-continue", "continueEditing")]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> Edit(CustomFormModel model, bool continueEditing)
    {
        // The form is reloaded by the posted Id so the save maps onto the stored entity. A
        // vanished form returns to the list.
        var form = await _customFormService.GetFormByIdAsync(model.Id);
        if (form == null)
            return RedirectToAction(nameof(List));

        return await SaveFormAsync(form, model, continueEditing);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> Delete(int id)
    {
        var form = await _customFormService.GetFormByIdAsync(id);
        if (form == null)
            return RedirectToAction(nameof(List));

        await _customFormService.DeleteFormAsync(form);
        // Logged after deletion, using the Id and Name still held by the in-memory entity.
        await LogAsync(ActivityLogTypeCustom.DeleteForm, form, form.Name);

        return RedirectToAction(nameof(List));
    }

    #endregion

    #region Fields

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> FieldList(CustomFormFieldSearchModel searchModel)
    {
        var model = await _customFormAdminModelFactory.PrepareCustomFormFieldListModelAsync(searchModel);

        return Json(model);
    }

    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> FieldCreate(int formId)
    {
        var form = await _customFormService.GetFormByIdAsync(formId);
        if (form == null)
            return RedirectToAction(nameof(List));

        // The form Id is preset so the posted model carries it back to FieldCreate.
        var model = await _customFormAdminModelFactory.PrepareCustomFormFieldModelAsync(new CustomFormFieldModel { CustomFormId = form.Id }, null);

        return View(ViewPath("FieldEdit"), model);
    }

    [HttpPost]
    [ParameterBasedOnFormName("save-continue", "continueEditing")]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> FieldCreate(CustomFormFieldModel model, bool continueEditing)
    {
        var form = await _customFormService.GetFormByIdAsync(model.CustomFormId);
        if (form == null)
            return RedirectToAction(nameof(List));

        // The new field gets its form Id here, and SaveFieldAsync keeps it through mapping.
        return await SaveFieldAsync(new CustomFormField { CustomFormId = form.Id }, model, continueEditing);
    }

    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> FieldEdit(int id)
    {
        var field = await _customFormService.GetFieldByIdAsync(id);
        // A missing field redirects to the form list, because there is no parent form to return
        // to.
        if (field == null)
            return RedirectToAction(nameof(List));

        var model = await _customFormAdminModelFactory.PrepareCustomFormFieldModelAsync(null, field);

        return View(ViewPath("FieldEdit"), model);
    }

    [HttpPost]
    [ParameterBasedOnFormName("save-continue", "continueEditing")]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> FieldEdit(CustomFormFieldModel model, bool continueEditing)
    {
        var field = await _customFormService.GetFieldByIdAsync(model.Id);
        if (field == null)
            return RedirectToAction(nameof(List));

        return await SaveFieldAsync(field, model, continueEditing);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> FieldDelete(int id)
    {
        var field = await _customFormService.GetFieldByIdAsync(id);
        if (field == null)
            return RedirectToAction(nameof(List));

        await _customFormService.DeleteFieldAsync(field);
        await LogAsync(ActivityLogTypeCustom.DeleteField, field, field.Name);

        // Returns to the parent form, using the Id still held by the deleted field.
        return RedirectToAction(nameof(Edit), new { id = field.CustomFormId });
    }

    #endregion

    #region Field values

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> FieldValueList(CustomFormFieldValueSearchModel searchModel)
    {
        var model = await _customFormAdminModelFactory.PrepareCustomFormFieldValueListModelAsync(searchModel);

        return Json(model);
    }

    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> FieldValueCreate(int fieldId)
    {
        var field = await _customFormService.GetFieldByIdAsync(fieldId);
        if (field == null)
            return RedirectToAction(nameof(List));

        var model = await _customFormAdminModelFactory.PrepareCustomFormFieldValueModelAsync(new CustomFormFieldValueModel(), null, field);

        return View(ViewPath("FieldValueEdit"), model);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> FieldValueCreate(CustomFormFieldValueModel model)
    {
        var field = await _customFormService.GetFieldByIdAsync(model.CustomFormFieldId);
        if (field == null)
            return RedirectToAction(nameof(List));

        // A blank value entity has Id 0, so SaveFieldValueAsync inserts it under the looked-up
        // field.
        return await SaveFieldValueAsync(new CustomFormFieldValue(), model, field);
    }

    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> FieldValueEdit(int id)
    {
        var value = await _customFormService.GetFieldValueByIdAsync(id);
        if (value == null)
            return RedirectToAction(nameof(List));

        var field = await _customFormService.GetFieldByIdAsync(value.CustomFormFieldId);
        var model = await _customFormAdminModelFactory.PrepareCustomFormFieldValueModelAsync(null, value, field);

        return View(ViewPath("FieldValueEdit"), model);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> FieldValueEdit(CustomFormFieldValueModel model)
    {
        var value = await _customFormService.GetFieldValueByIdAsync(model.Id);
        if (value == null)
            return RedirectToAction(nameof(List));

        // On edit the parent field comes from the stored value, so a CustomFormFieldId in the
        // posted model is not used here.
        var field = await _customFormService.GetFieldByIdAsync(value.CustomFormFieldId);

        return await SaveFieldValueAsync(value, model, field);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> FieldValueDelete(int id)
    {
        var value = await _customFormService.GetFieldValueByIdAsync(id);
        if (value == null)
            return RedirectToAction(nameof(List));

        await _customFormService.DeleteFieldValueAsync(value);
        await LogAsync(ActivityLogTypeCustom.DeleteFieldValue, value, value.Name);

        // Returns to the page of the field the value belonged to.
        return RedirectToAction(nameof(FieldEdit), new { id = value.CustomFormFieldId });
    }

    #endregion

    #region Placements

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> PlacementList(CustomFormPlacementSearchModel searchModel)
    {
        var model = await _customFormAdminModelFactory.PrepareCustomFormPlacementListModelAsync(searchModel);

        return Json(model);
    }

    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> PlacementCreate(int formId)
    {
        var form = await _customFormService.GetFormByIdAsync(formId);
        if (form == null)
            return RedirectToAction(nameof(List));

        var model = await _customFormAdminModelFactory.PrepareCustomFormPlacementModelAsync(new CustomFormPlacementModel(), null, form);

        return View(ViewPath("PlacementEdit"), model);
    }

    [HttpPost]
    [ParameterBasedOnFormName("save-continue", "continueEditing")]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> PlacementCreate(CustomFormPlacementModel model, bool continueEditing)
    {
        var form = await _customFormService.GetFormByIdAsync(model.CustomFormId);
        if (form == null)
            return RedirectToAction(nameof(List));

        // Only a new placement gets CreatedOnUtc; its Id of 0 makes SavePlacementAsync insert it.
        return await SavePlacementAsync(new CustomFormPlacement { CreatedOnUtc = DateTime.UtcNow }, model, form, continueEditing);
    }

    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> PlacementEdit(int id)
    {
        var placement = await _customFormService.GetPlacementByIdAsync(id);
        if (placement == null)
            return RedirectToAction(nameof(List));

        var form = await _customFormService.GetFormByIdAsync(placement.CustomFormId);
        var model = await _customFormAdminModelFactory.PrepareCustomFormPlacementModelAsync(null, placement, form);

        return View(ViewPath("PlacementEdit"), model);
    }

    [HttpPost]
    [ParameterBasedOnFormName("save-continue", "continueEditing")]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> PlacementEdit(CustomFormPlacementModel model, bool continueEditing)
    {
        var placement = await _customFormService.GetPlacementByIdAsync(model.Id);
        if (placement == null)
            return RedirectToAction(nameof(List));

        // The form comes from the stored placement, not from the posted model.
        var form = await _customFormService.GetFormByIdAsync(placement.CustomFormId);

        return await SavePlacementAsync(placement, model, form, continueEditing);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> PlacementDelete(int id)
    {
        var placement = await _customFormService.GetPlacementByIdAsync(id);
        if (placement == null)
            return RedirectToAction(nameof(List));

        await _customFormService.DeletePlacementAsync(placement);
        await LogAsync(ActivityLogTypeCustom.DeletePlacement, placement, placement.WidgetZone);

        return RedirectToAction(nameof(Edit), new { id = placement.CustomFormId });
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> PlacementItemList(CustomFormPlacementItemSearchModel searchModel)
    {
        var model = await _customFormAdminModelFactory.PrepareCustomFormPlacementItemListModelAsync(searchModel);

        return Json(model);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> PlacementItemAdd(int placementId, int entityTypeId, int entityId)
    {
        var placement = await _customFormService.GetPlacementByIdAsync(placementId);
        if (placement == null)
            return RedirectToAction(nameof(List));

        var entityType = (CustomFormPlacementItemType)entityTypeId;
        // An item is added only for a positive entityId, an entityTypeId defined in
        // CustomFormPlacementItemType, and an id not already stored for that type on this
        // placement. Otherwise nothing is inserted or logged, but the redirect is the same. For
        // example, adding topic 8 twice inserts it once.
        if (entityId > 0 && Enum.IsDefined(entityType) && !(await _customFormService.GetPlacementItemsAsync(placementId, entityType)).Any(item => item.EntityId == entityId))
        {
            await _customFormService.InsertPlacementItemAsync(new CustomFormPlacementItem { CustomFormPlacementId = placementId, EntityType = entityType, EntityId = entityId });
            // Adding an item is logged as an edit of its placement.
            await LogAsync(ActivityLogTypeCustom.EditPlacement, placement, placement.WidgetZone);
        }

        return RedirectToAction(nameof(PlacementEdit), new { id = placementId });
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public virtual async Task<IActionResult> PlacementItemDelete(int id)
    {
        var item = await _customFormService.GetPlacementItemByIdAsync(id);
        // A missing item makes the lookup ask for placement 0. When no placement comes back, the
        // action redirects to List before anything is deleted.
        var placement = await _customFormService.GetPlacementByIdAsync(item?.CustomFormPlacementId ?? 0);
        if (placement == null)
            return RedirectToAction(nameof(List));

        await _customFormService.DeletePlacementItemAsync(item);
        await LogAsync(ActivityLogTypeCustom.EditPlacement, placement, placement.WidgetZone);

        // Returns to the placement the item belonged to.
        return RedirectToAction(nameof(PlacementEdit), new { id = placement.Id });
    }

    #endregion
}
