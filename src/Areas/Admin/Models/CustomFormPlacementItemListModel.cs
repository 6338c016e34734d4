using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models;

/// <summary>
/// Represent a custom form placement item list model
/// </summary>
public partial record CustomFormPlacementItemListModel : BasePagedListModel<CustomFormPlacementItemModel>
{
}
