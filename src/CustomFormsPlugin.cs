/*
 * Exposes custom forms as a widget plugin: the widget zones come from placement rules, which are
 * cached, and every zone renders through the same view component. Install saves default settings
 * and activates the widget, then adds locale resources, message templates and activity log types
 * before the base install runs. Uninstall removes the plugin's uploads, the pictures referenced by
 * field values, URL records, localized properties, store mappings, ACL records, templates, log
 * types, its permission record, settings, widget activation, locale resources and cache entries.
 * Update raises the stored version and re-runs the resource, template and log type installation.
 * Services other than the three injected ones are resolved from EngineContext at the moment they
 * are needed.
 */
using MelveVo.Plugin.Misc.CustomForms.Domain;
using MelveVo.Plugin.Misc.CustomForms.Logger;
using MelveVo.Plugin.Misc.CustomForms.Services;
using MelveVo.Plugin.Misc.CustomForms.Components;
using Nop.Core.Caching;
using Nop.Core.Infrastructure;
using Nop.Core.Domain.Cms;
using Nop.Data;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Stores;
using Nop.Services.Configuration;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Helpers;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.Seo;
using Nop.Services.Security;

namespace MelveVo.Plugin.Misc.CustomForms;

/// <summary>
/// Custom Forms plugin. Renders custom forms in widget zones.
/// </summary>
public class CustomFormsPlugin : BasePlugin, IMiscPlugin, IWidgetPlugin
{
    #region Fields

    private readonly IWebHelper _webHelper;
    private readonly IStaticCacheManager _staticCacheManager;
    /// <summary>
    /// Settings instance injected at construction; GetWidgetZonesAsync reads its Enabled flag on
    /// each call.
    /// </summary>
    private readonly CustomFormsSettings _settings;

    #endregion

    #region Ctor

    public CustomFormsPlugin(
        IWebHelper webHelper,
        IStaticCacheManager staticCacheManager,
        CustomFormsSettings customFormsSettings)
    {
        _webHelper = webHelper;
        _staticCacheManager = staticCacheManager;
        _settings = customFormsSettings;
    }

    #endregion

    #region Methods

    public override string GetConfigurationPageUrl()
    {
        // The store location and the configuration route name are concatenated as they are, with
        // no separator added here.
        return $"{_webHelper.GetStoreLocation()}{CustomFormsDefaults.ConfigurationRouteName}";
    }

    /// <summary>
    /// Widget zones derived from configured placement rules.
    /// </summary>
    public async Task<IList<string>> GetWidgetZonesAsync()
    {
        // A disabled plugin reports no zones, so nothing renders, and neither the cache nor the
        // placement service is touched.
        if (!_settings.Enabled)
            return new List<string>();

        // The placement service is resolved only inside the factory, so the rules are loaded from
        // storage only on a cache miss.
        var cacheKey = _staticCacheManager.PrepareKeyForDefaultCache(CustomFormsDefaults.PlacementRulesCacheKey);
        var rules = await _staticCacheManager.GetAsync(cacheKey, async () =>
            await EngineContext.Current.Resolve<ICustomFormPlacementService>().LoadAllRulesAsync());

        // Blank zones are dropped and duplicates are merged case-insensitively. For example, rules
        // with zones "home_page_top", "Home_Page_Top" and " " yield a single entry.
        return rules.Select(rule => rule.WidgetZone)
            .Where(zone => !string.IsNullOrWhiteSpace(zone))
            .Distinct(StringComparer.InvariantCultureIgnoreCase)
            .ToList();
    }

    public Type GetWidgetViewComponent(string widgetZone)
    {
        // The widgetZone argument is not used; every zone maps to the same component type.
        return typeof(CustomFormsWidgetViewComponent);
    }

    public bool HideInWidgetList => false;

