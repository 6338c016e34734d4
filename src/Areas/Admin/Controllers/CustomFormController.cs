using System.Linq.Expressions;
using FluentValidation;
using MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Factories;
using MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models;
using MelveVo.Plugin.Misc.CustomForms.Domain;
using MelveVo.Plugin.Misc.CustomForms.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Domain.Localization;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Security;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Controllers;

/// <summary>
/// Represents the admin controller for custom forms, their fields, field values and placements
/// </summary>
[CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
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

    private static string ViewPath(string name) => $"{CustomFormsDefaults.ViewsPath}CustomFormAdmin/{name}.cshtml";

    /// <summary>
    /// Runs the registered validator of the model and adds its errors to the model state
    /// </summary>
    private async Task<bool> IsValidAsync<TModel>(TModel model)
    {
        var result = await HttpContext.RequestServices.GetRequiredService<IValidator<TModel>>().ValidateAsync(model);
        foreach (var error in result.Errors)
            ModelState.AddModelError(error.PropertyName, error.ErrorMessage);

        return ModelState.IsValid;
    }

    /// <summary>
    /// Saves each string of the locale models as the localized value of the entity property of the same name
    /// </summary>
    private async Task SaveLocalesAsync<TEntity>(TEntity entity, IEnumerable<ILocalizedLocaleModel> locales) where TEntity : BaseEntity, ILocalizedEntity
    {
        foreach (var locale in locales)
            foreach (var property in locale.GetType().GetProperties().Where(p => p.PropertyType == typeof(string) && p.Name != "SeName"))
            {
                var parameter = Expression.Parameter(typeof(TEntity));
                await _localizedEntityService.SaveLocalizedValueAsync(entity,
                    Expression.Lambda<Func<TEntity, string>>(Expression.Property(parameter, property.Name), parameter),
                    (string)property.GetValue(locale), locale.LanguageId);
            }
    }

    private async Task LogAsync(string systemKeyword, BaseEntity entity, string name)
    {
        var typeName = ActivityLogTypeCustom.Types.First(type => type.Keyword == systemKeyword).Name;
        await _customerActivityService.InsertActivityAsync(systemKeyword, $"{typeName}: {name} (#{entity.Id})", entity);
    }

    private async Task<IActionResult> SaveFormAsync(CustomForm form, CustomFormModel model, bool continueEditing)
    {
        if (!await IsValidAsync(model))
            return View(ViewPath("Edit"), await _customFormAdminModelFactory.PrepareCustomFormModelAsync(model, form.Id > 0 ? form : null, true));

        var isNew = form.Id == 0;
        form = model.ToEntity(form);
        form.UpdatedOnUtc = DateTime.UtcNow;
        form.SubjectToAcl = model.SelectedCustomerRoleIds.Any();
        form.LimitedToStores = model.SelectedStoreIds.Any();
        if (isNew)
            await _customFormService.InsertFormAsync(form);
        else
            await _customFormService.UpdateFormAsync(form);

        await _urlRecordService.SaveSlugAsync(form, await _urlRecordService.ValidateSeNameAsync(form, model.SeName, form.PageTitle, true), 0);
        foreach (var locale in model.Locales)
            await _urlRecordService.SaveSlugAsync(form, await _urlRecordService.ValidateSeNameAsync(form, locale.SeName, locale.PageTitle, false), locale.LanguageId);

        await SaveLocalesAsync(form, model.Locales);
        await _aclService.SaveAclAsync(form, model.SelectedCustomerRoleIds);
        await _storeMappingService.SaveStoreMappingsAsync(form, model.SelectedStoreIds);
        await LogAsync(isNew ? ActivityLogTypeCustom.AddForm : ActivityLogTypeCustom.EditForm, form, form.Name);

        return continueEditing ? RedirectToAction(nameof(Edit), new { id = form.Id }) : RedirectToAction(nameof(List));
    }

    private async Task<IActionResult> SaveFieldAsync(CustomFormField field, CustomFormFieldModel model, bool continueEditing)
    {
        if (!await IsValidAsync(model))
            return View(ViewPath("FieldEdit"), await _customFormAdminModelFactory.PrepareCustomFormFieldModelAsync(model, field.Id > 0 ? field : null, true));

        var isNew = field.Id == 0;
        var formId = field.CustomFormId;
        field = model.ToEntity(field);
        field.CustomFormId = formId;
        field.ControlTypeId = model.ControlTypeId;

        //the condition is the selected value of another field of the form
        var condition = model.ConditionModel;
        var conditionField = condition.EnableCondition ? await _customFormService.GetFieldByIdAsync(condition.SelectedFieldId) : null;
        var conditionValueId = condition.ConditionFields.FirstOrDefault(f => f.Id == conditionField?.Id)?.SelectedValueId;
        field.ConditionAttributeXml = string.IsNullOrEmpty(conditionValueId) ? null : await _customFormFieldParser.AddFieldAsync(null, conditionField, conditionValueId);

        if (isNew)
            await _customFormService.InsertFieldAsync(field);
        else
            await _customFormService.UpdateFieldAsync(field);

        await SaveLocalesAsync(field, model.Locales);
        await LogAsync(isNew ? ActivityLogTypeCustom.AddField : ActivityLogTypeCustom.EditField, field, field.Name);

        return continueEditing ? RedirectToAction(nameof(FieldEdit), new { id = field.Id }) : RedirectToAction(nameof(Edit), new { id = formId });
    }

    private async Task<IActionResult> SaveFieldValueAsync(CustomFormFieldValue value, CustomFormFieldValueModel model, CustomFormField field)
    {
        if (!await IsValidAsync(model))
            return View(ViewPath("FieldValueEdit"), await _customFormAdminModelFactory.PrepareCustomFormFieldValueModelAsync(model, value.Id > 0 ? value : null, field, true));

        var isNew = value.Id == 0;
        value = model.ToEntity(value);
        value.CustomFormFieldId = field.Id;
        if (isNew)
            await _customFormService.InsertFieldValueAsync(value);
        else
            await _customFormService.UpdateFieldValueAsync(value);

        await SaveLocalesAsync(value, model.Locales);
        await LogAsync(isNew ? ActivityLogTypeCustom.AddFieldValue : ActivityLogTypeCustom.EditFieldValue, value, value.Name);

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
        placement.StoreIds = string.Join(",", model.SelectedStoreIds);
        placement.CustomerRoleIds = string.Join(",", model.SelectedCustomerRoleIds);
        if (isNew)
            await _customFormService.InsertPlacementAsync(placement);
        else
            await _customFormService.UpdatePlacementAsync(placement);

        //topics are kept as placement items
        var topicItems = await _customFormService.GetPlacementItemsAsync(placement.Id, CustomFormPlacementItemType.Topic);
        foreach (var item in topicItems.Where(item => !model.SelectedTopicIds.Contains(item.EntityId)))
            await _customFormService.DeletePlacementItemAsync(item);
        foreach (var topicId in model.SelectedTopicIds.Except(topicItems.Select(item => item.EntityId)))
            await _customFormService.InsertPlacementItemAsync(new CustomFormPlacementItem { CustomFormPlacementId = placement.Id, EntityType = CustomFormPlacementItemType.Topic, EntityId = topicId });

        await LogAsync(isNew ? ActivityLogTypeCustom.AddPlacement : ActivityLogTypeCustom.EditPlacement, placement, placement.WidgetZone);

        return continueEditing ? RedirectToAction(nameof(PlacementEdit), new { id = placement.Id }) : RedirectToAction(nameof(Edit), new { id = form.Id });
    }

    #endregion

    #region Forms

    public async Task<IActionResult> List() =>
        View(ViewPath("List"), await _customFormAdminModelFactory.PrepareCustomFormSearchModelAsync(new CustomFormSearchModel()));

    [HttpPost]
    public async Task<IActionResult> List(CustomFormSearchModel searchModel) =>
        Json(await _customFormAdminModelFactory.PrepareCustomFormListModelAsync(searchModel));

    public async Task<IActionResult> Create() =>
        View(ViewPath("Edit"), await _customFormAdminModelFactory.PrepareCustomFormModelAsync(new CustomFormModel(), null));

    [HttpPost, ParameterBasedOnFormName("save-continue", "continueEditing")]
    public async Task<IActionResult> Create(CustomFormModel model, bool continueEditing) =>
        await SaveFormAsync(new CustomForm { CreatedOnUtc = DateTime.UtcNow }, model, continueEditing);

    public async Task<IActionResult> Edit(int id) =>
        await _customFormService.GetFormByIdAsync(id) is { } form
            ? View(ViewPath("Edit"), await _customFormAdminModelFactory.PrepareCustomFormModelAsync(null, form))
            : RedirectToAction(nameof(List));

    [HttpPost, ParameterBasedOnFormName("save-continue", "continueEditing")]
    public async Task<IActionResult> Edit(CustomFormModel model, bool continueEditing) =>
        await _customFormService.GetFormByIdAsync(model.Id) is { } form
            ? await SaveFormAsync(form, model, continueEditing)
            : RedirectToAction(nameof(List));

    [HttpPost]
    public async Task<IActionResult> Delete(int id)
    {
        if (await _customFormService.GetFormByIdAsync(id) is { } form)
        {
            await _customFormService.DeleteFormAsync(form);
            await LogAsync(ActivityLogTypeCustom.DeleteForm, form, form.Name);
        }

        return RedirectToAction(nameof(List));
    }

    #endregion

    #region Fields

    [HttpPost]
    public async Task<IActionResult> FieldList(CustomFormFieldSearchModel searchModel) =>
        Json(await _customFormAdminModelFactory.PrepareCustomFormFieldListModelAsync(searchModel));

    public async Task<IActionResult> FieldCreate(int formId) =>
        await _customFormService.GetFormByIdAsync(formId) is { } form
            ? View(ViewPath("FieldEdit"), await _customFormAdminModelFactory.PrepareCustomFormFieldModelAsync(new CustomFormFieldModel { CustomFormId = form.Id }, null))
            : RedirectToAction(nameof(List));

    [HttpPost, ParameterBasedOnFormName("save-continue", "continueEditing")]
    public async Task<IActionResult> FieldCreate(CustomFormFieldModel model, bool continueEditing) =>
        await _customFormService.GetFormByIdAsync(model.CustomFormId) is { } form
            ? await SaveFieldAsync(new CustomFormField { CustomFormId = form.Id }, model, continueEditing)
            : RedirectToAction(nameof(List));

    public async Task<IActionResult> FieldEdit(int id) =>
        await _customFormService.GetFieldByIdAsync(id) is { } field
            ? View(ViewPath("FieldEdit"), await _customFormAdminModelFactory.PrepareCustomFormFieldModelAsync(null, field))
            : RedirectToAction(nameof(List));

    [HttpPost, ParameterBasedOnFormName("save-continue", "continueEditing")]
    public async Task<IActionResult> FieldEdit(CustomFormFieldModel model, bool continueEditing) =>
        await _customFormService.GetFieldByIdAsync(model.Id) is { } field
            ? await SaveFieldAsync(field, model, continueEditing)
            : RedirectToAction(nameof(List));

    [HttpPost]
    public async Task<IActionResult> FieldDelete(int id)
    {
        if (await _customFormService.GetFieldByIdAsync(id) is not { } field)
            return RedirectToAction(nameof(List));

        await _customFormService.DeleteFieldAsync(field);
        await LogAsync(ActivityLogTypeCustom.DeleteField, field, field.Name);

        return RedirectToAction(nameof(Edit), new { id = field.CustomFormId });
    }

    #endregion

    #region Field values

    [HttpPost]
    public async Task<IActionResult> FieldValueList(CustomFormFieldValueSearchModel searchModel) =>
        Json(await _customFormAdminModelFactory.PrepareCustomFormFieldValueListModelAsync(searchModel));

    public async Task<IActionResult> FieldValueCreate(int fieldId) =>
        await _customFormService.GetFieldByIdAsync(fieldId) is { } field
            ? View(ViewPath("FieldValueEdit"), await _customFormAdminModelFactory.PrepareCustomFormFieldValueModelAsync(new CustomFormFieldValueModel(), null, field))
            : RedirectToAction(nameof(List));

    [HttpPost]
    public async Task<IActionResult> FieldValueCreate(CustomFormFieldValueModel model) =>
        await _customFormService.GetFieldByIdAsync(model.CustomFormFieldId) is { } field
            ? await SaveFieldValueAsync(new CustomFormFieldValue(), model, field)
            : RedirectToAction(nameof(List));

    public async Task<IActionResult> FieldValueEdit(int id) =>
        await _customFormService.GetFieldValueByIdAsync(id) is { } value
            ? View(ViewPath("FieldValueEdit"), await _customFormAdminModelFactory.PrepareCustomFormFieldValueModelAsync(null, value,
                await _customFormService.GetFieldByIdAsync(value.CustomFormFieldId)))
            : RedirectToAction(nameof(List));

    [HttpPost]
    public async Task<IActionResult> FieldValueEdit(CustomFormFieldValueModel model) =>
        await _customFormService.GetFieldValueByIdAsync(model.Id) is { } value
            ? await SaveFieldValueAsync(value, model, await _customFormService.GetFieldByIdAsync(value.CustomFormFieldId))
            : RedirectToAction(nameof(List));

    [HttpPost]
    public async Task<IActionResult> FieldValueDelete(int id)
    {
        if (await _customFormService.GetFieldValueByIdAsync(id) is not { } value)
            return RedirectToAction(nameof(List));

        await _customFormService.DeleteFieldValueAsync(value);
        await LogAsync(ActivityLogTypeCustom.DeleteFieldValue, value, value.Name);

        return RedirectToAction(nameof(FieldEdit), new { id = value.CustomFormFieldId });
    }

    #endregion

    #region Placements

    [HttpPost]
    public async Task<IActionResult> PlacementList(CustomFormPlacementSearchModel searchModel) =>
        Json(await _customFormAdminModelFactory.PrepareCustomFormPlacementListModelAsync(searchModel));

    public async Task<IActionResult> PlacementCreate(int formId) =>
        await _customFormService.GetFormByIdAsync(formId) is { } form
            ? View(ViewPath("PlacementEdit"), await _customFormAdminModelFactory.PrepareCustomFormPlacementModelAsync(new CustomFormPlacementModel(), null, form))
            : RedirectToAction(nameof(List));

    [HttpPost, ParameterBasedOnFormName("save-continue", "continueEditing")]
    public async Task<IActionResult> PlacementCreate(CustomFormPlacementModel model, bool continueEditing) =>
        await _customFormService.GetFormByIdAsync(model.CustomFormId) is { } form
            ? await SavePlacementAsync(new CustomFormPlacement { CreatedOnUtc = DateTime.UtcNow }, model, form, continueEditing)
            : RedirectToAction(nameof(List));

    public async Task<IActionResult> PlacementEdit(int id) =>
        await _customFormService.GetPlacementByIdAsync(id) is { } placement
            ? View(ViewPath("PlacementEdit"), await _customFormAdminModelFactory.PrepareCustomFormPlacementModelAsync(null, placement,
                await _customFormService.GetFormByIdAsync(placement.CustomFormId)))
            : RedirectToAction(nameof(List));

    [HttpPost, ParameterBasedOnFormName("save-continue", "continueEditing")]
    public async Task<IActionResult> PlacementEdit(CustomFormPlacementModel model, bool continueEditing) =>
        await _customFormService.GetPlacementByIdAsync(model.Id) is { } placement
            ? await SavePlacementAsync(placement, model, await _customFormService.GetFormByIdAsync(placement.CustomFormId), continueEditing)
            : RedirectToAction(nameof(List));

    [HttpPost]
    public async Task<IActionResult> PlacementDelete(int id)
    {
        if (await _customFormService.GetPlacementByIdAsync(id) is not { } placement)
            return RedirectToAction(nameof(List));

        await _customFormService.DeletePlacementAsync(placement);
        await LogAsync(ActivityLogTypeCustom.DeletePlacement, placement, placement.WidgetZone);

        return RedirectToAction(nameof(Edit), new { id = placement.CustomFormId });
    }

    [HttpPost]
    public async Task<IActionResult> PlacementItemList(CustomFormPlacementItemSearchModel searchModel) =>
        Json(await _customFormAdminModelFactory.PrepareCustomFormPlacementItemListModelAsync(searchModel));

    [HttpPost]
    public async Task<IActionResult> PlacementItemAdd(int placementId, int entityTypeId, int entityId)
    {
        if (await _customFormService.GetPlacementByIdAsync(placementId) is not { } placement)
            return RedirectToAction(nameof(List));

        var entityType = (CustomFormPlacementItemType)entityTypeId;
        if (entityId > 0 && Enum.IsDefined(entityType) && !(await _customFormService.GetPlacementItemsAsync(placementId, entityType)).Any(item => item.EntityId == entityId))
        {
            await _customFormService.InsertPlacementItemAsync(new CustomFormPlacementItem { CustomFormPlacementId = placementId, EntityType = entityType, EntityId = entityId });
            await LogAsync(ActivityLogTypeCustom.EditPlacement, placement, placement.WidgetZone);
        }

        return RedirectToAction(nameof(PlacementEdit), new { id = placementId });
    }

    [HttpPost]
    public async Task<IActionResult> PlacementItemDelete(int id)
    {
        var item = await _customFormService.GetPlacementItemByIdAsync(id);
        if (await _customFormService.GetPlacementByIdAsync(item?.CustomFormPlacementId ?? 0) is not { } placement)
            return RedirectToAction(nameof(List));

        await _customFormService.DeletePlacementItemAsync(item);
        await LogAsync(ActivityLogTypeCustom.EditPlacement, placement, placement.WidgetZone);

        return RedirectToAction(nameof(PlacementEdit), new { id = placement.Id });
    }

    #endregion
}
