using Nop.Core.Domain.Localization;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.CustomForms;

/// <summary>
/// Installs the plug-in's English strings from its data file (Localization/en.txt, one "key=value" a line)
/// </summary>
public static class InstallLocaleResources
{
    private static Dictionary<string, string> Load()
    {
        using var reader = new StreamReader(typeof(InstallLocaleResources).Assembly
            .GetManifestResourceStream("MelveVo.Plugin.Misc.CustomForms.Localization.en.txt"));

        return reader.ReadToEnd().Split('\n')
            .Select(line => line.Trim().Split('=', 2))
            .Where(pair => pair.Length == 2)
            .DistinctBy(pair => pair[0].Trim(), StringComparer.InvariantCultureIgnoreCase)
            .ToDictionary(pair => pair[0].Trim(), pair => pair[1].Trim());
    }

    /// <summary>
    /// Adds every string and restores the changed ones
    /// </summary>
    public static async Task InstallAsync()
    {
        await EngineContext.Current.Resolve<ILocalizationService>().AddOrUpdateLocaleResourceAsync(Load());
    }

    /// <summary>
    /// Adds the strings that are missing
    /// </summary>
    public static async Task UpdateAsync()
    {
        var existing = EngineContext.Current.Resolve<IRepository<LocaleStringResource>>().Table
            .Select(resource => resource.ResourceName).ToHashSet(StringComparer.InvariantCultureIgnoreCase);

        var missing = Load().Where(resource => !existing.Contains(resource.Key)).ToDictionary();
        if (missing.Any())
            await EngineContext.Current.Resolve<ILocalizationService>().AddOrUpdateLocaleResourceAsync(missing);
    }

    /// <summary>
    /// Removes the strings of the data file and those under the prefix
    /// </summary>
    public static async Task UnInstallAsync(string prefix)
    {
        var names = Load().Keys.ToList();
        await EngineContext.Current.Resolve<IRepository<LocaleStringResource>>()
            .DeleteAsync(resource => names.Contains(resource.ResourceName) || resource.ResourceName.StartsWith(prefix));
    }
}
