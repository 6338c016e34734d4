using MelveVo.Plugin.Misc.CustomForms.Components.Widgets;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Menu;

namespace MelveVo.Plugin.Misc.CustomForms.Infrastructure;

/// <summary>
/// Handles the admin menu creation event by adding plugin navigation items
/// </summary>
public class AdminMenuCreatedEventConsumer : IConsumer<AdminMenuCreatedEvent>
{
    private readonly ILocalizationService _localizationService;
    private readonly IPermissionService _permissionService;

    #region Ctor

    /// <summary>
    /// Constructor for AdminMenuCreatedEventConsumer.
    /// </summary>
    /// <param name="localizationService">Localization service for resource lookup.</param>
    /// <param name="permissionService">Permission service for authorization checks.</param>
    public AdminMenuCreatedEventConsumer(
        ILocalizationService localizationService,
        IPermissionService permissionService)
    {
        _localizationService = localizationService;
        _permissionService = permissionService;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Handles the admin menu created event and adds plugin navigation items.
    /// </summary>
    /// <param name="eventMessage">Event message containing the admin menu creation data.</param>
    public async Task HandleEventAsync(AdminMenuCreatedEvent eventMessage)
    {
        if (eventMessage.RootMenuItem == null)
            return;

        //ensure user has appropriate permission before creating submenu
        var canManageSettings = await _permissionService.AuthorizeAsync(StandardPermission.Configuration.MANAGE_SETTINGS);
        if (!canManageSettings && !await _permissionService.AuthorizeAsync(CustomFormsPermissionConfigManager.MANAGE_SUBMISSIONS))
            return;

        var rootNode = eventMessage.RootMenuItem;

        // Find or create the plugin category node
        var companyNode = rootNode.ChildNodes.FirstOrDefault(x => x.SystemName == GlobalDefaults.PluginGroupingName);
        if (companyNode == null)
        {
            companyNode = new AdminMenuItem
            {
                Visible = true,
                SystemName = GlobalDefaults.PluginGroupingName,
                Title = GlobalDefaults.PluginMenuName,
                IconClass = "far fa-dot-circle"
            };

            rootNode.ChildNodes.Add(companyNode);
        }

        // Create the "Custom Form" node
        var pluginMenuItem = new AdminMenuItem
        {
            Title = await _localizationService.GetResourceAsync("Plugins.Melvevo.Misc.CustomForms.Admin.Title"),
            Visible = true,
            SystemName = "ZENDATRA-Custom-Form",
            IconClass = "fab fa-wpforms"
        };

        // Add to category and sort by title
        companyNode.ChildNodes.Add(pluginMenuItem);
        companyNode.ChildNodes = [.. companyNode.ChildNodes.OrderBy(p => p.Title)];

        pluginMenuItem.ChildNodes.Add(new AdminMenuItem
        {
            Title = await _localizationService.GetResourceAsync("Plugins.Melvevo.Misc.CustomForms.Admin.Submissions"),
            Url = "admin/custom-form-submission/list",
            Visible = true,
            SystemName = "ZENDATRA-CustomForm-Submissions",
            IconClass = "fas fa-list-alt"
        });

        //the remaining items require the settings permission
        if (!canManageSettings)
            return;

        pluginMenuItem.ChildNodes.Add(new AdminMenuItem
        {
            Title = await _localizationService.GetResourceAsync("Plugins.Melvevo.Misc.CustomForms.Admin.CustomForms"),
            Url = "admin/custom-form/list",
            Visible = true,
            SystemName = "ZENDATRA-CustomForm-Forms",
            IconClass = "fas fa-list-alt"
        });

        pluginMenuItem.ChildNodes.Add(new AdminMenuItem
        {
            Title = await _localizationService.GetResourceAsync("Plugins.Melvevo.Misc.CustomForms.Admin.Settings"),
            Url = "admin/custom-form/settings",
            Visible = true,
            SystemName = "ZENDATRA-CustomForm-Settings",
            IconClass = "fas fa-list-alt"
        });
    }

    #endregion
}
