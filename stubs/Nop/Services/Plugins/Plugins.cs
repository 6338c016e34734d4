// Stand-in for the host's plug-in contracts: the descriptor read from plugin.json and the base class with the lifecycle the host calls.
namespace Nop.Services.Plugins
{
    public class PluginDescriptor
    {
        public string SystemName { get; set; }
        public string FriendlyName { get; set; }
        public string Version { get; set; }
        public bool Installed { get; set; }
    }

    public interface IPlugin
    {
        PluginDescriptor PluginDescriptor { get; set; }
        string GetConfigurationPageUrl();
        Task InstallAsync();
        Task UninstallAsync();
        Task UpdateAsync(string currentVersion, string targetVersion);
    }

    public interface IMiscPlugin : IPlugin { }

    /// <summary>
    /// The host's PluginDescriptor is read from plugin.json and carries more members, such as
    /// group, author and supported versions; this stub keeps only these four.
    /// </summary>
    public abstract class BasePlugin : IPlugin
    {
        public virtual PluginDescriptor PluginDescriptor { get; set; }
        public virtual string GetConfigurationPageUrl() => null;
        public virtual Task InstallAsync() => Task.CompletedTask;
        public virtual Task UninstallAsync() => Task.CompletedTask;
        public virtual Task UpdateAsync(string currentVersion, string targetVersion) => Task.CompletedTask;
    }
}

namespace Nop.Services.Cms
{
    public interface IWidgetPlugin : Plugins.IPlugin
    {
        Task<IList<string>> GetWidgetZonesAsync();
        Type GetWidgetViewComponent(string widgetZone);
        bool HideInWidgetList { get; }
    }
}
