/*
 * Serves the plugin's admin configuration page and its maintenance actions, all behind the
 * manage-settings permission. The GET Configure builds the settings model from stored settings,
 * from licence data supplied by _registerPlugin and from the ids of two message templates. The
 * POST Configure normalises and saves the settings, clears caches, refreshes registration and then
 * re-renders through the GET action. The other actions restore locale resources, create one sample
 * form with fields, values and a placement, clear or download the log file, and extend the trial,
 * each ending in a redirect or a file result, with notifications carrying the outcome to the page.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.CustomForms.Domain;
using MelveVo.Plugin.Misc.CustomForms.Logger;
using MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models;
using MelveVo.Plugin.Misc.CustomForms.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Messages;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Framework;
using Nop.Web.Framework.Infrastructure;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Controllers;

public class CustomFormSettingsController : BaseAdminController
{
    #region Fields

    /// <summary>
    /// Used both to create the sample form and to detect it on later runs, so renaming it lets a
    /// second sample form be created beside an existing one.
    /// </summary>
    private const string SampleFormName = "Custom theme request (sample)";

    private readonly ISettingService _settingService;
    private readonly IStaticCacheManager _staticCacheManager;
    private readonly ICustomFormService _customFormService;
    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    private readonly IMessageTemplateService _messageTemplateService;
    private readonly EmailAccountSettings _emailAccountSettings;
    /// <summary>
    /// Injected settings instance; in this controller it is read only for the debug switch, while
    /// the configure actions load their own copy through _settingService.
    /// </summary>
    private readonly CustomFormsSettings _settings;
    private readonly TestDataPlugin _registerPlugin;
    private readonly ZENDATRALogger _logger;

    #endregion // Fields

    #region Ctor

    public CustomFormSettingsController(
        ISettingService settingService,
        IStaticCacheManager staticCacheManager,
        ICustomFormService customFormService,
        ILocalizationService localizationService,
        INotificationService notificationService,
        IMessageTemplateService messageTemplateService,
        EmailAccountSettings emailAccountSettings,
        CustomFormsSettings customFormsSettings,
        TestDataPlugin registerPluginService,
        ZENDATRALogger zendatraLogger)
    {
        _settingService = settingService;
        _staticCacheManager = staticCacheManager;
        _customFormService = customFormService;
        _localizationService = localizationService;
        _notificationService = notificationService;
        _messageTemplateService = messageTemplateService;
        _emailAccountSettings = emailAccountSettings;
        _settings = customFormsSettings;
        _registerPlugin = registerPluginService;
        _logger = zendatraLogger;
    }

    #endregion // Ctor

    #region Subs

    /// <summary>
    /// Writes to the plugin log only when showDebugInfo is on in the injected settings; otherwise
    /// the message is dropped.
    /// </summary>
    private async Task LogDebugAsync (string message)
    {
        if (_settings.showDebugInfo)
        {
            await _logger.LogMessageAsync(message);
        }
    }

    /// <summary>
    /// Builds the plugin's view path, e.g. "SettingsView" becomes ~/Plugins/ + SystemName +
    /// /Views/CustomFormSettings/SettingsView.cshtml.
    /// </summary>
    private static string ViewPath(string name)
    {
        return "~/Plugins/" + CustomFormsDefaults.SystemName + "/Views/CustomFormSettings/" + name + ".cshtml";
    }

    /// <summary>
    /// Shows the licence message from _registerPlugin as an error notification; a null or empty
    /// message adds nothing.
    /// </summary>
    private async Task AddResourcesAboutLicenceAsync()
    {
        string message = await _registerPlugin.GetMessageAboutLicenceAsync();
        if (!string.IsNullOrEmpty(message))
        {
            _notificationService.ErrorNotification(message);
        }
    }

    /// <summary>
    /// Inserts one field of the form and then one value per extra argument, numbering the values
    /// from 1 in argument order; with no values only the field is stored. The form must already be
    /// inserted, since its Id becomes the field's CustomFormId.
    /// </summary>
    private async Task<CustomFormField> InsertFieldAsync (
        CustomForm form,
        string name,
        CustomFormFieldControlType controlType,
        int displayOrder,
        bool isRequired = false,
        params string[] values)
    {
        var field = new CustomFormField
        {
            CustomFormId = form.Id,
            Name = name,
            ControlType = controlType,
            IsRequired = isRequired,
            DisplayOrder = displayOrder
        };

        // The field is inserted before its values so each value can carry field.Id.
        await _customFormService.InsertFieldAsync(field);

        // E.g. values "[SAMPLE DATA]", "Business", "Shop" get DisplayOrder 1, 2 and 3.
        for (int i = 0; i < values.Length; i++)
        {
            await _customFormService.InsertFieldValueAsync(new CustomFormFieldValue
            {
                CustomFormFieldId = field.Id,
                Name = values[i],
                DisplayOrder = i + 1
            });
        }

        // Returned so callers can set further properties and save them with UpdateFieldAsync.
        return field;
    }

    #endregion // Subs

    #region ActionResults

    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public async Task<IActionResult> Configure()
    {
        // Обновление переводов
        await InstallLocaleResources.UpdateAsync();

        // Settings are loaded from storage rather than taken from the injected copy, so values
        // just saved by the POST action are shown.
        var settings = await _settingService.LoadSettingAsync<CustomFormsSettings>();
        var model = settings.ToSettingsModel<CustomFormSettingsModel>();

        // Licence status, store URL and trial end are read from _registerPlugin and only
        // displayed.
        model.LicenseStatus = await _registerPlugin.GetLicenseStatusAsync();
        model.StoreUrl = await _registerPlugin.GetStoreUrlAsync();
        model.TrialPeriodEnd = _registerPlugin.GetTrialPeriodEnd();

        // Only the Id of the template returned for each system name goes into the model; the same
        // call is made for the store-owner and the customer template.
        model.MessageTemplateStoreOwnerId = (await MessageTemplateCustom.GetOrCreateAsync(
                _messageTemplateService,
                CustomFormsDefaults.MessageTemplateSystemNameStoreOwner,
                0,
                _emailAccountSettings.DefaultEmailAccountId))
            .Id;

        model.MessageTemplateCustomerId = (await MessageTemplateCustom.GetOrCreateAsync(
                _messageTemplateService,
                CustomFormsDefaults.MessageTemplateSystemNameCustomer,
                0,
                _emailAccountSettings.DefaultEmailAccountId))
            .Id;

        // Added after the model is built so the licence message appears together with the page.
        await AddResourcesAboutLicenceAsync();

        return View(ViewPath("SettingsView"), model);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public async Task<IActionResult> Configure(CustomFormSettingsModel model)
    {
        // On invalid input the GET action runs, so the page is rebuilt from the stored settings.
        if (!ModelState.IsValid)
        {
            return await Configure();
        }

        var settings = await _settingService.LoadSettingAsync<CustomFormsSettings>();
        // The posted model is applied onto freshly loaded settings before the values below are
        // normalised.
        settings = model.ToSettings(settings);

        // A zero or negative picture size falls back to the default size.
        if (settings.ImageSquaresPictureSize <= 0)
        {
            settings.ImageSquaresPictureSize = CustomFormsDefaults.DefaultImageSquaresPictureSize;
        }

        // Negative hourly limits are clamped to 0, e.g. -5 becomes 0; zero and positive values
        // pass unchanged.
        if (settings.MaxSubmissionsPerIpPerHour < 0)
        {
            settings.MaxSubmissionsPerIpPerHour = 0;
        }

        if (settings.MaxUploadsPerIpPerHour < 0)
        {
            settings.MaxUploadsPerIpPerHour = 0;
        }

        // Null becomes empty and surrounding spaces are removed, e.g. " ABC " becomes "ABC".
        settings.SerialNumber = settings.SerialNumber?.Trim() ?? string.Empty;

        await _settingService.SaveSettingAsync(settings);

        // Both cache removals follow the save so later reads do not return values cached before
        // it: first the shared settings dictionary, then every entry under the plugin prefix.
        await _staticCacheManager.RemoveAsync(NopSettingsDefaults.SettingsAllAsDictionaryCacheKey);
        await _staticCacheManager.RemoveByPrefixAsync(CustomFormsDefaults.CachePrefix);

        // Called only after the settings, including the trimmed serial number, are saved and the
        // caches are cleared.
        await _registerPlugin.RefreshRegisterAsync();

        _notificationService.SuccessNotification(
            await _localizationService.GetResourceAsync(CustomFormsDefaults.LocaleStringResourcesPrefix + "Configuration.SettingsSaved"));

        // Returns the GET page within the same request instead of redirecting.
        return await Configure();
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public async Task<IActionResult> RestoreDefaultResources()
    {
        // Any exception from the reinstall becomes an error notification, and the redirect below
        // runs either way.
        try
        {
            await InstallLocaleResources.InstallAsync();

            _notificationService.SuccessNotification(
                await _localizationService.GetResourceAsync(CustomFormsDefaults.LocaleStringResourcesPrefix + "Updated"));
        }
        catch (Exception exception)
        {
            await _notificationService.ErrorNotificationAsync(exception);
        }

        return RedirectToAction(nameof(Configure), CustomFormsDefaults.ControllerName, new { area = AreaNames.ADMIN });
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public async Task<IActionResult> CreateSampleData()
    {
        // A form already stored under the sample name stops the action with a warning, so repeated
        // clicks do not duplicate the sample.
        if (await _customFormService.GetFormByNameAsync(SampleFormName) != null)
        {
            _notificationService.WarningNotification(
                await _localizationService.GetResourceAsync(CustomFormsDefaults.LocaleStringResourcesPrefix + "SampleDataAlreadyExists"));

            return RedirectToAction(
                nameof(CustomFormController.List),
                "CustomForm",
                new { area = AreaNames.ADMIN });
        }

        // One timestamp is shared by the form and its placement, so their creation times match.
        var now = DateTime.UtcNow;

        var form = new CustomForm
        {
            Name = SampleFormName,
            PageTitle = "Request custom theme [SAMPLE DATA]",
            Description = "Fill this form and we will create your personalized design. [SAMPLE DATA]",
            ThankYouMessage = "Thanks. Your custom theme request has been sent.",
            SendButtonCaption = "Send",
            CssClass = string.Empty,
            NameEnabled = true,
            EmailEnabled = true,
            EmailRequired = true,
            NotifyStoreOwner = true,
            EmailAccountId = _emailAccountSettings.DefaultEmailAccountId,
            Published = true,
            DisplayOrder = 1,
            CreatedOnUtc = now,
            UpdatedOnUtc = now
        };

        // The form is inserted first because every field and the placement take form.Id.
        await _customFormService.InsertFormAsync(form);

        // The query string key is set after the insert, so the field needs a second write through
        // UpdateFieldAsync; the website, file and details fields follow the same
        // insert-then-update pattern.
        var groupField = await InsertFieldAsync(form, "Store theme", CustomFormFieldControlType.ImageSquares, 1, false, "[SAMPLE DATA]", "Business", "Shop");
        groupField.QueryStringKey = "theme";
        await _customFormService.UpdateFieldAsync(groupField);

        await InsertFieldAsync(form, "Priority", CustomFormFieldControlType.DropdownList, 2, true, "[SAMPLE DATA]", "Normal", "Urgent");

        var websiteField = await InsertFieldAsync(form, "Website", CustomFormFieldControlType.TextBox, 3);
        websiteField.ValidationType = CustomFormFieldValidationType.Url;
        websiteField.Placeholder = "https://example.com";
        websiteField.HintText = "Paste link to inspiration website.";
        await _customFormService.UpdateFieldAsync(websiteField);

        await InsertFieldAsync(form, "Primary color", CustomFormFieldControlType.ColorPicker, 4);

        var fileField = await InsertFieldAsync(form, "Attachment", CustomFormFieldControlType.FileUpload, 5);
        fileField.ValidationFileAllowedExtensions = ".png,.jpg,.jpeg,.pdf";
        // 5 * 1024 = 5120, in whatever unit the field's size validation uses.
        fileField.ValidationFileMaximumSize = 5 * 1024;
        await _customFormService.UpdateFieldAsync(fileField);

        var detailsField = await InsertFieldAsync(form, "Details", CustomFormFieldControlType.MultilineTextbox, 6, true);
        detailsField.ValidationMinLength = 30;
        await _customFormService.UpdateFieldAsync(detailsField);

        // The placement is stored unpublished, so the sample form does not show in the product
        // details zone until it is published.
        await _customFormService.InsertPlacementAsync(new CustomFormPlacement
        {
            CustomFormId = form.Id,
            WidgetZone = PublicWidgetZones.ProductDetailsBottom,
            Published = false,
            DisplayOrder = 1,
            ShowTitle = true,
            ShowDescription = true,
            ApplyToCategoryPages = true,
            ApplyToProductsOfCategories = true,
            IncludeSubcategories = true,
            ApplyToManufacturerPages = true,
            ApplyToProductsOfManufacturers = true,
            CreatedOnUtc = now
        });

        // Clears cached public styles under this prefix once the new form is stored.
        await _staticCacheManager.RemoveByPrefixAsync(CustomFormsDefaults.PublicStylePrefixCacheKey);

        await LogDebugAsync($"Sample data created. Form ID = {form.Id}");

        // The localised text is used as a format string with the form name as its first argument.
        _notificationService.SuccessNotification(
            string.Format(
                await _localizationService.GetResourceAsync(CustomFormsDefaults.LocaleStringResourcesPrefix + "SampleDataCreated"),
                form.Name));

        return RedirectToAction(
            nameof(CustomFormController.List),
            "CustomForm",
            new { area = AreaNames.ADMIN });
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public IActionResult ClearLogFile()
    {
        // Clears the log and returns to the settings page without any notification.
        _logger.ClearLogFile();
        return RedirectToAction(nameof(Configure), CustomFormsDefaults.ControllerName, new { area = AreaNames.ADMIN });
    }

    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public async Task<IActionResult> GetLogFile()
    {
        // A null result means there is no log content to send, and the user is returned to the
        // settings page instead.
        var fileBytes = await _logger.ReadAllBytesAsync();
        if (fileBytes is not null)
        {
            // Served as text/plain under the log file's own name.
            return File(fileBytes, "text/plain", Path.GetFileName(_logger.GetLogFilePath()));
        }

        return RedirectToAction(nameof(Configure), CustomFormsDefaults.ControllerName, new { area = AreaNames.ADMIN });
    }

    [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
    public async Task<IActionResult> ExtendTrial()
    {
        // On failure the debug text is logged only when debug info is on, and each error from
        // _registerPlugin becomes its own notification; a failure with no errors shows nothing.
        if (!await _registerPlugin.RenewTrialPeriodAsync())
        {
            await LogDebugAsync(_registerPlugin.GetDebug());
            if (_registerPlugin.HasErrors())
            {
                foreach (var error in _registerPlugin.GetErrors())
                {
                    _notificationService.ErrorNotification(error);
                }
            }
        }
        else
        {
            // The success message is a fixed English string, not a localised resource.
            _notificationService.SuccessNotification("The trial period has been successfully renewed.");
        }

        return RedirectToAction(nameof(CustomFormSettingsController.Configure), CustomFormsDefaults.ControllerName, new { area = AreaNames.ADMIN });
    }

    #endregion // ActionResults
}
