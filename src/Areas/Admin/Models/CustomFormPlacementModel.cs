/*
 * Holds the admin editor's state for one placement of a custom form: which widget zone it appears
 * in, display flags, store, customer role and topic selections with their option lists, a UTC date
 * window, category and manufacturer targeting, and three item search models. The constructor fills
 * every list and search model, so views and model binding start from empty collections rather than
 * null. The zone dropdown may post a sentinel value instead of a real zone, and
 * GetEffectiveWidgetZone turns that choice into the zone name to store or use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models;

/// <summary>
/// Represents the custom form placement model.
/// </summary>
public record CustomFormPlacementModel : BaseNopEntityModel
{
    /// <summary>
    /// Sentinel the zone dropdown can carry. When WidgetZone equals it exactly, the zone is read
    /// from CustomWidgetZone, so a real zone with this exact name would be treated as the custom
    /// choice.
    /// </summary>
    public const string CustomZoneValue = "__custom__";

    #region Ctor

    /// <summary>
    /// Starts every selection list, option list and search model empty, so a new placement or a
    /// post that omits those fields still yields non-null collections.
    /// </summary>
    public CustomFormPlacementModel()
    {
        AvailableWidgetZones = [];
        SelectedStoreIds = [];
        AvailableStores = [];
        SelectedCustomerRoleIds = [];
        AvailableCustomerRoles = [];
        SelectedTopicIds = [];
        AvailableTopics = [];
        ProductSearchModel = new CustomFormPlacementItemSearchModel();
        CategorySearchModel = new CustomFormPlacementItemSearchModel();
        ManufacturerSearchModel = new CustomFormPlacementItemSearchModel();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the custom form identifier.
    /// </summary>
    public int CustomFormId { get; set; }

    /// <summary>
    /// Gets or sets the form name.
    /// </summary>
    public string? FormName { get; set; }

    /// <summary>
    /// Gets or sets the widget zone; may be <see cref="CustomZoneValue"/> when a custom widget zone is used.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Placement.Fields.WidgetZone")]
    public string? WidgetZone { get; set; }

    /// <summary>
    /// Gets or sets the available widget zones.
    /// </summary>
    public IList<SelectListItem> AvailableWidgetZones { get; set; }

    /// <summary>
    /// Gets or sets the custom widget zone identifier when <see cref="WidgetZone"/> equals <see cref="CustomZoneValue"/>.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Placement.Fields.CustomWidgetZone")]
    public string? CustomWidgetZone { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the placement is published.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Placement.Fields.Published")]
    public bool Published { get; set; }

    /// <summary>
    /// Gets or sets the display order.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Placement.Fields.DisplayOrder")]
    public int DisplayOrder { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Placement.Fields.ShowTitle")]
    public bool ShowTitle { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Placement.Fields.ShowDescription")]
    public bool ShowDescription { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Placement.Fields.AdminComment")]
    public string? AdminComment { get; set; }

    /// <summary>
    /// Ids chosen in the store multi-select; AvailableStores supplies the options it picks from.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Placement.Fields.SelectedStoreIds")]
    [UIHint("MultiSelect")]
    public IList<int> SelectedStoreIds { get; set; }

    public IList<SelectListItem> AvailableStores { get; set; }

    /// <summary>
    /// Ids chosen in the customer role multi-select, paired with AvailableCustomerRoles as its
    /// options.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Placement.Fields.SelectedCustomerRoleIds")]
    [UIHint("MultiSelect")]
    public IList<int> SelectedCustomerRoleIds { get; set; }

    public IList<SelectListItem> AvailableCustomerRoles { get; set; }

    /// <summary>
    /// Both ends of the date window are nullable, so either can be left empty in the editor.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Placement.Fields.StartDateUtc")]
    [UIHint("DateTimeNullable")]
    public DateTime? StartDateUtc { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Placement.Fields.EndDateUtc")]
    [UIHint("DateTimeNullable")]
    public DateTime? EndDateUtc { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Placement.Fields.ShowOnHomePage")]
    public bool ShowOnHomePage { get; set; }

    /// <summary>
    /// Ids chosen in the topic multi-select, paired with AvailableTopics as its options.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Placement.Fields.SelectedTopicIds")]
    [UIHint("MultiSelect")]
    public IList<int> SelectedTopicIds { get; set; }

    public IList<SelectListItem> AvailableTopics { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Placement.Fields.ApplyToCategoryPages")]
    public bool ApplyToCategoryPages { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Placement.Fields.ApplyToProductsOfCategories")]
    public bool ApplyToProductsOfCategories { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Placement.Fields.IncludeSubcategories")]
    public bool IncludeSubcategories { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Placement.Fields.ApplyToManufacturerPages")]
    public bool ApplyToManufacturerPages { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Placement.Fields.ApplyToProductsOfManufacturers")]
    public bool ApplyToProductsOfManufacturers { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Placement.Fields.RulesSummary")]
    public string? RulesSummary { get; set; }

    /// <summary>
    /// Each search model is a separate instance from the constructor, so the product, category and
    /// manufacturer grids keep their own search state.
    /// </summary>
    public CustomFormPlacementItemSearchModel ProductSearchModel { get; set; }
    public CustomFormPlacementItemSearchModel CategorySearchModel { get; set; }
    public CustomFormPlacementItemSearchModel ManufacturerSearchModel { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// Gets the effective widget zone name (predefined value or custom).
    /// </summary>
    public string? GetEffectiveWidgetZone()
    {
        // The comparison is ordinal and case-sensitive. For example, WidgetZone "__custom__" with
        // CustomWidgetZone " my_zone " takes the custom text. WidgetZone "home_page_top" is used
        // as is, and CustomWidgetZone is ignored.
        var zone = WidgetZone == CustomZoneValue ? CustomWidgetZone : WidgetZone;
        // Null passes through when the chosen source is null, for example when the custom option
        // is picked but no custom name is given. Whitespace-only input becomes an empty string,
        // not null, so callers that need a usable zone must reject both.
        return zone?.Trim();
    }

    #endregion
}
