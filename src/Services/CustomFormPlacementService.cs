/*
 * Decides which custom form placements should render in a widget zone for the current page, store
 * and customer. Published placements are joined with their published forms and their target items
 * into flat rule objects, and that list is held in the static cache under one key. Each request
 * filters the cached rules by zone, then by store, role and date limits, then by page targets, and
 * sorts what remains. Category chains, per-product category and manufacturer ids, the store id and
 * the customer role ids are memoized in instance fields and reused for the life of the service
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.CustomForms.Domain;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Security;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Misc.CustomForms.Services;

/// <summary>
/// Selects active custom form placements.
/// </summary>
public class CustomFormPlacementService : ICustomFormPlacementService
{
    #region Fields

    private readonly ICustomFormService _customFormService;
    private readonly ICategoryService _categoryService;
    private readonly IManufacturerService _manufacturerService;
    private readonly ICustomerService _customerService;
    private readonly IAclService _aclService;
    private readonly IStoreMappingService _storeMappingService;
    private readonly IStaticCacheManager _staticCacheManager;
    private readonly IStoreContext _storeContext;
    private readonly IWorkContext _workContext;
    private readonly CatalogSettings _catalogSettings;

    /// <summary>
    /// Caps the ancestor walk at 20 ids, so a very deep or broken parent chain ends instead of
    /// querying without limit.
    /// </summary>
    private const int MaxCategoryDepth = 20;
    /// <summary>
    /// These dictionaries are plain caches with no expiry or locking, and they last as long as this
    /// service instance.
    /// </summary>
    private readonly Dictionary<int, IList<int>> _productCategoryCache = new();
    private readonly Dictionary<int, IList<int>> _productManufacturerCache = new();
    private readonly Dictionary<int, IList<int>> _categoryChainCache = new();
    /// <summary>
    /// Filled on the first IsRuleAvailableAsync call and never refreshed, so one instance assumes a
    /// single store and customer.
    /// </summary>
    private int? _currentStoreId;
    private IList<int> _customerRoleIds;

    #endregion

    #region Ctor

    public CustomFormPlacementService(ICustomFormService customFormService,
        ICategoryService categoryService,
        IManufacturerService manufacturerService,
        ICustomerService customerService,
        IAclService aclService,
        IStoreMappingService storeMappingService,
        IStaticCacheManager staticCacheManager,
        IStoreContext storeContext,
        IWorkContext workContext,
        CatalogSettings catalogSettings)
    {
        _customFormService = customFormService;
        _categoryService = categoryService;
        _manufacturerService = manufacturerService;
        _customerService = customerService;
        _aclService = aclService;
        _storeMappingService = storeMappingService;
        _staticCacheManager = staticCacheManager;
        _storeContext = storeContext;
        _workContext = workContext;
        _catalogSettings = catalogSettings;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Splits on commas, semicolons and spaces, drops tokens that are not positive integers, and
    /// removes duplicates while keeping first-seen order. For example, "3, 5;x 3 -1" gives 3, 5, 0,
    /// 3, -1 and then [3, 5]. Null or blank input gives an empty list, which callers read as "no
    /// restriction".
    /// </summary>
    public static List<int> ParseIds(string commaSeparatedIds)
    {
        if (string.IsNullOrWhiteSpace(commaSeparatedIds))
        {
            return new();
        }

        return commaSeparatedIds
            .Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(id => int.TryParse(id.Trim(), out var parsedId) ? parsedId : 0)
            .Where(id => id > 0)
            .Distinct()
            .ToList();
    }

    /// <summary>
    /// Returns the category followed by its ancestors, nearest first. For example, 12 with parent
    /// 7, and 7 with parent 0, gives [12, 7]. The result is cached by the starting id only.
    /// </summary>
    private async Task<IList<int>> GetCategoryChainAsync(int categoryId)
    {
        if (_categoryChainCache.TryGetValue(categoryId, out var cached))
        {
            return cached;
        }

        var result = new List<int>();
        var currentId = categoryId;
        var guard = 0;

        // The All check stops on a repeated id, so a cycle such as 4→9→4 yields [4, 9] rather than
        // looping.
        while (currentId > 0 && result.All(id => id != currentId) && guard < MaxCategoryDepth)
        {
            result.Add(currentId);
            var category = await _categoryService.GetCategoryByIdAsync(currentId);
            // A missing category maps to 0 and ends the chain.
            currentId = category?.ParentCategoryId ?? 0;
            guard++;
        }

        _categoryChainCache[categoryId] = result;
        return result;
    }

    /// <summary>
    /// Gets the distinct category ids mapped to the product, caching them per product id.
    /// </summary>
    private async Task<IList<int>> GetProductCategoryIdsAsync(int productId)
    {
        if (_productCategoryCache.TryGetValue(productId, out var cached))
        {
            return cached;
        }

        var productCategories = await _categoryService.GetProductCategoriesByProductIdAsync(productId);
        var result = productCategories.Select(pc => pc.CategoryId).Distinct().ToList();
        _productCategoryCache[productId] = result;
        return result;
    }

    /// <summary>
    /// Gets the distinct manufacturer ids mapped to the product, caching them per product id.
    /// </summary>
    private async Task<IList<int>> GetProductManufacturerIdsAsync(int productId)
    {
        if (_productManufacturerCache.TryGetValue(productId, out var cached))
        {
            return cached;
        }

        var productManufacturers = await _manufacturerService.GetProductManufacturersByProductIdAsync(productId);
        var result = productManufacturers.Select(pm => pm.ManufacturerId).Distinct().ToList();
        _productManufacturerCache[productId] = result;
        return result;
    }

    /// <summary>
    /// A direct hit in rule.CategoryIds always matches, and ancestors are checked only when
    /// IncludeSubcategories is set. With CategoryIds {7} and page category 12 whose parent is 7,
    /// the chain [12, 7] matches only if that flag is on. A non-positive id or an empty category
    /// set returns false before any database walk.
    /// </summary>
    private async Task<bool> IsCategoryMatchAsync(CustomFormPlacementRule rule, int categoryId)
    {
        if (categoryId <= 0 || !rule.CategoryIds.Any())
        {
            return false;
        }

        if (rule.CategoryIds.Contains(categoryId))
        {
            return true;
        }

        if (!rule.IncludeSubcategories)
        {
            return false;
        }

        var chain = await GetCategoryChainAsync(categoryId);
        return chain.Any(id => rule.CategoryIds.Contains(id));
    }

    #endregion

    #region Methods

    /// <summary>
    /// Returns an empty list early when no placements are published, which skips the form and item
    /// queries. Placement items for all placements are fetched in one call and grouped by placement
    /// id.
    /// </summary>
    public virtual async Task<IList<CustomFormPlacementRule>> LoadAllRulesAsync()
    {
        var rules = new List<CustomFormPlacementRule>();
        var placements = await _customFormService.GetAllPublishedPlacementsAsync();
        if (!placements.Any())
        {
            return rules;
        }

        // Forms are filtered to published ones and keyed by id, so placements pointing at an
        // unpublished form are dropped below.
        var forms = (await _customFormService.GetAllFormsAsync(true, 0, int.MaxValue - 1))
            .Where(form => form.Published)
            .ToDictionary(form => form.Id);
        var items = (await _customFormService.GetPlacementItemsByPlacementIdsAsync(placements.Select(p => p.Id).ToList()))
            .ToLookup(item => item.CustomFormPlacementId);

        foreach (var placement in placements)
        {
            // Placements with a blank widget zone or without a published form produce no rule.
            if (string.IsNullOrWhiteSpace(placement.WidgetZone) || !forms.TryGetValue(placement.CustomFormId, out var form))
            {
                continue;
            }

            // The lookup yields an empty sequence for a placement with no items, which leaves all
            // its target sets empty.
            var placementItems = items[placement.Id].ToList();
            // Form store and role ids are queried only when the form is limited to stores or
            // subject to ACL, and otherwise stay empty, meaning unrestricted. These queries run
            // once per placement inside the loop. Items are split by entity type into hash sets
            // for quick Contains checks.
            var rule = new CustomFormPlacementRule
            {
                PlacementId = placement.Id,
                FormId = form.Id,
                WidgetZone = placement.WidgetZone.Trim(),
                DisplayOrder = placement.DisplayOrder,
                FormDisplayOrder = form.DisplayOrder,
                ShowTitle = placement.ShowTitle,
                ShowDescription = placement.ShowDescription,
                FormStartUtc = form.StartDateUtc,
                FormEndUtc = form.EndDateUtc,
                StartUtc = placement.StartDateUtc,
                EndUtc = placement.EndDateUtc,
                FormStoreIds = form.LimitedToStores
                    ? (await _storeMappingService.GetStoresIdsWithAccessAsync(form)).ToList()
                    : new List<int>(),
                FormRoleIds = form.SubjectToAcl
                    ? (await _aclService.GetCustomerRoleIdsWithAccessAsync(form.Id, nameof(CustomForm))).ToList()
                    : new List<int>(),
                StoreIds = ParseIds(placement.StoreIds),
                RoleIds = ParseIds(placement.CustomerRoleIds),
                ProductIds = placementItems
                    .Where(i => i.EntityType == CustomFormPlacementItemType.Product)
                    .Select(i => i.EntityId)
                    .ToHashSet(),
                CategoryIds = placementItems
                    .Where(i => i.EntityType == CustomFormPlacementItemType.Category)
                    .Select(i => i.EntityId)
                    .ToHashSet(),
                ManufacturerIds = placementItems
                    .Where(i => i.EntityType == CustomFormPlacementItemType.Manufacturer)
                    .Select(i => i.EntityId)
                    .ToHashSet(),
                TopicIds = placementItems
                    .Where(i => i.EntityType == CustomFormPlacementItemType.Topic)
                    .Select(i => i.EntityId)
                    .ToHashSet(),
                ShowOnHomePage = placement.ShowOnHomePage,
                ApplyToCategoryPages = placement.ApplyToCategoryPages,
                ApplyToProductsOfCategories = placement.ApplyToProductsOfCategories,
                IncludeSubcategories = placement.IncludeSubcategories,
                ApplyToManufacturerPages = placement.ApplyToManufacturerPages,
                ApplyToProductsOfManufacturers = placement.ApplyToProductsOfManufacturers,
            };

            rules.Add(rule);
        }

        return rules;
    }

    /// <summary>
    /// LoadAllRulesAsync runs only on a cache miss, so edits to placements or forms appear only
    /// after this cache entry is removed or expires.
    /// </summary>
    public virtual async Task<IList<CustomFormPlacementRule>> GetAllRulesAsync()
    {
        var cacheKey = _staticCacheManager.PrepareKeyForDefaultCache(CustomFormsDefaults.PlacementRulesCacheKey);
        return await _staticCacheManager.GetAsync(cacheKey, async () => await LoadAllRulesAsync());
    }

    /// <summary>
    /// Null gives false. Form-level store and ACL limits are skipped when the catalog settings say
    /// to ignore them, but placement-level StoreIds and RoleIds are always enforced. An empty list
    /// means no limit, and role checks pass when any one customer role overlaps.
    /// </summary>
    public virtual async Task<bool> IsRuleAvailableAsync(CustomFormPlacementRule rule)
    {
        if (rule == null)
        {
            return false;
        }

        // The store and customer are resolved once per instance and reused for every later rule.
        _currentStoreId ??= (await _storeContext.GetCurrentStoreAsync()).Id;
        _customerRoleIds ??= await _customerService.GetCustomerRoleIdsAsync(await _workContext.GetCurrentCustomerAsync());
        var storeId = _currentStoreId.Value;
        var customerRoleIds = _customerRoleIds;
        var now = DateTime.UtcNow;
        if (!_catalogSettings.IgnoreStoreLimitations && rule.FormStoreIds.Any() && !rule.FormStoreIds.Contains(storeId))
        {
            return false;
        }

        if (!_catalogSettings.IgnoreAcl && rule.FormRoleIds.Any() && !rule.FormRoleIds.Intersect(customerRoleIds).Any())
        {
            return false;
        }

        if (rule.StoreIds.Any() && !rule.StoreIds.Contains(storeId))
        {
            return false;
        }

        if (rule.RoleIds.Any() && !rule.RoleIds.Intersect(customerRoleIds).Any())
        {
            return false;
        }

        // Both date bounds are inclusive against the current UTC time, and a missing bound is
        // open. A rule whose FormEndUtc equals now is still available.
        return (!rule.FormStartUtc.HasValue || rule.FormStartUtc.Value <= now) &&
            (!rule.FormEndUtc.HasValue || rule.FormEndUtc.Value >= now) &&
            (!rule.StartUtc.HasValue || rule.StartUtc.Value <= now) &&
            (!rule.EndUtc.HasValue || rule.EndUtc.Value >= now);
    }

    /// <summary>
    /// A blank zone or null context gives an empty list. The zone is trimmed and compared
    /// case-insensitively with the trimmed stored zone. Matches are sorted by placement order, then
    /// form order, then placement id, so ties keep a fixed order.
    /// </summary>
    public virtual async Task<IList<CustomFormPlacementRule>> GetMatchingRulesAsync(string widgetZone, CustomFormPageContext pageContext)
    {
        var result = new List<CustomFormPlacementRule>();
        if (string.IsNullOrWhiteSpace(widgetZone) || pageContext == null)
        {
            return result;
        }

        var rules = (await GetAllRulesAsync())
            .Where(rule => rule.WidgetZone.Equals(widgetZone.Trim(), StringComparison.InvariantCultureIgnoreCase))
            .ToList();

        if (!rules.Any())
        {
            return result;
        }

        foreach (var rule in rules)
        {
            // The && short-circuits, so page matching, which may hit the database, runs only for
            // rules that pass the availability checks.
            var matches = await IsRuleAvailableAsync(rule) && await IsPageAccessMatchAsync(rule, pageContext);
            if (matches)
            {
                result.Add(rule);
            }
        }

        return result
            .OrderBy(rule => rule.DisplayOrder)
            .ThenBy(rule => rule.FormDisplayOrder)
            .ThenBy(rule => rule.PlacementId)
            .ToList();
    }

    /// <summary>
    /// A rule whose HasTargets is false matches every page, whatever its type.
    /// </summary>
    private async Task<bool> IsPageAccessMatchAsync(CustomFormPlacementRule rule, CustomFormPageContext page)
    {
        if (!rule.HasTargets)
        {
            return true;
        }

        // On product pages, a direct product id match is checked first. Next come the product's
        // categories, when ApplyToProductsOfCategories is set, with ancestor matching through
        // IsCategoryMatchAsync. Last come its manufacturers, when ApplyToProductsOfManufacturers
        // is set. A non-positive product id never matches.
        if (page.PageType == CustomFormPageType.Product)
        {
            if (page.ProductId <= 0)
            {
                return false;
            }

            if (rule.ProductIds.Contains(page.ProductId))
            {
                return true;
            }

            if (rule.ApplyToProductsOfCategories && rule.CategoryIds.Any())
            {
                foreach (var categoryId in await GetProductCategoryIdsAsync(page.ProductId))
                {
                    if (await IsCategoryMatchAsync(rule, categoryId))
                    {
                        return true;
                    }
                }
            }

            return rule.ApplyToProductsOfManufacturers &&
                rule.ManufacturerIds.Any() &&
                (await GetProductManufacturerIdsAsync(page.ProductId)).Any(id => rule.ManufacturerIds.Contains(id));
        }

        // Manufacturer pages need the flag and an exact id. The home page depends only on
        // ShowOnHomePage. Topic pages need an exact id and no flag. Category pages need
        // ApplyToCategoryPages plus a category match, and any other page type gives false.
        return page.PageType switch
        {
            CustomFormPageType.Manufacturer =>
                rule.ApplyToManufacturerPages && page.ManufacturerId > 0 && rule.ManufacturerIds.Contains(page.ManufacturerId),
            CustomFormPageType.Home =>
                rule.ShowOnHomePage,
            CustomFormPageType.Topic =>
                page.TopicId > 0 && rule.TopicIds.Contains(page.TopicId),
            CustomFormPageType.Category =>
                rule.ApplyToCategoryPages && await IsCategoryMatchAsync(rule, page.CategoryId),
            _ => false
        };
    }

    #endregion
}
