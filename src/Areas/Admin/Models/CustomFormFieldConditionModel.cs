/*
 * Holds the admin edit state for a form field's display condition: a switch turning the condition
 * on, the id of the field it depends on, and a list of condition field models.
 */
using System.Collections.Generic;
using Nop.Web.Framework;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models;

/// <summary>
/// Custom form field condition model
/// </summary>
public record CustomFormFieldConditionModel : BaseNopModel
{
    public CustomFormFieldConditionModel()
    {
        // Starts as an empty list rather than null, so code reading a freshly constructed model
        // can enumerate it directly.
        ConditionFields = [];
    }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Condition.EnableCondition")]
    public bool EnableCondition { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Condition.SelectedField")]
    public int SelectedFieldId { get; set; }
    public IList<CustomFormConditionFieldModel> ConditionFields { get; set; }
}
