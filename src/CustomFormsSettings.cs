/*
 * Holds the plugin's options as a nopCommerce ISettings class, each property given its default by
 * an initializer, with the picture size and version taken from shared constants.
 */
using Nop.Core.Configuration;

namespace MelveVo.Plugin.Misc.CustomForms;

public class CustomFormsSettings : ISettings
{
    public bool Enabled { get; set; } = true;
    public int ImageSquaresPictureSize { get; set; } = CustomFormsDefaults.DefaultImageSquaresPictureSize;
    public bool ShowMySubmissionsInAccount { get; set; } = true;

    public bool HoneypotEnabled { get; set; } = true;

    public int MaxSubmissionsPerIpPerHour { get; set; } = 5;

    public int MaxUploadsPerIpPerHour { get; set; } = 10;

    public string SerialNumber { get; set; } = string.Empty;
    /// <summary>
    /// Starts at PluginInfo.ReleaseVersion rather than a literal.
    /// </summary>
    public int Version { get; set; } = PluginInfo.ReleaseVersion;

    public bool showDebugInfo { get; set; } = false;
}
