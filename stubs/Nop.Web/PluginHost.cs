// Stand-in for the host's plug-in manager: reads src/plugin.json, loads the assembly, installs, uninstalls and updates the plug-in.
using System.Reflection;
using System.Text.Json;
using Nop.Core.Configuration;
using Nop.Core.Domain.Cms;
using Nop.Data.Migrations;
using Nop.Services.Cms;
using Nop.Services.Configuration;
using Nop.Services.Plugins;
using Nop.Services.Security;

namespace Nop.Web;

public class HostPluginSettings : ISettings { public string InstalledVersion { get; set; } }

public class PluginHost
{
    public PluginHost(string contentRoot, string folder)
    {
        Folder = Path.GetFullPath(folder ?? Path.Combine(FindRoot(contentRoot) ?? FindRoot(AppContext.BaseDirectory)
            ?? throw new DirectoryNotFoundException("CustomForms.sln not found above " + contentRoot), "src"));
        var json = JsonDocument.Parse(File.ReadAllText(Path.Combine(Folder, "plugin.json"))).RootElement;
        Descriptor = json.Deserialize<PluginDescriptor>();
        Assembly = Assembly.Load(Path.GetFileNameWithoutExtension(json.GetProperty("FileName").GetString()));
        PluginType = Assembly.GetTypes().First(t => typeof(IPlugin).IsAssignableFrom(t) && !t.IsAbstract);
    }

    static string FindRoot(string dir)
    {
        for (var d = new DirectoryInfo(dir); d != null; d = d.Parent)
            if (File.Exists(Path.Combine(d.FullName, "CustomForms.sln")))
                return d.FullName;
        return null;
    }

    public string Folder { get; }
    public string UrlPath => "/Plugins/" + Descriptor.SystemName;
    public PluginDescriptor Descriptor { get; }
    public Assembly Assembly { get; }
    public Type PluginType { get; }

    public IEnumerable<T> Instances<T>() => Assembly.GetTypes()
        .Where(t => typeof(T).IsAssignableFrom(t) && t is { IsClass: true, IsAbstract: false }).Select(t => (T)Activator.CreateInstance(t));

    public async Task<string> InstalledVersionAsync(IServiceProvider sp) =>
        (await sp.GetRequiredService<ISettingService>().LoadSettingAsync<HostPluginSettings>()).InstalledVersion;

    /// <summary>
    /// The installed version is kept in a setting here, not in the plug-in list file that
    /// nopCommerce keeps under App_Data.
    /// </summary>
    Task SetVersionAsync(IServiceProvider sp, string version) =>
        sp.GetRequiredService<ISettingService>().SaveSettingAsync(new HostPluginSettings { InstalledVersion = version });

    public async Task<IPlugin> GetAsync(IServiceProvider sp)
    {
        var plugin = (IPlugin)ActivatorUtilities.CreateInstance(sp, PluginType);
        Descriptor.Installed = !string.IsNullOrEmpty(await InstalledVersionAsync(sp));
        plugin.PluginDescriptor = Descriptor;
        return plugin;
    }

    public async Task<IWidgetPlugin> ActiveWidgetAsync(IServiceProvider sp) =>
        !string.IsNullOrEmpty(await InstalledVersionAsync(sp))
        && (await sp.GetRequiredService<ISettingService>().LoadSettingAsync<WidgetSettings>()).ActiveWidgetSystemNames.Contains(Descriptor.SystemName)
            ? await GetAsync(sp) as IWidgetPlugin : null;

    /// <summary>
    /// Installs at once within the request, whereas nopCommerce records the install and runs it at
    /// the next application start.
    /// </summary>
    public async Task InstallAsync(IServiceProvider sp)
    {
        sp.GetRequiredService<IMigrationManager>().ApplyUpMigrations(Assembly);
        foreach (var config in Instances<IPermissionConfigManager>())
            await sp.GetRequiredService<IPermissionService>().InstallPermissionsAsync(config);
        await (await GetAsync(sp)).InstallAsync();
        await SetVersionAsync(sp, Descriptor.Version);
    }

    public async Task UninstallAsync(IServiceProvider sp)
    {
        await (await GetAsync(sp)).UninstallAsync();
        sp.GetRequiredService<IMigrationManager>().ApplyDownMigrations(Assembly);
        await SetVersionAsync(sp, null);
    }

    public async Task UpdateAsync(IServiceProvider sp)
    {
        await (await GetAsync(sp)).UpdateAsync(await InstalledVersionAsync(sp), Descriptor.Version);
        await SetVersionAsync(sp, Descriptor.Version);
    }
}
