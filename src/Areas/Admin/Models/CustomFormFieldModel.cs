/*
 * Carries the data an admin edit screen binds for one custom form field: the control type,
 * validation limits, default and hint text, and per-language copies of its text values. The
 * constructor creates the nested locale list, condition model and value search model, so a freshly
 * constructed instance has none of these as null. Display labels come from localization resource
 * keys through NopResourceDisplayName, and the nullable integers use the Int32Nullable editor
 * template, so an empty input can bind to null. CustomFormFieldLocalizedModel holds one language's
 * Name, DefaultValue, Placeholder and HintText, keyed by LanguageId.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Nop.Web.Framework;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models;

/// <summary>
/// Custom form field model
/// </summary>
public partial record CustomFormFieldModel : BaseNopEntityModel, ILocalizedModel<CustomFormFieldLocalizedModel>
{
    #region Ctor

    public CustomFormFieldModel()
    {
        Locales = [];
        ConditionModel = new();
        CustomFormFieldValueSearchModel = new();
    }

    #endregion

    #region Properties

    public string FormName { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.ControlType")]
    public int ControlTypeId { get; set; }
    /// <summary>
    /// Uses the same resource key as ControlTypeId, so the numeric id and its readable name show
    /// the same label.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.ControlType")]
    public string ControlTypeName { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.ValidationMinLength")]
    [UIHint("Int32Nullable")]
    public int? ValidationMinLength { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.ValidationMaxLength")]
    [UIHint("Int32Nullable")]
    public int? ValidationMaxLength { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.ValidationFileAllowedExtensions")]
    public string ValidationFileAllowedExtensions { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.ValidationFileMaximumSize")]
    [UIHint("Int32Nullable")]
    public int? ValidationFileMaximumSize { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.DefaultValue")]
    public string DefaultValue { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.HintText")]
    public string HintText { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.ValidationType")]
    public int ValidationTypeId { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.QueryStringKey")]
    public string QueryStringKey { get; set; }
    public IList<CustomFormFieldLocalizedModel> Locales { get; set; }
    public bool ConditionAllowed { get; set; }
    public CustomFormFieldConditionModel ConditionModel { get; set; }
    public CustomFormFieldValueSearchModel CustomFormFieldValueSearchModel { get; set; }

    #endregion
}

/// <summary>
/// Custom form field localized model
/// </summary>
public class CustomFormFieldLocalizedModel : ILocalizedLocaleModel
{
    /// <summary>
    /// Identifies the language whose text this entry carries.
    /// </summary>
    public int LanguageId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.Name")]
    public string Name { get; set; }
    /// <summary>
    /// DefaultValue and HintText reuse the resource keys of the same-named properties on
    /// CustomFormFieldModel, so the main editor and the per-language editors show the same labels.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.DefaultValue")]
    public string DefaultValue { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.Placeholder")]
    public string Placeholder { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.HintText")]
    public string HintText { get; set; }
}
