/*
 * Adds the plugin's custom form pages to both the XML sitemap URL list and the sitemap page model.
 * Both handlers share GetFormsForSitemapAsync, which returns nothing while the plugin setting is
 * off. Otherwise it keeps forms marked for the sitemap, not subject to ACL, inside their start and
 * end window and with an active slug, ordered by display order and then id. The XML handler turns
 * each form into a localized weekly entry. The page handler resolves each form URL and adds it as
 * an item under one localized group title.
 */
using MelveVo.Plugin.Misc.CustomForms.Domain;
using MelveVo.Plugin.Misc.CustomForms.Services;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Seo;
using Nop.Web.Factories;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Models;
using Nop.Web.Models.Sitemap;

namespace MelveVo.Plugin.Misc.CustomForms.Infrastructure;

/// <summary>
/// Represents a consumer of events that support custom form sitemap.
/// </summary>
public class SitemapEventConsumer : IConsumer<SitemapCreatedEvent>, IConsumer<ModelPreparedEvent<BaseNopModel>>
{
    #region Fields

    private readonly ICustomFormProcessingService _customFormProcessingService;
    private readonly ICustomFormService _customFormService;
    private readonly ILocalizationService _localizationService;
    private readonly ISitemapModelFactory _sitemapModelFactory;
    private readonly IUrlRecordService _urlRecordService;
    private readonly CustomFormsSettings _customFormsSettings;

    #endregion

    #region Ctor

    public SitemapEventConsumer(ICustomFormProcessingService customFormProcessingService,
        ICustomFormService customFormService,
        ILocalizationService localizationService,
        ISitemapModelFactory sitemapModelFactory,
        IUrlRecordService urlRecordService,
        CustomFormsSettings customFormsSettings)
    {
        _customFormProcessingService = customFormProcessingService;
        _customFormService = customFormService;
        _localizationService = localizationService;
        _sitemapModelFactory = sitemapModelFactory;
        _urlRecordService = urlRecordService;
        _customFormsSettings = customFormsSettings;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Runs the full query and slug checks again on every handler call; nothing is cached between
    /// the two events.
    /// </summary>
    private async Task<IList<CustomForm>> GetFormsForSitemapAsync()
    {
        var result = new List<CustomForm>();

        if (!_customFormsSettings.Enabled)
            return result;

        // Captured once so every form is checked against the same instant; a form starting or
        // ending exactly at this instant is excluded by the strict comparisons.
        var date = DateTime.UtcNow;

        //get forms
        var forms = (await _customFormService.GetAllFormsAsync(false, 0, int.MaxValue - 1))
            //apply default filtering process and order forms
            .Where(form => form.IncludeInSitemap && !form.SubjectToAcl && (!form.StartDateUtc.HasValue || form.StartDateUtc.Value < date) && (!form.EndDateUtc.HasValue || form.EndDateUtc.Value > date))
            .OrderBy(form => form.DisplayOrder).ThenBy(form => form.Id).ToList();

        //ensure active form URLs exist
        foreach (var form in forms)
        {
            // Asks for the active slug under language id 0; forms with no such slug are dropped
            // from both sitemap outputs.
            var slug = await _urlRecordService.GetActiveSlugAsync(form.Id, nameof(CustomForm), 0);
            if (!string.IsNullOrEmpty(slug))
                result.Add(form);
        }

        return result;
    }

    #endregion

    /// <summary>
    /// Handle sitemap event to add action links for custom forms
    /// </summary>
    /// <param name="eventMessage">Sitemap event message</param>
    public async Task HandleEventAsync(SitemapCreatedEvent eventMessage)
    {
        // Returns before any form query when the event or its URL list is missing.
        if (eventMessage?.SitemapUrls is null)
            return;

        foreach (var form in await GetFormsForSitemapAsync())
        {
            // UpdatedOnUtc becomes the entry's last-modified value, and the update frequency is
            // always weekly.
            var url = await _sitemapModelFactory.PrepareLocalizedSitemapUrlAsync(form, form.UpdatedOnUtc, UpdateFrequency.Weekly);

            // Entries with an empty location are not added.
            if (!string.IsNullOrEmpty(url?.Location))
                eventMessage.SitemapUrls.Add(url);
        }
    }

    /// <summary>
    /// Handle prepared sitemap model event to add action links for custom forms
    /// </summary>
    /// <param name="eventMessage">Model prepared event message</param>
    public async Task HandleEventAsync(ModelPreparedEvent<BaseNopModel> eventMessage)
    {
        //ensure it's sitemap page and we should include custom forms
        if (eventMessage?.Model is not SitemapModel sitemapModel)
            return;

        var forms = await GetFormsForSitemapAsync();
        // Returning here skips the resource lookup when no form qualifies.
        if (!forms.Any())
            return;

        // One lookup provides the group title shared by every item added below.
        var formGroupTitle = await _localizationService.GetResourceAsync("Plugins.MelveVo.CustomForms.Button.Submit");

        //add links to custom form pages
        foreach (var form in forms)
        {
            var url = await _customFormProcessingService.GetFormPageUrlAsync(form);
            // A form whose page URL resolves to empty gets no sitemap item.
            if (string.IsNullOrEmpty(url))
                continue;

            sitemapModel.Items.Add(new SitemapModel.SitemapItemModel
            {
                GroupTitle = formGroupTitle,
                Name = await _localizationService.GetLocalizedAsync(form, x => x.PageTitle),
                Url = url
            });
        }
    }
}
