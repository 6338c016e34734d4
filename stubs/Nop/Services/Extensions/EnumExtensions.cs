// Stand-in for the host's enum extensions: an enum's values as a select list with localized names.
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace Nop.Services.Extensions;

public static class EnumExtensions
{
    public static async Task<IList<SelectListItem>> ToSelectListAsync<TEnum>(this TEnum enumObj, bool markCurrentAsSelected = true, bool useLocalization = true) where TEnum : struct, Enum
    {
        var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
        var items = new List<SelectListItem>();
        // Without localization the raw value name is shown; the host splits it into words.
        foreach (var value in Enum.GetValues<TEnum>())
            items.Add(new SelectListItem(useLocalization ? await localizationService.GetLocalizedEnumAsync(value) : value.ToString(),
                Convert.ToInt32(value).ToString(), markCurrentAsSelected && value.Equals(enumObj)));
        return items;
    }
}
