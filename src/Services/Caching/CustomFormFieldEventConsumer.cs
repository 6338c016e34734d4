/*
 * Each CustomFormField entity event clears the whole form-prefix cache, so cached form data is
 * rebuilt with the current field definitions.
 */
using MelveVo.Plugin.Misc.CustomForms.Domain;

using Nop.Services.Caching;

namespace MelveVo.Plugin.Misc.CustomForms.Services.Caching;

public class CustomFormFieldEventConsumer : CacheEventConsumer<CustomFormField>
{
    protected override async Task ClearCacheAsync(CustomFormField entity)
    {
        await RemoveByPrefixAsync(CustomFormCacheDefaults.FormPrefix);
    }
}
