/*
 * Carries the custom-forms plugin's admin settings between the settings page and its controller as
 * a nopCommerce settings model. Each editable property has a display attribute whose resource key
 * supplies its localized label. The serial number, license status and trial end sit outside the
 * properties region.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models;

public record CustomFormSettingsModel : BaseNopModel, ISettingsModel
{
    #region Properties

    /// <summary>
    /// ISettingsModel requires this; it holds the store whose settings are being edited.
    /// </summary>
    public int ActiveStoreScopeConfiguration { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Settings.Enabled")]
    public bool Enabled { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Settings.ImageSquaresPictureSize")]
    public int ImageSquaresPictureSize { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Settings.ShowMySubmissionsInAccount")]
    public bool ShowMySubmissionsInAccount { get; set; }
    
	[NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Settings.HoneypotEnabled")]
    public bool HoneypotEnabled { get; set; }

    /// <summary>
    /// Hourly limits are plain integers, and this model applies no range check to them.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Settings.MaxSubmissionsPerIpPerHour")]
    public int MaxSubmissionsPerIpPerHour { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Settings.MaxUploadsPerIpPerHour")]
    public int MaxUploadsPerIpPerHour { get; set; }

    /// <summary>
    /// The template is stored by its numeric id rather than by its name.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Settings.MessageTemplateStoreOwner")]
    public int MessageTemplateStoreOwnerId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Settings.MessageTemplateCustomer")]
    public int MessageTemplateCustomerId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Settings.showDebugInfo")]
    public bool showDebugInfo { get; set; }

    #endregion

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Settings.StoreUrl")]
    public string StoreUrl { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Settings.SerialNumber")]
    public string SerialNumber { get; set; }
    
    /// <summary>
    /// Without a display attribute, neither this nor TrialPeriodEnd gets a localized label.
    /// </summary>
    public LicenseStatus LicenseStatus { get; set; }
    
    /// <summary>
    /// The trial end is held as text, not as a date.
    /// </summary>
    public string TrialPeriodEnd { get; set; }
}
