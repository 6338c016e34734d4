/*
 * Each CustomFormFieldValue entity event drops every entry under the form prefix, so cached forms
 * are rebuilt with the current field values.
 */
using MelveVo.Plugin.Misc.CustomForms.Domain;

using Nop.Services.Caching;

namespace MelveVo.Plugin.Misc.CustomForms.Services.Caching;

public class CustomFormFieldValueEventConsumer : CacheEventConsumer<CustomFormFieldValue>
{
    protected override async Task ClearCacheAsync(CustomFormFieldValue entity)
    {
        await RemoveByPrefixAsync(CustomFormCacheDefaults.FormPrefix);
    }
}
