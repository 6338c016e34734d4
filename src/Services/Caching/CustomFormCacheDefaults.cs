namespace MelveVo.Plugin.Misc.CustomForms.Services.Caching;

public static class CustomFormCacheDefaults
{
    /// <summary>
    /// Every cached form, field, value and placement entry of the plug-in
    /// </summary>
    public const string FormPrefix = CustomFormsDefaults.CachePrefix;
}
