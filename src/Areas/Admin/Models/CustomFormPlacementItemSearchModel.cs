using MelveVo.Plugin.Misc.CustomForms.Domain;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models;

/// <summary>
/// Represent a custom form placement item search model
/// </summary>
public partial record CustomFormPlacementItemSearchModel : BaseSearchModel
{
    public int CustomFormPlacementId { get; set; }

    public int EntityTypeId { get; set; }

    public CustomFormPlacementItemType EntityType => (CustomFormPlacementItemType)EntityTypeId;
}
