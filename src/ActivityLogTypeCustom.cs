using Nop.Data;
using Nop.Services.Logging;

namespace MelveVo.Plugin.Misc.CustomForms;

/// <summary>
/// Named catalog of activity log event types logged by this plugin.
/// System keywords mirror by constant name under the
/// <c>MelveVo.CustomForms.</c> prefix
/// (e.g. <see cref="AddForm"/> = <c>MelveVo.CustomForms.AddForm</c>).
/// Install seeds exactly these keywords into the shared
/// <c>ActivityLogType</c> table, skipping any that already exist
/// (case-insensitive), and uninstall removes exactly these rows again.
/// </summary>
public static class ActivityLogTypeCustom
{
    /// <summary>
    /// System keyword for the "Add a new form" activity.
    /// </summary>
    public const string AddForm = CustomFormsDefaults.SystemName + ".AddForm";

    /// <summary>
    /// System keyword for the "Edit a form" activity.
    /// </summary>
    public const string EditForm = CustomFormsDefaults.SystemName + ".EditForm";

    /// <summary>
    /// System keyword for the "Delete a form" activity.
    /// </summary>
    public const string DeleteForm = CustomFormsDefaults.SystemName + ".DeleteForm";

    /// <summary>
    /// System keyword for the "Add a field" activity.
    /// </summary>
    public const string AddField = CustomFormsDefaults.SystemName + ".AddField";

    /// <summary>
    /// System keyword for the "Edit a field" activity.
    /// </summary>
    public const string EditField = CustomFormsDefaults.SystemName + ".EditField";

    /// <summary>
    /// System keyword for the "Delete a field" activity.
    /// </summary>
    public const string DeleteField = CustomFormsDefaults.SystemName + ".DeleteField";

    /// <summary>
    /// System keyword for the "Add a field value" activity.
    /// </summary>
    public const string AddFieldValue = CustomFormsDefaults.SystemName + ".AddFieldValue";

    /// <summary>
    /// System keyword for the "Edit a field value" activity.
    /// </summary>
    public const string EditFieldValue = CustomFormsDefaults.SystemName + ".EditFieldValue";

    /// <summary>
    /// System keyword for the "Delete a field value" activity.
    /// </summary>
    public const string DeleteFieldValue = CustomFormsDefaults.SystemName + ".DeleteFieldValue";

    /// <summary>
    /// System keyword for the "Add a placement" activity.
    /// </summary>
    public const string AddPlacement = CustomFormsDefaults.SystemName + ".AddPlacement";

    /// <summary>
    /// System keyword for the "Edit a placement" activity.
    /// </summary>
    public const string EditPlacement = CustomFormsDefaults.SystemName + ".EditPlacement";

    /// <summary>
    /// System keyword for the "Delete a placement" activity.
    /// </summary>
    public const string DeletePlacement = CustomFormsDefaults.SystemName + ".DeletePlacement";

    /// <summary>
    /// System keyword for the "Edit a submission" activity.
    /// </summary>
    public const string EditSubmission = CustomFormsDefaults.SystemName + ".EditSubmission";

    /// <summary>
    /// System keyword for the "Delete a submission" activity.
    /// </summary>
    public const string DeleteSubmission = CustomFormsDefaults.SystemName + ".DeleteSubmission";

    /// <summary>
    /// System keyword for the "Submit a form" storefront activity.
    /// </summary>
    public const string Submit = CustomFormsDefaults.SystemName + ".Submit";

    private const string ActivityLogTypeCategory = "Custom Forms";

    /// <summary>
    /// Activity log types registered by this plugin, in display order:
    /// system keyword, display name, and enabled state. Every type except
    /// the storefront submit activity is enabled by default.
    /// </summary>
    public static readonly (string Keyword, string Name, bool Enabled)[] Types =
    [
        (AddForm, "Add a new form", true),
        (EditForm, "Edit a form", true),
        (DeleteForm, "Delete a form", true),
        (AddField, "Add a field", true),
        (EditField, "Edit a field", true),
        (DeleteField, "Delete a field", true),
        (AddFieldValue, "Add a field value", true),
        (EditFieldValue, "Edit a field value", true),
        (DeleteFieldValue, "Delete a field value", true),
        (AddPlacement, "Add a placement", true),
        (EditPlacement, "Edit a placement", true),
        (DeletePlacement, "Delete a placement", true),
        (EditSubmission, "Edit a submission", true),
        (DeleteSubmission, "Delete a submission", true),
        (Submit, "Submit a form", false)
    ];

    /// <summary>
    /// Seed the activity log types on install, skipping any whose
    /// system keyword already exists (case-insensitive).
    /// </summary>
    /// <param name="customerActivityService">Activity log types reader.</param>
    /// <param name="activityLogTypeRepository">Activity log types repository.</param>
    /// <returns>A task that completes once the types are seeded.</returns>
    public static async Task InstallAsync(
        ICustomerActivityService customerActivityService,
        IRepository<Nop.Core.Domain.Logging.ActivityLogType> activityLogTypeRepository)
    {
        var existing = (await customerActivityService.GetAllActivityTypesAsync())
            .Select(type => type.SystemKeyword)
            .ToList();

        foreach (var (keyword, name, enabled) in Types)
        {
            if (!existing.Contains(keyword, StringComparer.InvariantCultureIgnoreCase))
            {
                await activityLogTypeRepository.InsertAsync(new Nop.Core.Domain.Logging.ActivityLogType
                {
                    SystemKeyword = keyword,
                    Name = name,
                    Enabled = enabled
                }, true);
            }
        }
    }

    /// <summary>
    /// Remove the plugin's activity log types from the shared
    /// <c>ActivityLogType</c> table on uninstall.
    /// </summary>
    /// <param name="customerActivityService">Activity log types reader.</param>
    /// <param name="activityLogTypeRepository">Activity log types repository.</param>
    /// <returns>A task that completes once the types are removed.</returns>
    public static async Task DeleteAsync(
        ICustomerActivityService customerActivityService,
        IRepository<Nop.Core.Domain.Logging.ActivityLogType> activityLogTypeRepository)
    {
        var systemKeywords = Types.Select(type => type.Keyword).ToList();

        var pluginTypes = (await customerActivityService.GetAllActivityTypesAsync())
            .Where(type => systemKeywords.Contains(type.SystemKeyword, StringComparer.InvariantCultureIgnoreCase))
            .ToList();

        foreach (var type in pluginTypes)
            await activityLogTypeRepository.DeleteAsync(type, true);
    }
}
