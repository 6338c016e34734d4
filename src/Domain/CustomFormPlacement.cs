/*
 * Describes where and when a form is shown. Each placement names a widget zone, has an optional
 * date window, and carries flags for the home page and for category and manufacturer pages.
 */
using Nop.Core;

namespace MelveVo.Plugin.Misc.CustomForms.Domain;

public class CustomFormPlacement : BaseEntity
{
    public int CustomFormId { get; set; }

    public string WidgetZone { get; set; }

    public bool Published { get; set; }

    public int DisplayOrder { get; set; }

    public bool ShowTitle { get; set; }

    public bool ShowDescription { get; set; }

    /// <summary>
    /// Store and role ids are each held as one string, unlike the integer lists on
    /// CustomFormPlacementRule.
    /// </summary>
    public string StoreIds { get; set; }

    public string CustomerRoleIds { get; set; }

    /// <summary>
    /// Nullable UTC bounds for this placement, separate from the form's own StartDateUtc and
    /// EndDateUtc.
    /// </summary>
    public DateTime? StartDateUtc { get; set; }

    public DateTime? EndDateUtc { get; set; }

    public bool ShowOnHomePage { get; set; }

    public bool ApplyToCategoryPages { get; set; }

    public bool ApplyToProductsOfCategories { get; set; }

    public bool IncludeSubcategories { get; set; }

    public bool ApplyToManufacturerPages { get; set; }

    public bool ApplyToProductsOfManufacturers { get; set; }

    public string AdminComment { get; set; }

    public DateTime CreatedOnUtc { get; set; }
}
