/*
 * Builds a cached list of forms with their display dates, then answers availability and URL
 * questions from it. GetAllAvailableFormsAsync keys the cache by the current store and the current
 * customer's role IDs, and on a miss loads the forms from the form service, keeping only each ID
 * and its UTC date window. IsFormAvailableAsync checks the current UTC time against that cached
 * list. GetFormPageUrlAsync turns the form's stored slug into a routed URL and returns an empty
 * string when any step yields nothing.
 */
using System.Text;
using MelveVo.Plugin.Misc.CustomForms.Domain;
using MelveVo.Plugin.Misc.CustomForms.Logger;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Services.Customers;
using Nop.Services.Seo;
using Nop.Web.Framework.Mvc.Routing;

namespace MelveVo.Plugin.Misc.CustomForms.Services;

/// <summary>
/// Represents business service with business logic for forms
/// </summary>
public class CustomFormProcessingService : ICustomFormProcessingService
{
    #region Fields

    private readonly ICustomerService _customerService;
    private readonly ICustomFormService _customFormService;
    private readonly IStaticCacheManager _staticCacheManager;
    private readonly IWorkContext _workContext;
    private readonly IStoreContext _storeContext;
    private readonly IUrlRecordService _urlRecordService;
    private readonly INopUrlHelper _nopUrlHelper;
    private readonly CatalogSettings _catalogSettings;
    private readonly CustomFormsSettings _customFormsSettings;
    private readonly ZENDATRALogger _zendatraLogger;

    #endregion

    #region Ctor

    /// <summary>
    /// Ctor for Dependency Injection
    /// </summary>
    public CustomFormProcessingService(ICustomerService customerService,
        ICustomFormService customFormService,
        IStaticCacheManager staticCacheManager,
        IWorkContext workContext,
        IStoreContext storeContext,
        IUrlRecordService urlRecordService,
        INopUrlHelper nopUrlHelper,
        CatalogSettings catalogSettings,
        CustomFormsSettings customFormsSettings,
        ZENDATRALogger zendatraLogger)
    {
        _customerService = customerService;
        _customFormService = customFormService;
        _staticCacheManager = staticCacheManager;
        _workContext = workContext;
        _storeContext = storeContext;
        _urlRecordService = urlRecordService;
        _nopUrlHelper = nopUrlHelper;
        _catalogSettings = catalogSettings;
        _customFormsSettings = customFormsSettings;
        _zendatraLogger = zendatraLogger;
    }

    #endregion

    #region Utilities

    //write the log
    private async Task LogAsync(string message)
    {
        // Debug messages are written only when showDebugInfo is on, so callers can call this
        // freely.
        if (_customFormsSettings.showDebugInfo)
            await _zendatraLogger.LogMessageAsync(message);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets all forms
    /// </summary>
    /// <returns>Forms</returns>
    public virtual async Task<IList<CustomFormAvailability>> GetAllAvailableFormsAsync()
    {
        //prepare "all" cache model

        var allowedCustomerRolesIds = new List<int>();
        // When ACL is ignored the role list stays empty, so every customer of a store shares one
        // cache entry.
        if (!_catalogSettings.IgnoreAcl)
        {
            var customer = await _workContext.GetCurrentCustomerAsync();
            allowedCustomerRolesIds.AddRange(await _customerService.GetCustomerRoleIdsAsync(customer));
        }

        // Roles 1 and 3 give "1,3", so customers whose role lists join to the same text share an
        // entry.
        var commaSeparatedAllowedCustomerRoleIds = string.Join(",", allowedCustomerRolesIds);
        // Store ID 0 is used when store limitations are ignored, which makes all stores share one
        // entry.
        var storeId = _catalogSettings.IgnoreStoreLimitations ? 0 : (await _storeContext.GetCurrentStoreAsync()).Id;
        var cacheKey = _staticCacheManager.PrepareKeyForDefaultCache(CustomFormsDefaults.AvailableFormsCacheKey, storeId, commaSeparatedAllowedCustomerRoleIds);
        return await _staticCacheManager.GetAsync(cacheKey, async () =>
        {
            // Only the ID and dates are cached, and no date filtering happens here, so the entry
            // stays correct as time passes and IsFormAvailableAsync applies the window on each
            // call.
            var forms = (await _customFormService.GetAllFormsAsync(false, 0, int.MaxValue - 1))
                .Select(form => new CustomFormAvailability
                {
                    Id = form.Id,
                    StartDateUtc = form.StartDateUtc,
                    EndDateUtc = form.EndDateUtc
                }).ToList();

            // This runs only inside the cache loader, so the list is logged once per key, on a
            // miss, not on every request.
            if (_customFormsSettings.showDebugInfo)
            {
                var sb = new StringBuilder();
                sb.AppendLine($"Availability: storeId = {storeId}; CommaSeparatedAllowedCustomerRoleIds = {commaSeparatedAllowedCustomerRoleIds}");
                foreach (var item in forms)
                    sb.AppendLine($"id = {item.Id}");

                await LogAsync(sb.ToString());
            }

            return forms;
        });
    }

    /// <summary>
    /// Checks if the form is ready for display (if it is active and within display dates).
    /// </summary>
    /// <param name="formId">Form ID</param>
    /// <returns>True if form is ready for display</returns>
    public virtual async Task<bool> IsFormAvailableAsync(int formId)
    {
        // ID 0 returns false at once, without touching the cache.
        if (formId == 0)
            return false;

        var date = DateTime.UtcNow;
        var allForms = await GetAllAvailableFormsAsync();

        // Both bounds are strict and a missing date means no limit. With start 10:00 and end
        // 12:00, a check at 11:00 is true, while checks at exactly 10:00 or 12:00 are false.
        return allForms.Any(form =>
        form.Id == formId && (!form.StartDateUtc.HasValue || form.StartDateUtc.Value < date)
        && (!form.EndDateUtc.HasValue || form.EndDateUtc.Value > date));
    }

    /// <summary>
    /// Get the URL slug of the form (get the last saved slug from the url records table)
    /// </summary>
    /// <param name="form">Form</param>
    /// <param name="languageId">Language Id</param>
    /// <returns>Url slag</returns>
    public virtual async Task<string> GetFormSeNameAsync(CustomForm form, int? languageId = null)
    {
        if (form == null)
            return string.Empty;

        // A null slug from the URL record service becomes an empty string, so callers can test it
        // with IsNullOrEmpty.
        return (await _urlRecordService.GetSeNameAsync(form, languageId)) ?? string.Empty;
    }

    /// <summary>
    /// Builds the public page URL of a form from its slug, passing protocol through to the route
    /// helper, and returns an empty string when the form is null, it has no slug, or no URL is
    /// produced.
    /// </summary>
    public virtual async Task<string> GetFormPageUrlAsync(CustomForm form,
        string protocol = null,
        int? languageId = null)
    {
        if (form == null)
            return string.Empty;

        var slug = await GetFormSeNameAsync(form, languageId);
        // Stops here so no generic route is built with an empty SeName.
        if (string.IsNullOrEmpty(slug))
            return string.Empty;

        var url = await _nopUrlHelper.RouteGenericUrlAsync<CustomForm>(new { SeName = slug }, protocol);
        return url ?? string.Empty;
    }

    #endregion
}
