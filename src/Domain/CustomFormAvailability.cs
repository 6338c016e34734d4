/*
 * Holds a form id with its optional UTC start and end dates.
 */
namespace MelveVo.Plugin.Misc.CustomForms.Domain;

public class CustomFormAvailability
{
    public int Id { get; set; }
    public DateTime? StartDateUtc { get; set; }
    public DateTime? EndDateUtc { get; set; }
}
