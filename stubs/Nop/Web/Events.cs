// Stand-in for the host's web events.
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Nop.Core.Domain.Seo;
using Nop.Web.Framework.Menu;
using Nop.Web.Models.Sitemap;

namespace Nop.Web.Framework.Events
{
    public class ModelPreparedEvent<T>(T model)
    {
        public T Model { get; } = model;
    }

    public class AdminMenuCreatedEvent(AdminMenuItem rootMenuItem)
    {
        public AdminMenuItem RootMenuItem { get; } = rootMenuItem;
    }

    public class GenericRoutingEvent(HttpContext httpContext, RouteValueDictionary routeValues, UrlRecord urlRecord)
    {
        public HttpContext HttpContext { get; } = httpContext;
        public RouteValueDictionary RouteValues { get; } = routeValues;
        public UrlRecord UrlRecord { get; } = urlRecord;
        public bool StopProcessing { get; set; }
    }

    public class SitemapCreatedEvent(IList<SitemapUrl> sitemapUrls)
    {
        public IList<SitemapUrl> SitemapUrls { get; } = sitemapUrls;
    }
}

namespace Nop.Web.Framework.Menu
{
    public class AdminMenuItem
    {
        public string SystemName { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public string IconClass { get; set; }
        public bool Visible { get; set; }
        public IList<AdminMenuItem> ChildNodes { get; set; } = [];
    }
}

namespace Nop.Web.Framework.Components
{
    public abstract class NopViewComponent : Microsoft.AspNetCore.Mvc.ViewComponent
    {
        /// <summary>
        /// Unlike the host's view component, this publishes no ModelPreparedEvent for the model
        /// before returning the view.
        /// </summary>
        protected Task<Microsoft.AspNetCore.Mvc.IViewComponentResult> ViewAsync<TModel>(string viewName, TModel model) =>
            Task.FromResult<Microsoft.AspNetCore.Mvc.IViewComponentResult>(View(viewName, model));
    }
}
