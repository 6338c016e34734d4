namespace MelveVo.Plugin.Misc.CustomForms.Models;

/// <summary>
/// Represents the forms shown in one widget zone
/// </summary>
public record PublicWidgetZoneModel
{
    public string WidgetZone { get; set; }

    public IList<PublicCustomFormModel> Forms { get; set; } = new List<PublicCustomFormModel>();
}
