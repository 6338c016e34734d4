using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models;

/// <summary>
/// Represent a custom form field values list model
/// </summary>
public partial record CustomFormFieldValueListModel : BasePagedListModel<CustomFormFieldValueModel>
{
}
