// Stand-in for the host's setting service: each property of a settings class is a Setting row "class.property" (strings as is, other values as JSON).
using System.Text.Json;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Configuration;
using Nop.Data;

namespace Nop.Services.Configuration;

// settings are read from the store on each load, so nothing is cached under this key here
public static class NopSettingsDefaults
{
    public static CacheKey SettingsAllAsDictionaryCacheKey => new("host.settings.all");
}

public interface ISettingService
{
    ISettings LoadSetting(Type type);
    Task<T> LoadSettingAsync<T>() where T : ISettings, new();
    Task SaveSettingAsync<T>(T settings) where T : ISettings, new();
    Task DeleteSettingAsync<T>() where T : ISettings, new();
}

public class SettingService(IRepository<Setting> settings) : ISettingService
{
    static string Key(Type type, string property) => $"{type.Name}.{property}".ToLowerInvariant();
    static IEnumerable<System.Reflection.PropertyInfo> Props(Type type) => type.GetProperties().Where(p => p.CanRead && p.CanWrite);

    public ISettings LoadSetting(Type type)
    {
        var result = (ISettings)Activator.CreateInstance(type);
        var rows = settings.Table.ToList();
        // Non-string values are read here, and written in SaveSettingAsync, as JSON, where the
        // host's setting service uses the property type's converter; an enum is therefore stored
        // as its number here, e.g. 2, but as its name in the host.
        foreach (var p in Props(type))
            if (rows.FirstOrDefault(s => s.Name == Key(type, p.Name)) is { } row)
                p.SetValue(result, p.PropertyType == typeof(string) ? row.Value : JsonSerializer.Deserialize(row.Value, p.PropertyType));
        return result;
    }

    public Task<T> LoadSettingAsync<T>() where T : ISettings, new() => Task.FromResult((T)LoadSetting(typeof(T)));

    public async Task SaveSettingAsync<T>(T value) where T : ISettings, new()
    {
        foreach (var p in Props(typeof(T)))
        {
            var key = Key(typeof(T), p.Name);
            var v = p.GetValue(value);
            var text = p.PropertyType == typeof(string) ? (string)v : JsonSerializer.Serialize(v, p.PropertyType);
            var row = settings.Table.FirstOrDefault(s => s.Name == key);
            if (row == null)
                await settings.InsertAsync(new Setting { Name = key, Value = text });
            else if (row.Value != text)
            {
                row.Value = text;
                await settings.UpdateAsync(row);
            }
        }
    }

    public async Task DeleteSettingAsync<T>() where T : ISettings, new()
    {
        // This removes every row under the lowercased class-name prefix, even one that matches no
        // property, where the host removes only the rows keyed by the class's properties.
        var prefix = typeof(T).Name.ToLowerInvariant() + ".";
        foreach (var row in settings.Table.Where(s => s.Name.StartsWith(prefix)).ToList())
            await settings.DeleteAsync(row);
    }
}
