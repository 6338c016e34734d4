using MelveVo.Plugin.Misc.CustomForms.Domain;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models;

/// <summary>
/// CustomFormCondition field
/// </summary>
public partial record CustomFormConditionFieldModel : BaseNopEntityModel
{
    /// <summary>
    /// Default constructor
    /// </summary>
    public CustomFormConditionFieldModel()
    {
        Values = new List<SelectListItem>();
    }

    /// <summary>
    /// Field name
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Field type
    /// </summary>
    public CustomFormFieldControlType ControlType { get; set; }

    /// <summary>
    /// Default values
    /// </summary>
    public IList<SelectListItem> Values { get; set; }

    /// <summary>
    /// Selected field value id
    /// </summary>
    public string SelectedValueId { get; set; }
}
