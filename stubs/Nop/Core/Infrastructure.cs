// Stand-in for the host's engine: service resolution, start-up hook, file provider and the core/data registration.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Caching;
using Nop.Data;
using Nop.Data.Migrations;
using Nop.Services.Events;

namespace Nop.Core.Infrastructure;

public class EngineContext
{
    public static EngineContext Current { get; } = new();

    public IServiceProvider ServiceProvider { get; set; }

    public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

    public object Resolve(Type type) =>
        (new HttpContextAccessor().HttpContext?.RequestServices ?? ServiceProvider).GetService(type);
}

public interface INopStartup
{
    void ConfigureServices(IServiceCollection services, IConfiguration configuration);
    void Configure(IApplicationBuilder application);
    int Order { get; }
}

public interface INopFileProvider
{
    string MapPath(string path);
    bool FileExists(string filePath);
}

// roots are searched in order; a path found under none maps to the first root
public class NopFileProvider(params string[] roots) : INopFileProvider
{
    public string MapPath(string path)
    {
        var paths = roots.Select(r => Path.Combine(r, path.TrimStart('~', '/').Replace('/', Path.DirectorySeparatorChar))).ToList();
        return paths.FirstOrDefault(File.Exists) ?? paths[0];
    }

    public bool FileExists(string filePath) => File.Exists(filePath);
}

public static class CoreDataServiceCollectionExtensions
{
    public static IServiceCollection AddNopCoreData(this IServiceCollection services)
    {
        services.AddHttpContextAccessor();
        services.AddMemoryCache();
        services.AddSingleton<IStaticCacheManager, MemoryCacheManager>();
        services.AddSingleton<InMemoryStore>();
        services.AddScoped(typeof(IRepository<>), typeof(EntityRepository<>));
        services.AddScoped<IEventPublisher, EventPublisher>();
        services.AddSingleton<IMigrationManager, MigrationManager>();
        services.AddSingleton<INopFileProvider>(sp => new NopFileProvider(sp.GetRequiredService<IWebHostEnvironment>().ContentRootPath));
        return services;
    }
}
