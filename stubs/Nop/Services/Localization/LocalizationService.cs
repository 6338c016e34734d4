// Stand-in for the host's localization: string resources per language, localized entity properties and the language list.
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Domain.Localization;
using Nop.Data;

namespace Nop.Services.Localization;

public interface ILocalizationService
{
    Task<string> GetResourceAsync(string resourceKey);
    Task<TPropType> GetLocalizedAsync<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector,
        int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where TEntity : BaseEntity;
    Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue, int? languageId = null) where TEnum : struct;
    Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null);
}

public interface ILocalizedEntityService
{
    Task SaveLocalizedValueAsync<T, TPropType>(T entity, Expression<Func<T, TPropType>> keySelector, TPropType localeValue, int languageId) where T : BaseEntity;
}

public interface ILanguageService
{
    Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0);
    string GetTwoLetterIsoLanguageName(Language language);
}

public class LocalizationService(IRepository<LocaleStringResource> resources, IRepository<LocalizedProperty> properties,
    IRepository<Language> languages, IServiceProvider services) : ILocalizationService, ILocalizedEntityService
{
    async Task<int> LanguageIdAsync(int? languageId) =>
        languageId ?? (await services.GetRequiredService<IWorkContext>().GetWorkingLanguageAsync())?.Id ?? 0;

    async Task<string> FindResourceAsync(string key, int? languageId)
    {
        var id = await LanguageIdAsync(languageId);
        return resources.Table.FirstOrDefault(r => r.LanguageId == id && r.ResourceName.Equals(key.Trim(), StringComparison.InvariantCultureIgnoreCase))?.ResourceValue;
    }

    public async Task<string> GetResourceAsync(string resourceKey) => await FindResourceAsync(resourceKey ?? "", null) ?? resourceKey;

    /// <summary>
    /// A selector whose body is not a member access fails here with InvalidCastException; the
    /// host's service throws ArgumentException.
    /// </summary>
    static string Member<T, TProp>(Expression<Func<T, TProp>> keySelector) =>
        ((MemberExpression)keySelector.Body).Member.Name;

    /// <summary>
    /// ensureTwoPublishedLanguages is ignored and language 0 is still looked up; the host reads no
    /// localized value unless the id is above zero and, when asked, at least two languages are
    /// published.
    /// </summary>
    public async Task<TPropType> GetLocalizedAsync<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector,
        int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where TEntity : BaseEntity
    {
        ArgumentNullException.ThrowIfNull(entity);
        var id = await LanguageIdAsync(languageId);
        var key = Member(keySelector);
        var value = properties.Table.FirstOrDefault(p => p.EntityId == entity.Id && p.LanguageId == id
            && p.LocaleKeyGroup == typeof(TEntity).Name && p.LocaleKey == key)?.LocaleValue;
        if (!string.IsNullOrEmpty(value))
            return (TPropType)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(TPropType)) ?? typeof(TPropType));
        return returnDefaultValue ? keySelector.Compile()(entity) : default;
    }

    public async Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue, int? languageId = null) where TEnum : struct =>
        await FindResourceAsync($"Enums.{typeof(TEnum).FullName}.{enumValue}", languageId)
        ?? Regex.Replace(enumValue.ToString(), "(?<=[a-z0-9])([A-Z])", " $1");

    public async Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> values, int? languageId = null)
    {
        foreach (var language in languages.Table.Where(l => languageId == null || l.Id == languageId).ToList())
        {
            var rows = resources.Table.Where(r => r.LanguageId == language.Id).ToLookup(r => r.ResourceName, StringComparer.InvariantCultureIgnoreCase);
            foreach (var (name, value) in values)
            {
                var row = rows[name].FirstOrDefault();
                if (row == null)
                    await resources.InsertAsync(new LocaleStringResource { LanguageId = language.Id, ResourceName = name, ResourceValue = value });
                else if (row.ResourceValue != value)
                {
                    row.ResourceValue = value;
                    await resources.UpdateAsync(row);
                }
            }
        }
    }

    public async Task SaveLocalizedValueAsync<T, TPropType>(T entity, Expression<Func<T, TPropType>> keySelector, TPropType localeValue, int languageId) where T : BaseEntity
    {
        var key = Member(keySelector);
        var value = Convert.ToString(localeValue, System.Globalization.CultureInfo.InvariantCulture);
        var row = properties.Table.FirstOrDefault(p => p.EntityId == entity.Id && p.LanguageId == languageId
            && p.LocaleKeyGroup == typeof(T).Name && p.LocaleKey == key);
        if (row != null && string.IsNullOrEmpty(value))
            await properties.DeleteAsync(row);
        else if (row != null && row.LocaleValue != value)
        {
            row.LocaleValue = value;
            await properties.UpdateAsync(row);
        }
        else if (row == null && !string.IsNullOrEmpty(value))
            await properties.InsertAsync(new LocalizedProperty { EntityId = entity.Id, LanguageId = languageId, LocaleKeyGroup = typeof(T).Name, LocaleKey = key, LocaleValue = value });
    }
}

public class LanguageService(IRepository<Language> languages) : ILanguageService
{
    /// <summary>
    /// storeId is ignored; the host keeps only languages mapped to that store when it is above
    /// zero.
    /// </summary>
    public Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0) =>
        Task.FromResult<IList<Language>>(languages.Table.Where(l => showHidden || l.Published).OrderBy(l => l.DisplayOrder).ThenBy(l => l.Id).ToList());

    public string GetTwoLetterIsoLanguageName(Language language) =>
        string.IsNullOrEmpty(language?.LanguageCulture) ? language?.UniqueSeoCode ?? "" : new System.Globalization.CultureInfo(language.LanguageCulture).TwoLetterISOLanguageName;
}
