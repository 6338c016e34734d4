/*
 * Declares how the admin view models for forms, fields, field values, placements and placement
 * items are built. Each entity gets a search model, a list model built from that search for the
 * grids, and an edit model.
 */
using MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models;
using MelveVo.Plugin.Misc.CustomForms.Domain;

namespace MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Factories;

/// <summary>
/// Represents the custom form model factory
/// </summary>
public interface ICustomFormAdminModelFactory
{
    Task<CustomFormSearchModel> PrepareCustomFormSearchModelAsync(CustomFormSearchModel searchModel);

    Task<CustomFormListModel> PrepareCustomFormListModelAsync(CustomFormSearchModel searchModel);

    /// <summary>
    /// The controller passes a new model with a null entity on create and a null model with the
    /// entity on edit. After failed validation it passes the posted model, the entity or null, and
    /// excludeProperties true.
    /// </summary>
    Task<CustomFormModel> PrepareCustomFormModelAsync(CustomFormModel model, CustomForm form, bool excludeProperties = false);

    Task<CustomFormFieldListModel> PrepareCustomFormFieldListModelAsync(CustomFormFieldSearchModel searchModel);

    Task<CustomFormFieldModel> PrepareCustomFormFieldModelAsync(CustomFormFieldModel model, CustomFormField field, bool excludeProperties = false);

    Task<CustomFormFieldValueListModel> PrepareCustomFormFieldValueListModelAsync(CustomFormFieldValueSearchModel searchModel);

    /// <summary>
    /// Field values and placements also take their parent field or form, which may be needed when
    /// the value or placement itself is null on create.
    /// </summary>
    Task<CustomFormFieldValueModel> PrepareCustomFormFieldValueModelAsync(CustomFormFieldValueModel model, CustomFormFieldValue value, CustomFormField field, bool excludeProperties = false);

    Task<CustomFormPlacementListModel> PrepareCustomFormPlacementListModelAsync(CustomFormPlacementSearchModel searchModel);

    Task<CustomFormPlacementModel> PrepareCustomFormPlacementModelAsync(CustomFormPlacementModel model, CustomFormPlacement placement, CustomForm form, bool excludeProperties = false);

    Task<CustomFormPlacementItemListModel> PrepareCustomFormPlacementItemListModelAsync(CustomFormPlacementItemSearchModel searchModel);

    Task<string> PrepareRulesSummaryAsync(CustomFormPlacement placement);
}
