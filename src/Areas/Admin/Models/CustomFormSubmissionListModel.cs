using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models;

/// <summary>
/// Represents a custom form submission list model
/// </summary>
public record CustomFormSubmissionListModel : BasePagedListModel<CustomFormSubmissionModel>;
