/*
 * Any CustomForm entity event handled here removes every cached entry under the shared form
 * prefix, not just that form's entries.
 */
using MelveVo.Plugin.Misc.CustomForms.Domain;

using Nop.Services.Caching;

namespace MelveVo.Plugin.Misc.CustomForms.Services.Caching;

public class CustomFormEventConsumer : CacheEventConsumer<CustomForm>
{
    protected override async Task ClearCacheAsync(CustomForm entity)
    {
        await RemoveByPrefixAsync(CustomFormCacheDefaults.FormPrefix);
    }
}
