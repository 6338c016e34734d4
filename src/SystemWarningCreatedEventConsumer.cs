using System.Threading.Tasks;
using Nop.Services.Events;
using Nop.Web.Areas.Admin.Models.Common;
 
namespace MelveVo.Plugin.Misc.CustomForms;
 
/// <summary>
/// Adds the plugin's licence message, if any, to the admin system warnings.
/// </summary>
public class SystemWarningCreatedEventConsumer : IConsumer<SystemWarningCreatedEvent>
{
    private readonly TestDataPlugin _plugin;
 
    public SystemWarningCreatedEventConsumer(TestDataPlugin plugin)
    {
        _plugin = plugin;
    }
 
    public async Task HandleEventAsync(SystemWarningCreatedEvent eventMessage)
    {
        var warning = await _plugin.GetMessageAboutLicenceAsync();
        if (string.IsNullOrEmpty(warning))
            return;
 
        eventMessage.SystemWarnings.Add(new SystemWarningModel
        {
            Level = SystemWarningLevel.Warning,
            Text = $"{PluginInfo.SystemName} — {warning}", // prepend plugin name for context
            DontEncode = true
        });
    }
}
