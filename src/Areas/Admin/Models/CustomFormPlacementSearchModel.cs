using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models;

/// <summary>
/// Represent a custom form placement search model
/// </summary>
public partial record CustomFormPlacementSearchModel : BaseSearchModel
{
    public int CustomFormId { get; set; }
}
