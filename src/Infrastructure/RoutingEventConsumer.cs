using MelveVo.Plugin.Misc.CustomForms.Domain;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Seo;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Seo;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Mvc.Routing;

namespace MelveVo.Plugin.Misc.CustomForms.Infrastructure;

/// <summary>
/// Represents a consumer of routing events that support custom form processing (resolving and generating a page URL).
/// </summary>
public class RoutingEventConsumer : IConsumer<GenericRoutingEvent>, IConsumer<RouteUrlEvent>
{
    #region Fields

    private readonly ILanguageService _languageService;
    private readonly INopUrlHelper _nopUrlHelper;
    private readonly IStoreContext _storeContext;
    private readonly IUrlRecordService _urlRecordService;
    private readonly LocalizationSettings _localizationSettings;
    private readonly CustomFormsSettings _customFormsSettings;

    #endregion

    #region Ctor

    public RoutingEventConsumer(ILanguageService languageService,
        INopUrlHelper nopUrlHelper,
        IStoreContext storeContext,
        IUrlRecordService urlRecordService,
        LocalizationSettings localizationSettings,
        CustomFormsSettings customFormsSettings)
    {
        _languageService = languageService;
        _nopUrlHelper = nopUrlHelper;
        _storeContext = storeContext;
        _urlRecordService = urlRecordService;
        _localizationSettings = localizationSettings;
        _customFormsSettings = customFormsSettings;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Performs internal redirect by specified URL
    /// </summary>
    /// <param name="httpContext">HTTP context</param>
    /// <param name="values">Route data values</param>
    /// <param name="path">Path</param>
    /// <param name="permanent">A value indicating whether the redirection should be permanent</param>
    protected void InternalRedirect(HttpContext httpContext, RouteValueDictionary values, string path, bool permanent)
    {
        values[NopRoutingDefaults.RouteValue.Controller] = "Redirect";
        values[NopRoutingDefaults.RouteValue.Action] = "Index";
        values[NopRoutingDefaults.RouteValue.Url] = $"{httpContext.Request.PathBase}{path}{httpContext.Request.QueryString}";
        values[NopRoutingDefaults.RouteValue.PermanentRedirect] = permanent;
        httpContext.Items[Nop.Core.Http.NopHttpDefaults.GenericRouteInternalRedirect] = true;
    }

    #endregion

    /// <summary>
    /// Get URL slug for custom form and convert it to the custom form route data
    /// </summary>
    /// <param name="eventMessage">Routing event</param>
    public async Task HandleEventAsync(GenericRoutingEvent eventMessage)
    {
        var urlRecord = eventMessage?.UrlRecord;

        //ensure the URL belongs to a custom form and the plugin is enabled
        if (string.IsNullOrEmpty(urlRecord?.EntityName) || !urlRecord.EntityName.Equals(nameof(CustomForm), StringComparison.InvariantCultureIgnoreCase))
            return;

        if (!_customFormsSettings.Enabled)
            return;

        var values = eventMessage.RouteValues;
        if (values is null)
            return;

        //ensure the default route isn't processed yet
        if (values.TryGetValue(NopRoutingDefaults.RouteValue.CatalogSeName, out var seName) && !string.IsNullOrEmpty(seName?.ToString()))
            return;

        //get the active slug for inactive URLs
        var slug = urlRecord.IsActive ? urlRecord.Slug : await _urlRecordService.GetActiveSlugAsync(urlRecord.EntityId, urlRecord.EntityName, urlRecord.LanguageId);
        if (string.IsNullOrEmpty(slug))
            return;

        //check whether it's a GET or HEAD request
        var request = eventMessage.HttpContext.Request;
        var getOrHeadMethod = HttpMethods.IsGet(request.Method) || HttpMethods.IsHead(request.Method);

        if (!urlRecord.IsActive && getOrHeadMethod)
        {
            //process inactive URL - redirect to active one
            InternalRedirect(eventMessage.HttpContext, values, $"/{slug}", true);

            eventMessage.StopProcessing = true;
            return;
        }

        if (getOrHeadMethod && _localizationSettings.SeoFriendlyUrlsForLanguagesEnabled && values.TryGetValue(NopRoutingDefaults.RouteValue.Language, out var langValue))
        {
            var store = await _storeContext.GetCurrentStoreAsync();

            var languages = await _languageService.GetAllLanguagesAsync(storeId: store.Id);
            var language = languages
                //find by URL value
                .FirstOrDefault(lang => lang.UniqueSeoCode.Equals(langValue?.ToString(), StringComparison.InvariantCultureIgnoreCase))
                //use the first available as fallback
                ?? languages.FirstOrDefault();

            if (language is not null)
            {
                var activeSeName = await _urlRecordService.GetSeNameAsync(urlRecord.EntityId, urlRecord.EntityName, language.Id, true, false);

                if (!string.IsNullOrEmpty(activeSeName) && !activeSeName.Equals(slug, StringComparison.InvariantCultureIgnoreCase))
                {
                    InternalRedirect(eventMessage.HttpContext, values, $"/{language.UniqueSeoCode}/{activeSeName}", false);

                    eventMessage.StopProcessing = true;
                    return;
                }
            }
        }

        values[NopRoutingDefaults.RouteValue.Controller] = nameof(CustomForm);
        values[NopRoutingDefaults.RouteValue.Action] = "CustomFormPage";
        values[NopRoutingDefaults.RouteValue.SeName] = slug;
        values["formId"] = urlRecord.EntityId;

        eventMessage.StopProcessing = true;
    }

    /// <summary>
    /// Get URL for custom form
    /// </summary>
    /// <param name="eventMessage">Route URL event</param>
    public Task HandleEventAsync(RouteUrlEvent eventMessage)
    {
        if (eventMessage?.EntityType == typeof(CustomForm))
        {
            eventMessage.Url = _nopUrlHelper.RouteUrl(CustomFormsDefaults.FormPageRouteName, eventMessage.Values, eventMessage.Protocol, eventMessage.Host, eventMessage.Fragment);
            eventMessage.StopProcessing = true;
        }

        return Task.CompletedTask;
    }
}
