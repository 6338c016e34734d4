/*
 * Exposes the plug-in's name and folder strings, fetched from StringVault.Get on every property
 * read, along with fixed release values.
 */
using System;

namespace MelveVo.Plugin.Misc.CustomForms;

public static class PluginInfo
{
    public static string SystemName => StringVault.Get("", 58591);
    public static string SystemName2 => StringVault.Get("", 62282);
    public static string SystemName2All => StringVault.Get("", 58600);
    public static string SystemName3 => StringVault.Get("", 58845);
    public static string Folder => StringVault.Get("", 61615);

    public const int ReleaseVersion = 100;
    public static DateTime NopCommerceReleaseDate => new DateTime(2026, 10, 27);
}
