using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Nop.Core.Infrastructure;
using Nop.Web.Framework.Mvc.Routing;
using Nop.Web.Infrastructure;

namespace MelveVo.Plugin.Misc.CustomForms.Infrastructure;

/// <summary>
/// Represents plugin route provider for registering plugin routes
/// </summary>
public class GenericUrlRouteProvider : BaseRouteProvider, IRouteProvider
{
    /// <summary>
    /// Register routes.
    /// </summary>
    /// <param name="endpointRouteBuilder"></param>
    public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
    {
       
        endpointRouteBuilder.MapControllerRoute(
            name:"MelveVo.CustomForms.FormPage",
            pattern: $"{GetLanguageRoutePattern()}/{{{NopRoutingDefaults.RouteValue.SeName}}}",
            defaults: new { controller = "CustomForm", action = "CustomFormPage" });

    }

    /// <summary>
    /// Gets the route provider priority value when multiple route provider implementations are present.
    /// </summary>
    public int Priority => -1000001;
}
