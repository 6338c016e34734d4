using Nop.Core.Domain.Customers;
using Nop.Services.Security;

namespace MelveVo.Plugin.Misc.CustomForms.Infrastructure;

/// <summary>
/// CustomForms permission configuration manager for managing custom permission categories and assignments
/// </summary>
public class CustomFormsPermissionConfigManager : IPermissionConfigManager
{
    /// <summary>
    /// Permission SystemName for accessing Custom Form Submissions
    /// </summary>
    public const string MANAGE_SUBMISSIONS = "MelveVo.Plugin.Misc.CustomForms.ManageSubmissions";

    /// <summary>
    /// Contains all custom permission configurations.
    /// </summary>
    public IList<PermissionConfig> AllConfigs
    {
        get
        {
            return
            [
                new PermissionConfig
                (
                    "MelveVo.Plugin.Misc.CustomForms.ManageSubmissions",
                    "MelveVo - Custom Form - Manage Submissions",
                    "Custom Form Categories",
                    [NopCustomerDefaults.AdministratorsRoleName]
                )
            ];
        }
    }
}
