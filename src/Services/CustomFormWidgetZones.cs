/*
 * Decides which storefront widget zones a custom form may use. A fixed catalogue of public zones,
 * grouped by page area, backs the listed-zone check. Any unlisted name is still supported unless
 * it starts with one of two blocked prefixes or equals a rejected zone. IsValidZoneName checks
 * only the name's shape and length, while IsSupportedZone checks only membership and rejections,
 * so a caller needing both must call both.
 */
using System.Text.RegularExpressions;

using Nop.Web.Framework.Infrastructure;

namespace MelveVo.Plugin.Misc.CustomForms.Services;

public static class CustomFormWidgetZones
{
    /// <summary>
    /// The anchors make the pattern cover the whole string, so only ASCII letters, digits,
    /// underscores and hyphens are allowed; spaces and dots fail.
    /// </summary>
    private static readonly Regex ZoneNameRegex = new("^[A-Za-z0-9_-]+$", RegexOptions.Compiled);
    /// <summary>
    /// Head-tag and body start and end zones, which IsSupportedZone refuses when they are entered
    /// by name.
    /// </summary>
    private static readonly string[] RejectedZoneNames =
    [
        PublicWidgetZones.HeadHtmlTag,
        PublicWidgetZones.BodyStartHtmlTagAfter,
        PublicWidgetZones.BodyEndHtmlTagBefore
    ];

    /// <summary>
    /// Builds new lists on every call, so a caller can change the result without affecting later
    /// calls; zones keep the order of the literals.
    /// </summary>
    public static IList<(string Area, IList<string> Zones)> GetZoneGroups()
    {
        return new List<(string Area, IList<string> Zones)>
        {
            ("Global", new List<string>
            {
                PublicWidgetZones.HeaderAfter,
                PublicWidgetZones.ContentBefore,
                PublicWidgetZones.MainColumnBefore,
                PublicWidgetZones.MainColumnAfter,
                PublicWidgetZones.ContentAfter,
                PublicWidgetZones.LeftSideColumnBefore,
                PublicWidgetZones.LeftSideColumnAfterCategoryNavigation,
                PublicWidgetZones.LeftSideColumnAfter,
                PublicWidgetZones.Footer
            }),
            ("Homepage", new List<string>
            {
                PublicWidgetZones.HomepageTop,
                PublicWidgetZones.HomepageBeforeCategories,
                PublicWidgetZones.HomepageBeforeProducts,
                PublicWidgetZones.HomepageBeforeBestSellers,
                PublicWidgetZones.HomepageBottom
            }),
            ("Product details", new List<string>
            {
                PublicWidgetZones.ProductDetailsAfterBreadcrumb,
                PublicWidgetZones.ProductDetailsTop,
                PublicWidgetZones.ProductDetailsBottom,
                PublicWidgetZones.ProductDetailsEssentialTop,
                PublicWidgetZones.ProductDetailsOverviewTop,
                PublicWidgetZones.ProductDetailsOverviewBottom,
                PublicWidgetZones.ProductDetailsEssentialBottom,
                PublicWidgetZones.ProductDetailsBeforeCollateral
            }),
            ("Category pages", new List<string>
            {
                PublicWidgetZones.CategoryDetailsAfterBreadcrumb,
                PublicWidgetZones.CategoryDetailsTop,
                PublicWidgetZones.CategoryDetailsBeforeSubcategories,
                PublicWidgetZones.CategoryDetailsBeforeFeaturedProducts,
                PublicWidgetZones.CategoryDetailsAfterFeaturedProducts,
                PublicWidgetZones.CategoryDetailsBeforeFilters,
                PublicWidgetZones.CategoryDetailsBeforeProductList,
                PublicWidgetZones.CategoryDetailsBottom
            }),
            ("Manufacturer pages", new List<string>
            {
                PublicWidgetZones.ManufacturerDetailsTop,
                PublicWidgetZones.ManufacturerDetailsBeforeFeaturedProducts,
                PublicWidgetZones.ManufacturerDetailsAfterFeaturedProducts,
                PublicWidgetZones.ManufacturerDetailsBeforeFilters,
                PublicWidgetZones.ManufacturerDetailsBeforeProductList,
                PublicWidgetZones.ManufacturerDetailsBottom
            }),
            ("Content pages", new List<string>
            {
                PublicWidgetZones.CustomerTopicDetailsTop,
                PublicWidgetZones.CustomerTopicDetailsBottom
            }),
            ("Checkout selectors", new List<string>
            {
                PublicWidgetZones.ContactUsTop,
                PublicWidgetZones.ContactUsBottom,
                PublicWidgetZones.VendorDetailsTop,
                PublicWidgetZones.VendorDetailsBottom,
                PublicWidgetZones.ProductsByTagTop,
                PublicWidgetZones.ProductsByTagBottom,
                PublicWidgetZones.ProductSearchPageBeforeResults,
                PublicWidgetZones.ProductSearchPageAfterResults,
                PublicWidgetZones.BlogPostPageBottom,
                PublicWidgetZones.CheckoutCompletedTop,
                PublicWidgetZones.CheckoutCompletedBottom,
                PublicWidgetZones.OrderDetailsPageBottom,
                PublicWidgetZones.OrderSummaryContentBefore,
                PublicWidgetZones.OrderSummaryContentAfter
            })
        };
    }

    public static bool IsListedZone(string? widgetZone)
    {
        if (string.IsNullOrWhiteSpace(widgetZone))
            return false;

        // Trims the input and ignores case, so surrounding spaces or different letter case still
        // match a listed zone; the catalogue is rebuilt on each call.
        return GetZoneGroups()
            .SelectMany(group => group.Zones)
            .Any(zone => zone.Equals(widgetZone.Trim(), StringComparison.InvariantCultureIgnoreCase));
    }

    /// <summary>
    /// Trims before both checks, so a 100-character name with leading spaces passes and 101 trimmed
    /// characters fail; a blank or null name fails before Trim runs.
    /// </summary>
    public static bool IsValidZoneName(string? widgetZone)
    {
        return !string.IsNullOrWhiteSpace(widgetZone) &&
            widgetZone.Trim().Length <= 100 &&
            ZoneNameRegex.IsMatch(widgetZone.Trim());
    }

    /// <summary>
    /// Listed zones are accepted outright; otherwise the blocked prefixes and the rejected names
    /// are refused and any other non-blank name is accepted, with no pattern or length check.
    /// </summary>
    public static bool IsSupportedZone(string? widgetZone)
    {
        if (string.IsNullOrWhiteSpace(widgetZone))
            return false;

        var zone = widgetZone.Trim();
        if (IsListedZone(zone))
            return true;

        // Runs only for unlisted names, so a listed zone sharing a prefix stays supported; an
        // unlisted "left_side_column_after_x" or "SmartUpsells_top" returns false because case is
        // ignored.
        if (zone.StartsWith("left_side_column_after_", StringComparison.InvariantCultureIgnoreCase) ||
            zone.StartsWith("smartupsells_", StringComparison.InvariantCultureIgnoreCase))
        {
            return false;
        }

        // Last test: an unlisted name with neither prefix is supported unless it equals, ignoring
        // case, one of the three rejected zones.
        return !RejectedZoneNames.Any(rejected => rejected.Equals(zone, StringComparison.InvariantCultureIgnoreCase));
    }
}
