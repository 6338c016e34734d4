using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models;

/// <summary>
/// Represent a custom form field search model
/// </summary>
public partial record CustomFormFieldSearchModel : BaseSearchModel
{
    /// <summary>
    /// Gets or sets the custom form identifier
    /// </summary>
    public int CustomFormId { get; set; }
}
