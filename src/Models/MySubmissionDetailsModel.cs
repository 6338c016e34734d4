/*
 * Holds one submission's form title, status, creation time and prebuilt HTML details, alongside
 * the base model's entity id.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.CustomForms.Models;

public record MySubmissionDetailsModel : BaseNopEntityModel
{
    public string? FormTitle { get; set; }

    public string? Status { get; set; }

    public DateTime CreatedOn { get; set; }

    public string? DetailsHtml { get; set; }
}