    public override async Task InstallAsync()
    {
        // Locale resources are installed first, before any other seeding.
        await InstallLocaleResources.InstallAsync();

        var settingService = EngineContext.Current.Resolve<ISettingService>();
        // Version is stored as the current release, so the comparison in UpdateAsync starts out
        // equal after a fresh install.
        await settingService.SaveSettingAsync(new CustomFormsSettings
        {
            Enabled = true,
            ImageSquaresPictureSize = CustomFormsDefaults.DefaultImageSquaresPictureSize,
            ShowMySubmissionsInAccount = true,
            HoneypotEnabled = true,
            MaxSubmissionsPerIpPerHour = 5,
            MaxUploadsPerIpPerHour = 10,
            showDebugInfo = false,
            SerialNumber = string.Empty,
            Version = PluginInfo.ReleaseVersion
        });

        var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
        // The Contains check avoids a duplicate system name and skips the save when the widget is
        // already active.
        if (!widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
        {
            widgetSettings.ActiveWidgetSystemNames.Add(PluginDescriptor.SystemName);
            await settingService.SaveSettingAsync(widgetSettings);
        }

        // New message templates are bound to the store's default email account.
        await MessageTemplateCustom.InstallAsync(
            EngineContext.Current.Resolve<IMessageTemplateService>(),
            EngineContext.Current.Resolve<EmailAccountSettings>().DefaultEmailAccountId);

        await ActivityLogTypeCustom.InstallAsync(
            EngineContext.Current.Resolve<ICustomerActivityService>(),
            EngineContext.Current.Resolve<IRepository<ActivityLogType>>());

        // The base install runs last, after all plugin data has been seeded.
        await base.InstallAsync();
    }

    public override async Task UninstallAsync()
    {
        // Only downloads that are not URL-based but still carry a DownloadUrl starting with the
        // upload prefix are deleted. The null check comes before StartsWith so that rows without a
        // URL are skipped.
        await EngineContext.Current.Resolve<IRepository<Download>>()
            .DeleteAsync(download => !download.UseDownloadUrl
                && download.DownloadUrl != null
                && download.DownloadUrl.StartsWith(CustomFormsDefaults.UploadDownloadUrlPrefix));

        var pictureService = EngineContext.Current.Resolve<IPictureService>();
        // Distinct positive picture ids are gathered into memory first, then each picture is
        // deleted one by one through the picture service.
        var pictureIds = EngineContext.Current.Resolve<IRepository<CustomFormFieldValue>>().Table
            .Where(fv => fv.PictureId > 0)
            .Select(fv => fv.PictureId)
            .Distinct()
            .ToList();
        foreach (var pictureId in pictureIds)
        {
            var picture = await pictureService.GetPictureByIdAsync(pictureId);
            // Ids whose picture no longer exists are skipped.
            if (picture != null)
                await pictureService.DeletePictureAsync(picture);
        }

        // Only URL records whose entity name is CustomForm are selected. The delete call is made
        // only when at least one is found.
        var urlRecords = await EngineContext.Current.Resolve<IRepository<UrlRecord>>().GetAllAsync(query => query
            .Where(entityUrlRecord => entityUrlRecord.EntityName == nameof(CustomForm)));
        if (urlRecords.Any())
            await EngineContext.Current.Resolve<IUrlRecordService>().DeleteUrlRecordsAsync(urlRecords);

        // Localized properties are removed for all three entity groups: forms, fields and field
        // values.
        await EngineContext.Current.Resolve<IRepository<LocalizedProperty>>()
            .DeleteAsync(x => x.LocaleKeyGroup == nameof(CustomForm)
                || x.LocaleKeyGroup == nameof(CustomFormField)
                || x.LocaleKeyGroup == nameof(CustomFormFieldValue));

        await EngineContext.Current.Resolve<IRepository<StoreMapping>>()
            .DeleteAsync(storeMapping => storeMapping.EntityName == nameof(CustomForm));

        await EngineContext.Current.Resolve<IRepository<AclRecord>>()
            .DeleteAsync(aclRecord => aclRecord.EntityName == nameof(CustomForm));

        await MessageTemplateCustom.DeleteAsync(EngineContext.Current.Resolve<IMessageTemplateService>());

        await ActivityLogTypeCustom.DeleteAsync(
            EngineContext.Current.Resolve<ICustomerActivityService>(),
            EngineContext.Current.Resolve<IRepository<ActivityLogType>>());

        // The permission is found by system name among all records; if none matches, nothing is
        // deleted.
        var permissionService = EngineContext.Current.Resolve<IPermissionService>();
        var permission = (await permissionService.GetAllPermissionRecordsAsync())
            .FirstOrDefault(x => x.SystemName == CustomFormsDefaults.PermissionSystemName);
        if (permission != null)
            await permissionService.DeletePermissionRecordAsync(permission);

        var settingService = EngineContext.Current.Resolve<ISettingService>();
        await settingService.DeleteSettingAsync<CustomFormsSettings>();

        var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
        // Mirrors the install step: the system name is removed and the widget settings are saved
        // only when the plugin was listed as active.
        if (widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
        {
            widgetSettings.ActiveWidgetSystemNames.Remove(PluginDescriptor.SystemName);
            await settingService.SaveSettingAsync(widgetSettings);
        }

        await InstallLocaleResources.UnInstallAsync(CustomFormsDefaults.LocaleStringResourcesPrefix);

        // Every cache entry under the plugin's cache prefix is removed.
        await _staticCacheManager.RemoveByPrefixAsync(CustomFormsDefaults.CachePrefix);

        await base.UninstallAsync();
    }

    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        var settingService = EngineContext.Current.Resolve<ISettingService>();
        var settings = await settingService.LoadSettingAsync<CustomFormsSettings>();

        // The stored version is only ever raised. A stored version equal to or newer than the
        // release is left as it is and not saved.
        if (settings.Version < PluginInfo.ReleaseVersion)
        {
            settings.Version = PluginInfo.ReleaseVersion;
            await settingService.SaveSettingAsync(settings);
        }

        // Resources, templates and log types are installed again on every update, whatever the
        // stored version.
        await InstallLocaleResources.UpdateAsync();

        await MessageTemplateCustom.InstallAsync(
            EngineContext.Current.Resolve<IMessageTemplateService>(),
            EngineContext.Current.Resolve<EmailAccountSettings>().DefaultEmailAccountId);

        await ActivityLogTypeCustom.InstallAsync(
            EngineContext.Current.Resolve<ICustomerActivityService>(),
            EngineContext.Current.Resolve<IRepository<ActivityLogType>>());
    }

    #endregion
}
