/*
 * Renders the published custom forms whose placement rules match the current widget zone and page.
 * InvokeAsync checks that the plugin is enabled, builds a page context from route values, and
 * falls back to the type of the additional data when the route gives no page type. It asks the
 * placement service for matching rules and drops any rule that targets the form shown on a
 * dedicated form page. Then it checks the license and collects query-string values for prefilling.
 * It loads each rule's form and has the model factory build one model per published form before
 * rendering a theme-resolved view. Every early exit returns empty content, so the zone renders
 * nothing when a step finds no work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.CustomForms.Domain;
using MelveVo.Plugin.Misc.CustomForms.Factories;
using MelveVo.Plugin.Misc.CustomForms.Helpers;
using MelveVo.Plugin.Misc.CustomForms.Logger;
using MelveVo.Plugin.Misc.CustomForms.Models;
using MelveVo.Plugin.Misc.CustomForms.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Helpers;
using Nop.Services.Logging;
using Nop.Web.Framework.Components;

namespace MelveVo.Plugin.Misc.CustomForms.Components
{
    [ViewComponent(Name = "CustomFormsWidget")]
    public class CustomFormsWidgetViewComponent : NopViewComponent
    {
        #region Fields

        private readonly ICustomFormPlacementService _customFormPlacementService;
        private readonly ICustomFormService _customFormService;
        private readonly ICustomFormPublicModelFactory _customFormPublicModelFactory;
        private readonly IWebHelper _webHelper;
        private readonly ILogger _logger;
        /// <summary>
        /// Enabled gates the whole component, and showDebugInfo decides whether debug messages are
        /// written.
        /// </summary>
        private readonly CustomFormsSettings _customFormsSettings;
        /// <summary>
        /// Queried for the license status on each invocation that reaches the license check.
        /// </summary>
        private readonly TestDataPlugin _testData;
        /// <summary>
        /// Receives messages only through LogDebugAsync, so nothing is written here unless
        /// showDebugInfo is set.
        /// </summary>
        private readonly ZENDATRALogger _zendatraLogger;

        #endregion

        #region Ctor

        /// <summary>
        /// Ctor
        /// </summary>
        public CustomFormsWidgetViewComponent(
            ICustomFormPlacementService customFormPlacementService,
            ICustomFormService customFormService,
            ICustomFormPublicModelFactory customFormPublicModelFactory,
            IWebHelper webHelper,
            ILogger logger,
            CustomFormsSettings customFormsSettings,
            TestDataPlugin testData,
            ZENDATRALogger zendatraLogger)
        {
            _customFormPlacementService = customFormPlacementService;
            _customFormService = customFormService;
            _customFormPublicModelFactory = customFormPublicModelFactory;
            _webHelper = webHelper;
            _logger = logger;
            _customFormsSettings = customFormsSettings;
            _testData = testData;
            _zendatraLogger = zendatraLogger;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Logs a message to the ZENDATRA Logger if debug mode is enabled
        /// </summary>
        /// <param name="message">Message to log</param>
        private async Task LogDebugAsync(string message)
        {
            if (_customFormsSettings.showDebugInfo)
            {
                await _zendatraLogger.LogMessageAsync(message);
            }
        }

        /// <summary>
        /// Checks whether the license prevents the widget from being shown
        /// </summary>
        /// <returns>True if the license is expired or its status could not be read, otherwise false</returns>
        private async Task<bool> CheckLicenseAsync()
        {
            // The check fails closed. An exception while reading the status makes the method
            // return true, so the widget is hidden rather than shown unlicensed.
            try
            {
                var status = await _testData.GetLicenseStatusAsync();
                if (status == LicenseStatus.Expired || status == LicenseStatus.TrialExpired)
                {
                    await LogDebugAsync($"CustomFormsWidget: License status: {status}");
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // The inner catch swallows logging failures, so the method still returns true
                // instead of throwing out of the component.
                try { await _logger.ErrorAsync(ex.Message, ex); } catch { }
                return true;
            }
        }

        /// <summary>
        /// Parse a route value as an integer
        /// </summary>
        /// <param name="key">Route value key</param>
        /// <returns>Integer value or 0 if not found</returns>
        private int ParseRouteValueAsInt(string key)
        {
            // Keys match case-insensitively, so "productid" finds "productId". When no key
            // matches, FirstOrDefault yields a default pair whose Value is null.
            var value = RouteData.Values.FirstOrDefault(value =>
                value.Key.Equals(key, StringComparison.InvariantCultureIgnoreCase));

            // Convert.ToString turns a null value into an empty string, which fails to parse. A
            // missing key, a non-numeric value such as "abc" or an out-of-range one such as
            // "99999999999" all yield 0.
            if (!int.TryParse(Convert.ToString(value.Value), out var intValue))
                return 0;

            return intValue;
        }

        /// <summary>
        /// Parse a route value as a string
        /// </summary>
        /// <param name="key">Route value key</param>
        /// <returns>String value or empty string if not found</returns>
        private string ParseRouteValueAsString(string key)
        {
            var value = RouteData.Values.FirstOrDefault(value =>
                value.Key.Equals(key, StringComparison.InvariantCultureIgnoreCase));

            // An absent key already gives an empty string here. The coalescing only covers a value
            // whose ToString returns null.
            return Convert.ToString(value.Value) ?? string.Empty;
        }

        /// <summary>
        /// Determines the current page type from RouteData and additionalData
        /// </summary>
        /// <param name="additionalData">Additional data passed to the view component</param>
        /// <returns>CustomFormPageContext instance</returns>
        private CustomFormPageContext BuildPageContext(object additionalData)
        {
            // Other is the default. Each route branch upgrades the type only when its ID is
            // positive, so a route with a missing or zero ID still reaches the additional-data
            // fallback below.
            var pageContext = new CustomFormPageContext { PageType = CustomFormPageType.Other };

            // Determine page type and entity IDs from RouteData
            var controller = ParseRouteValueAsString(Nop.Web.Framework.Mvc.Routing.NopRoutingDefaults.RouteValue.Controller);
            var action = ParseRouteValueAsString(Nop.Web.Framework.Mvc.Routing.NopRoutingDefaults.RouteValue.Action);
            // Controller and action are compared case-insensitively, and only these pairs are
            // recognised. For example, controller Product, action Product and productId 12 give
            // PageType Product with ProductId 12.
            if (action.Equals("Product", StringComparison.InvariantCultureIgnoreCase) &&
                controller.Equals("Product", StringComparison.InvariantCultureIgnoreCase))
            {
                pageContext.ProductId = ParseRouteValueAsInt(Nop.Web.Framework.Mvc.Routing.NopRoutingDefaults.RouteValue.ProductId);
                if (pageContext.ProductId > 0)
                    pageContext.PageType = CustomFormPageType.Product;
            }
            else if (action.Equals("Category", StringComparison.InvariantCultureIgnoreCase) &&
                     controller.Equals("Catalog", StringComparison.InvariantCultureIgnoreCase))
            {
                pageContext.CategoryId = ParseRouteValueAsInt(Nop.Web.Framework.Mvc.Routing.NopRoutingDefaults.RouteValue.CategoryId);
                if (pageContext.CategoryId > 0)
                    pageContext.PageType = CustomFormPageType.Category;
            }
            else if (action.Equals("Manufacturer", StringComparison.InvariantCultureIgnoreCase) &&
                     controller.Equals("Catalog", StringComparison.InvariantCultureIgnoreCase))
            {
                pageContext.ManufacturerId = ParseRouteValueAsInt(Nop.Web.Framework.Mvc.Routing.NopRoutingDefaults.RouteValue.ManufacturerId);
                if (pageContext.ManufacturerId > 0)
                    pageContext.PageType = CustomFormPageType.Manufacturer;
            }
            else if (action.Equals("TopicDetails", StringComparison.InvariantCultureIgnoreCase) &&
                     controller.Equals("Topic", StringComparison.InvariantCultureIgnoreCase))
            {
                pageContext.TopicId = ParseRouteValueAsInt(Nop.Web.Framework.Mvc.Routing.NopRoutingDefaults.RouteValue.TopicId);
                if (pageContext.TopicId > 0)
                    pageContext.PageType = CustomFormPageType.Topic;
            }
            else if (action.Equals("Index", StringComparison.InvariantCultureIgnoreCase) &&
                     controller.Equals("Home", StringComparison.InvariantCultureIgnoreCase))
            {
                // The home page has no entity ID, so its type is set without any further check.
                pageContext.PageType = CustomFormPageType.Home;
            }
            // Form page detection via RouteData
            else if (action.Equals("CustomFormPage", StringComparison.InvariantCultureIgnoreCase) &&
                     controller.Equals("CustomForm", StringComparison.InvariantCultureIgnoreCase))
            {
                // A form page leaves PageType as Other, so the fallback below still runs for it.
                // FormPageId stays 0 when the formId route value is missing or not numeric.
                pageContext.IsFormPage = true;
                pageContext.FormPageId = ParseRouteValueAsInt("formId");
            }

            // Page type not detected by route — try to determine from additionalData model type
            if (pageContext.PageType == CustomFormPageType.Other)
            {
                // Each recognised model type sets exactly one ID. Any other type, or null, leaves
                // the IDs as the route branches left them.
                switch (additionalData)
                {
                    case Nop.Web.Models.Catalog.ProductDetailsModel productModel:
                        pageContext.ProductId = productModel.Id;
                        break;
                    case Nop.Web.Models.Catalog.ProductDetailsModel.AddToCartModel addToCartModel:
                        pageContext.ProductId = addToCartModel.ProductId;
                        break;
                    case Nop.Web.Models.Catalog.ProductDetailsModel.ProductBreadcrumbModel breadcrumbModel:
                        pageContext.ProductId = breadcrumbModel.ProductId;
                        break;
                    case Nop.Web.Models.Catalog.CategoryModel categoryModel:
                        pageContext.CategoryId = categoryModel.Id;
                        break;
                    case Nop.Web.Models.Catalog.ManufacturerModel manufacturerModel:
                        pageContext.ManufacturerId = manufacturerModel.Id;
                        break;
                    case Nop.Web.Models.Topics.TopicModel topicModel:
                        pageContext.TopicId = topicModel.Id;
                        break;
                }

                // The type is chosen by priority: product, then category, manufacturer and topic,
                // and only a positive ID counts. For example, a CategoryModel with Id 5 and no
                // product ID gives Category, while all IDs at 0 keep Other.
                pageContext.PageType = pageContext.ProductId > 0
                    ? CustomFormPageType.Product
                    : pageContext.CategoryId > 0
                        ? CustomFormPageType.Category
                        : pageContext.ManufacturerId > 0
                            ? CustomFormPageType.Manufacturer
                            : pageContext.TopicId > 0
                                ? CustomFormPageType.Topic
                                : CustomFormPageType.Other;
            }

            // GetThisPageUrl with true includes the query string. A longer URL is cut to its first
            // MaxPageUrlLength characters.
            pageContext.PageUrl = _webHelper.GetThisPageUrl(true);
            if (!string.IsNullOrEmpty(pageContext.PageUrl) && pageContext.PageUrl.Length > CustomFormsDefaults.MaxPageUrlLength)
                pageContext.PageUrl = pageContext.PageUrl.Substring(0, CustomFormsDefaults.MaxPageUrlLength);

            return pageContext;
        }

        /// <inheritdoc />
        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
        {
            // A blank zone name cannot match any placement, so the method returns before any route
            // parsing or rule lookup.
            if (!_customFormsSettings.Enabled || string.IsNullOrWhiteSpace(widgetZone))
                return Content(string.Empty);

            // Invocations that carry a ProductOverviewModel are skipped outright, before the page
            // context is built or rules are queried.
            if (additionalData is Nop.Web.Models.Catalog.ProductOverviewModel)
                return Content(string.Empty);

            var pageContext = BuildPageContext(additionalData);
            var rules = await _customFormPlacementService.GetMatchingRulesAsync(widgetZone, pageContext);

            // Exclude rules that point to the form currently being viewed on a dedicated form page
            if (pageContext.IsFormPage)
                rules = rules.Where(rule => rule.FormId != pageContext.FormPageId).ToList();

            // An empty rule list means nothing is placed here, so no form lookup or license call
            // is made.
            if (!rules.Any())
                return Content(string.Empty);

            // The license is checked only after rules are found, so pages with no matching
            // placement never call the license service.
            if (await CheckLicenseAsync())
                return Content(string.Empty);

            // Collect query string values to allow pre-filling form fields from the URL
            var prefillValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Keys differing only in case overwrite each other, leaving the last one read. A
            // repeated parameter such as ?a=1&a=2 becomes the comma-joined string "1,2".
            foreach (var queryParam in HttpContext.Request.Query)
                prefillValues[queryParam.Key] = queryParam.Value.ToString();

            // Build the widget zone model containing all matching forms
            var model = new PublicWidgetZoneModel
            {
                WidgetZone = widgetZone
            };

            // Forms are added in rule order. A form referenced by two matching rules is built
            // twice, once with each rule.
            foreach (var rule in rules)
            {
                var form = await _customFormService.GetFormByIdAsync(rule.FormId);
                // The property pattern also rejects a null result, so a rule pointing at a deleted
                // form is skipped without error.
                if (form is { Published: true })
                    model.Forms.Add(await _customFormPublicModelFactory.PrepareCustomFormModelAsync(null, form, true, rule, pageContext, null, prefillValues));
            }

            // Reached when every matching rule pointed to a missing or unpublished form.
            if (!model.Forms.Any())
                return Content(string.Empty);

            // Written only in debug mode, and lists the IDs of the forms that will be rendered,
            // for example forms=3,7.
            await LogDebugAsync($"CustomFormsWidget: Invoked for widgetZone={widgetZone}, pageType={pageContext.PageType}, forms={string.Join(",", model.Forms.Select(formModel => formModel.Id))}");

            // Resolve view path based on the active theme
            var viewPath = await ResolveViewPathHelper.GetThemesPathAsync("Default/PublicInfo/WidgetZone");
            // The path is resolved against the active theme, so the theme's version of the view is
            // used.
            return await base.ViewAsync(viewPath, model);
        }

        #endregion
    }
}
