using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models;

/// <summary>
/// Represent a custom form field list model
/// </summary>
public partial record CustomFormFieldListModel : BasePagedListModel<CustomFormFieldModel>
{
}
