/*
 * Holds the constant grouping and menu names used by the plug-in's widgets.
 */
namespace MelveVo.Plugin.Misc.CustomForms.Components.Widgets;

public static class GlobalDefaults
{
    public const string PluginGroupingName = "MelveVo.Plugins";
    public const string PluginMenuName = "MelveVo";
}
