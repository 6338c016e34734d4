// Stand-in for the host's routing types: route providers, route value names and the URL helper.
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Domain.Localization;
using Nop.Core.Infrastructure;
using Nop.Services.Events;
using Nop.Services.Seo;
using Nop.Web.Framework.Mvc.Routing;

namespace Nop.Web.Framework.Mvc.Routing
{
    public interface IRouteProvider
    {
        void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder);
        int Priority { get; }
    }

    public static class NopRoutingDefaults
    {
        public const string GenericUrlRouteName = "GenericUrl";

        public static class RouteValue
        {
            public const string Controller = "controller";
            public const string Action = "action";
            public const string Url = "url";
            public const string PermanentRedirect = "permanentRedirect";
            public const string SeName = "SeName";
            public const string CatalogSeName = "CatalogSeName";
            public const string Language = "language";
            public const string ProductId = "productId";
            public const string CategoryId = "categoryId";
            public const string ManufacturerId = "manufacturerId";
            public const string TopicId = "topicId";
        }
    }

    public class RouteUrlEvent
    {
        public Type EntityType { get; set; }
        public object Values { get; set; }
        public string Protocol { get; set; }
        public string Host { get; set; }
        public string Fragment { get; set; }
        public string Url { get; set; }
        public bool StopProcessing { get; set; }
    }

    public interface INopUrlHelper
    {
        string RouteUrl(string routeName, object values, string protocol = null, string host = null, string fragment = null);
        Task<string> RouteGenericUrlAsync<TEntity>(object values, string protocol = null, string host = null, string fragment = null) where TEntity : BaseEntity;
        Task<string> RouteGenericUrlAsync<TEntity>(TEntity entity, string protocol = null, string host = null, string fragment = null) where TEntity : BaseEntity;
    }

    public class NopUrlHelper(IHttpContextAccessor httpContextAccessor, LinkGenerator linkGenerator,
        IEventPublisher eventPublisher, IUrlRecordService urlRecordService, IWorkContext workContext) : INopUrlHelper
    {
        public string RouteUrl(string routeName, object values, string protocol = null, string host = null, string fragment = null)
        {
            var request = httpContextAccessor.HttpContext?.Request;
            var routeValues = new RouteValueDictionary(values);
            var pathBase = request?.PathBase ?? default;
            var hash = string.IsNullOrEmpty(fragment) ? default : new FragmentString("#" + fragment);
            return string.IsNullOrEmpty(protocol) && string.IsNullOrEmpty(host)
                ? linkGenerator.GetPathByRouteValues(routeName, routeValues, pathBase, hash)
                : linkGenerator.GetUriByRouteValues(routeName, routeValues, string.IsNullOrEmpty(protocol) ? request?.Scheme ?? "http" : protocol,
                    string.IsNullOrEmpty(host) ? request?.Host ?? default : new HostString(host), pathBase, hash);
        }

        public async Task<string> RouteGenericUrlAsync<TEntity>(object values, string protocol = null, string host = null, string fragment = null)
            where TEntity : BaseEntity
        {
            var routeEvent = new RouteUrlEvent { EntityType = typeof(TEntity), Values = values, Protocol = protocol, Host = host, Fragment = fragment };
            await eventPublisher.PublishAsync(routeEvent);
            return routeEvent.StopProcessing ? routeEvent.Url : RouteUrl(NopRoutingDefaults.GenericUrlRouteName, values, protocol, host, fragment);
        }

        public async Task<string> RouteGenericUrlAsync<TEntity>(TEntity entity, string protocol = null, string host = null, string fragment = null)
            where TEntity : BaseEntity
        {
            var seName = await urlRecordService.GetSeNameAsync(entity.Id, typeof(TEntity).Name,
                (await workContext.GetWorkingLanguageAsync()).Id, true, false);
            return await RouteGenericUrlAsync<TEntity>(new { SeName = seName }, protocol, host, fragment);
        }
    }
}

namespace Nop.Web.Infrastructure
{
    public abstract class BaseRouteProvider
    {
        protected string GetLanguageRoutePattern()
        {
            using var scope = EngineContext.Current.Resolve<IServiceScopeFactory>().CreateScope();
            // With SEO-friendly language URLs on, the segment is {language:length(2)} with no
            // default value, where the host's pattern also carries a default language code and a
            // parameter transformer.
            return scope.ServiceProvider.GetRequiredService<LocalizationSettings>().SeoFriendlyUrlsForLanguagesEnabled
                ? $"{{{NopRoutingDefaults.RouteValue.Language}:length(2)}}"
                : string.Empty;
        }
    }
}
