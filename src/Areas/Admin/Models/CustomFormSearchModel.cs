/*
 * Search criteria for listing custom forms; adds nothing to BaseSearchModel.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models
{
    public record CustomFormSearchModel : BaseSearchModel
    {
    }
}
