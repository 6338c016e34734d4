// Stand-in for the host's service registration: each service class of the Nop.Services stand-ins, scoped, under its service interfaces.
using Microsoft.Extensions.DependencyInjection;

namespace Nop.Services;

public static class ServicesServiceCollectionExtensions
{
    static bool Ours(Type type) => type.Namespace?.StartsWith("Nop.Services.") == true && type.Namespace != "Nop.Services.Events";

    public static IServiceCollection AddNopServices(this IServiceCollection services)
    {
        foreach (var type in typeof(ServicesServiceCollectionExtensions).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && Ours(t)))
            foreach (var contract in type.GetInterfaces().Where(Ours))
                services.AddScoped(contract, type);
        return services;
    }
}
