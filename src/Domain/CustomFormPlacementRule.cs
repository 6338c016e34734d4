/*
 * Gathers a placement and its form into a single set of values used to decide whether and where a
 * form is shown. Each date, store list and role list appears twice: once with a Form prefix and
 * once without. The targeted product, category, manufacturer and topic ids are held in hash sets.
 */
namespace MelveVo.Plugin.Misc.CustomForms.Domain;

public class CustomFormPlacementRule
{
    public int PlacementId { get; set; }

    public int FormId { get; set; }

    public string WidgetZone { get; set; }

    public int DisplayOrder { get; set; }

    public int FormDisplayOrder { get; set; }

    public bool ShowTitle { get; set; }

    public bool ShowDescription { get; set; }

    public DateTime? FormStartUtc { get; set; }

    public DateTime? FormEndUtc { get; set; }

    public DateTime? StartUtc { get; set; }

    public DateTime? EndUtc { get; set; }

    public bool ShowOnHomePage { get; set; }

    public bool ApplyToCategoryPages { get; set; }

    public bool ApplyToProductsOfCategories { get; set; }

    public bool IncludeSubcategories { get; set; }

    public bool ApplyToManufacturerPages { get; set; }

    public bool ApplyToProductsOfManufacturers { get; set; }

    /// <summary>
    /// Every collection starts empty rather than null, so reads like HasTargets work until a caller
    /// assigns null.
    /// </summary>
    public List<int> FormStoreIds { get; set; } = [];

    public List<int> FormRoleIds { get; set; } = [];

    public List<int> StoreIds { get; set; } = [];

    public List<int> RoleIds { get; set; } = [];

    /// <summary>
    /// Hash sets keep each target id once and give quick Contains checks.
    /// </summary>
    public HashSet<int> ProductIds { get; set; } = [];

    public HashSet<int> CategoryIds { get; set; } = [];

    public HashSet<int> ManufacturerIds { get; set; } = [];

    public HashSet<int> TopicIds { get; set; } = [];

    /// <summary>
    /// True when the home page flag is set or any id set is non-empty. The Apply flags are not
    /// counted: with ShowOnHomePage false, CategoryIds {5} gives true, while all sets empty plus
    /// ApplyToCategoryPages true gives false.
    /// </summary>
    public bool HasTargets =>
        ShowOnHomePage ||
        ProductIds.Any() ||
        CategoryIds.Any() ||
        ManufacturerIds.Any() ||
        TopicIds.Any();
}
