using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models;

/// <summary>
/// Represent a custom form placement list model
/// </summary>
public partial record CustomFormPlacementListModel : BasePagedListModel<CustomFormPlacementModel>
{
}
