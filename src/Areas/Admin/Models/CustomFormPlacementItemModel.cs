/*
 * Carries one placement item for the admin grid: its placement, entity type id and entity id, with
 * a display name and published flag whose labels come from the named locale resources.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models;

/// <summary>
/// Represent a custom form placement item model
/// </summary>
public partial record CustomFormPlacementItemModel : BaseNopEntityModel
{
    public int CustomFormPlacementId { get; set; }

    public int EntityTypeId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.PlacementItem.Fields.EntityId")]
    public int EntityId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.PlacementItem.Fields.EntityName")]
    public string EntityName { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.PlacementItem.Fields.Published")]
    public bool Published { get; set; }
}
