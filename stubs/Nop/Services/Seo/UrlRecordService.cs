// Stand-in for the host's URL records: one active slug per entity and language, slugs made unique.
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Domain.Seo;
using Nop.Data;

namespace Nop.Services.Seo;

public static class NopSeoDefaults
{
    public const int SearchEngineNameLength = 200;
}

public interface IUrlRecordService
{
    Task<string> GetSeNameAsync<T>(T entity, int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where T : BaseEntity, ISlugSupported;
    Task<string> GetSeNameAsync(int entityId, string entityName, int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true);
    Task<string> GetActiveSlugAsync(int entityId, string entityName, int languageId);
    Task<string> ValidateSeNameAsync<T>(T entity, string seName, string name, bool ensureNotEmpty) where T : BaseEntity, ISlugSupported;
    Task SaveSlugAsync<T>(T entity, string slug, int languageId) where T : BaseEntity, ISlugSupported;
    Task DeleteUrlRecordsAsync(IList<UrlRecord> urlRecords);
}

public class UrlRecordService(IRepository<UrlRecord> urlRecords, IServiceProvider services) : IUrlRecordService
{
    public Task<string> GetSeNameAsync<T>(T entity, int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where T : BaseEntity, ISlugSupported =>
        GetSeNameAsync(entity.Id, typeof(T).Name, languageId, returnDefaultValue, ensureTwoPublishedLanguages);

    /// <summary>
    /// ensureTwoPublishedLanguages is ignored here. The host's service uses it to skip the
    /// per-language slug unless at least two languages are published.
    /// </summary>
    public async Task<string> GetSeNameAsync(int entityId, string entityName, int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true)
    {
        languageId ??= (await services.GetRequiredService<IWorkContext>().GetWorkingLanguageAsync())?.Id ?? 0;
        var result = languageId > 0 ? await GetActiveSlugAsync(entityId, entityName, languageId.Value) : "";
        return string.IsNullOrEmpty(result) && returnDefaultValue ? await GetActiveSlugAsync(entityId, entityName, 0) : result;
    }

    public Task<string> GetActiveSlugAsync(int entityId, string entityName, int languageId) =>
        Task.FromResult(urlRecords.Table.FirstOrDefault(u => u.EntityId == entityId && u.EntityName == entityName && u.LanguageId == languageId && u.IsActive)?.Slug ?? "");

    UrlRecord GetBySlug(string slug) =>
        urlRecords.Table.OrderByDescending(u => u.IsActive).FirstOrDefault(u => u.Slug.Equals(slug, StringComparison.InvariantCultureIgnoreCase));

    /// <summary>
    /// The host's version also rejects reserved slugs and transliterates names. Here the name is
    /// only reduced to letters and digits joined by hyphens.
    /// </summary>
    public async Task<string> ValidateSeNameAsync<T>(T entity, string seName, string name, bool ensureNotEmpty) where T : BaseEntity, ISlugSupported
    {
        var slug = Regex.Replace((string.IsNullOrWhiteSpace(seName) ? name : seName) ?? "", @"[^\p{L}\p{N}]+", "-").Trim('-').ToLowerInvariant();
        if (slug.Length > NopSeoDefaults.SearchEngineNameLength)
            slug = slug[..NopSeoDefaults.SearchEngineNameLength];
        if (string.IsNullOrEmpty(slug) && ensureNotEmpty)
            slug = entity.Id.ToString();
        if (string.IsNullOrEmpty(slug))
            return slug;
        var unique = slug;
        for (var i = 2; GetBySlug(unique) is { } other && !(other.EntityId == entity.Id && other.EntityName == typeof(T).Name); i++)
            unique = $"{slug}-{i}";
        return unique;
    }

    public async Task SaveSlugAsync<T>(T entity, string slug, int languageId) where T : BaseEntity, ISlugSupported
    {
        var own = urlRecords.Table.Where(u => u.EntityId == entity.Id && u.EntityName == typeof(T).Name && u.LanguageId == languageId).ToList();
        foreach (var record in own.Where(u => u.IsActive && !u.Slug.Equals(slug, StringComparison.InvariantCultureIgnoreCase)))
        {
            record.IsActive = false;
            await urlRecords.UpdateAsync(record);
        }
        if (string.IsNullOrEmpty(slug))
            return;
        var same = own.FirstOrDefault(u => u.Slug.Equals(slug, StringComparison.InvariantCultureIgnoreCase));
        if (same == null)
            await urlRecords.InsertAsync(new UrlRecord { EntityId = entity.Id, EntityName = typeof(T).Name, Slug = slug, LanguageId = languageId, IsActive = true });
        else if (!same.IsActive)
        {
            same.IsActive = true;
            await urlRecords.UpdateAsync(same);
        }
    }

    public async Task DeleteUrlRecordsAsync(IList<UrlRecord> records)
    {
        foreach (var record in records)
            await urlRecords.DeleteAsync(record);
    }
}
