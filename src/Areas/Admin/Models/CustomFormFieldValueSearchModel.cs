using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models;

/// <summary>
/// Represent a custom form field value search model model
/// </summary>
public partial record CustomFormFieldValueSearchModel : BaseSearchModel
{
    /// <summary>
    /// Gets or sets the filed identifier
    /// </summary>
    public int CustomFormFieldId { get; set; }
}
