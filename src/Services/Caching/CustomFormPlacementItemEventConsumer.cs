/*
 * Each CustomFormPlacementItem entity event clears every cached entry under the form prefix, so
 * cached placement lookups are rebuilt with current items.
 */
using MelveVo.Plugin.Misc.CustomForms.Domain;

using Nop.Services.Caching;

namespace MelveVo.Plugin.Misc.CustomForms.Services.Caching;

public class CustomFormPlacementItemEventConsumer : CacheEventConsumer<CustomFormPlacementItem>
{
    protected override async Task ClearCacheAsync(CustomFormPlacementItem entity)
    {
        await RemoveByPrefixAsync(CustomFormCacheDefaults.FormPrefix);
    }
}
