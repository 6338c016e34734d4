// Stand-in for the host's web framework registration.
using Microsoft.Extensions.DependencyInjection;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Factories;
using Nop.Web.Framework.Factories;
using Nop.Web.Framework.Mvc.Routing;

namespace Nop.Web.Framework;

public static class WebFrameworkServiceCollectionExtensions
{
    public static IServiceCollection AddNopWebFramework(this IServiceCollection services)
    {
        services.AddHttpContextAccessor();
        services.AddScoped<INopUrlHelper, NopUrlHelper>();
        services.AddScoped<WebModelFactory>();
        services.AddScoped<ILocalizedModelFactory>(sp => sp.GetRequiredService<WebModelFactory>());
        services.AddScoped<IAclSupportedModelFactory>(sp => sp.GetRequiredService<WebModelFactory>());
        services.AddScoped<IStoreMappingSupportedModelFactory>(sp => sp.GetRequiredService<WebModelFactory>());
        services.AddScoped<ISitemapModelFactory, SitemapModelFactory>();
        services.AddScoped<IBaseAdminModelFactory, BaseAdminModelFactory>();
        return services;
    }
}
