/*
 * Each CustomFormPlacement entity event removes every form-prefix cache entry, so cached placement
 * lookups are rebuilt from the stored placement rows.
 */
using MelveVo.Plugin.Misc.CustomForms.Domain;

using Nop.Services.Caching;

namespace MelveVo.Plugin.Misc.CustomForms.Services.Caching;

public class CustomFormPlacementEventConsumer : CacheEventConsumer<CustomFormPlacement>
{
    protected override async Task ClearCacheAsync(CustomFormPlacement entity)
    {
        await RemoveByPrefixAsync(CustomFormCacheDefaults.FormPrefix);
    }
}
