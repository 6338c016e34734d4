// Stand-in for the host's start-up: registers the host, its libraries and the plug-in, maps the routes, seeds and installs.
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Primitives;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Services;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Security;
using Nop.Web.Controllers;
using Nop.Web.Framework;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Menu;
using Nop.Web.Framework.Mvc.Routing;

namespace Nop.Web;

public static class HostSetup
{
    public static void AddHost(this WebApplicationBuilder builder)
    {
        builder.Logging.ClearProviders().AddConsole();
        var services = builder.Services;
        var plugin = new PluginHost(builder.Environment.ContentRootPath, builder.Configuration["Host:PluginPath"]);
        services.AddSingleton(plugin);
        services.AddNopCoreData().AddNopServices().AddNopWebFramework();
        services.AddScoped<IStoreContext, StoreContext>().AddScoped<IWorkContext, WorkContext>().AddScoped<SlugRouteTransformer>();
        //Challenge() sends the visitor to the sign-in stand-in
        services.AddAuthentication("host").AddCookie("host", o => { o.LoginPath = "/login"; o.ReturnUrlParameter = "returnUrl"; });
        services.AddControllersWithViews()
            .ConfigureApplicationPartManager(m =>
            {
                if (!m.ApplicationParts.Any(p => p.Name == plugin.Assembly.GetName().Name))
                    m.ApplicationParts.Add(new AssemblyPart(plugin.Assembly));
            })
            .AddRazorRuntimeCompilation(o =>
            {
                //the plug-in's files are reached as ~/Plugins/<SystemName>/..., and its folder is a view root too
                var folder = new PhysicalFileProvider(plugin.Folder);
                o.FileProviders.Add(new PrefixFileProvider(plugin.UrlPath + "/", folder));
                o.FileProviders.Add(folder);
            });
        foreach (var startup in plugin.Instances<INopStartup>().OrderBy(s => s.Order))
            startup.ConfigureServices(services, builder.Configuration);
        foreach (var type in new[] { typeof(BaseEntity).Assembly, plugin.Assembly, typeof(HostSetup).Assembly }.SelectMany(a => a.GetTypes())
            .Where(t => t is { IsClass: true, IsAbstract: false, ContainsGenericParameters: false }))
        {
            foreach (var consumer in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConsumer<>)))
                services.AddScoped(consumer, type);
            if (typeof(ISettings).IsAssignableFrom(type))
                services.AddScoped(type, sp => sp.GetRequiredService<ISettingService>().LoadSetting(type));
        }
    }

    public static async Task StartHostAsync(this WebApplication app)
    {
        EngineContext.Current.ServiceProvider = app.Services;
        var plugin = app.Services.GetRequiredService<PluginHost>();
        app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(plugin.Folder), RequestPath = plugin.UrlPath });
        app.UseRouting();
        app.Use(async (context, next) =>
        {
            await context.RequestServices.GetRequiredService<IWorkContext>().GetCurrentCustomerAsync();
            await next();
        });
        foreach (var startup in plugin.Instances<INopStartup>().OrderBy(s => s.Order))
            startup.Configure(app);
        app.MapControllers();
        app.MapControllerRoute("areas", "{area:exists}/{controller=Home}/{action=Index}/{id?}");
        var slug = $"{{{NopRoutingDefaults.RouteValue.SeName}}}";
        app.MapDynamicControllerRoute<SlugRouteTransformer>(slug);
        app.Map(slug, () => Results.NotFound())
            .WithMetadata(new RouteNameMetadata(NopRoutingDefaults.GenericUrlRouteName), new SuppressMatchingMetadata());
        foreach (var provider in plugin.Instances<IRouteProvider>().OrderByDescending(p => p.Priority))
            provider.RegisterRoutes(app);

        //seed and install within a stand-in request, so that the services see a store location
        var uri = new Uri((app.Configuration["urls"] ?? "http://127.0.0.1:5080").Split(';')[0].Replace("://+", "://127.0.0.1").Replace("://*", "://127.0.0.1"));
        await using var scope = app.Services.CreateAsyncScope();
        var accessor = app.Services.GetRequiredService<IHttpContextAccessor>();
        accessor.HttpContext = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
        accessor.HttpContext.Request.Scheme = uri.Scheme;
        accessor.HttpContext.Request.Host = new HostString(uri.Authority);
        await Seed.RunAsync(scope.ServiceProvider, uri.GetLeftPart(UriPartial.Authority) + "/");
        if (string.IsNullOrEmpty(await plugin.InstalledVersionAsync(scope.ServiceProvider)))
            await plugin.InstallAsync(scope.ServiceProvider);
        accessor.HttpContext = null;
    }

    //renders the given zones with the active widget plug-in, passing the page model
    public static async Task<IHtmlContent> ZonesAsync(this IHtmlHelper html, object model, params string[] zones)
    {
        var context = html.ViewContext;
        var services = context.HttpContext.RequestServices;
        var result = new HtmlContentBuilder();
        if (await services.GetRequiredService<PluginHost>().ActiveWidgetAsync(services) is not { } widget)
            return result;
        var widgetZones = await widget.GetWidgetZonesAsync();
        var helper = services.GetRequiredService<IViewComponentHelper>();
        //the plug-in names its views from its root, so components run as if called from the root
        ((IViewContextAware)helper).Contextualize(new ViewContext(context, context.View, context.ViewData, context.Writer) { ExecutingFilePath = "/" });
        foreach (var zone in zones.Where(z => widgetZones.Contains(z, StringComparer.InvariantCultureIgnoreCase)))
            result.AppendHtml(await helper.InvokeAsync(widget.GetWidgetViewComponent(zone), new { widgetZone = zone, additionalData = model }));
        return result;
    }

    //the admin menu: the host's pages, then what the consumers of AdminMenuCreatedEvent add
    public static async Task<IHtmlContent> AdminMenuAsync(this IHtmlHelper html)
    {
        var services = html.ViewContext.HttpContext.RequestServices;
        var root = new AdminMenuItem { SystemName = "Home", Title = "Dashboard", Url = "/Admin", Visible = true };
        if (await services.GetRequiredService<IPermissionService>().AuthorizeAsync(StandardPermission.Configuration.MANAGE_SETTINGS))
            foreach (var (title, url) in new[] { ("Plugins", "/Admin/Plugins"), ("Customers", "/Admin/Customer/List"), ("Queued e-mails", "/Admin/QueuedEmail/List"), ("Activity log", "/Admin/ActivityLog/List") })
                root.ChildNodes.Add(new AdminMenuItem { SystemName = title, Title = title, Url = url, Visible = true });
        await services.GetRequiredService<IEventPublisher>().PublishAsync(new AdminMenuCreatedEvent(root));
        return new HtmlString(MenuHtml([root]));
    }

    static string MenuHtml(IEnumerable<AdminMenuItem> items) => !items.Any(i => i.Visible) ? "" : "<ul>" + string.Concat(items.Where(i => i.Visible).Select(i =>
        $"<li>{(string.IsNullOrEmpty(i.Url) ? Encode(i.Title) : $"<a href=\"{Encode(i.Url.Contains(':') || i.Url.StartsWith('/') ? i.Url : "/" + i.Url)}\">{Encode(i.Title)}</a>")}{MenuHtml(i.ChildNodes)}</li>")) + "</ul>";

    static string Encode(string text) => System.Net.WebUtility.HtmlEncode(text);
}

public class PrefixFileProvider(string prefix, IFileProvider inner) : IFileProvider
{
    string Inner(string path)
    {
        path = "/" + path.TrimStart('~', '/');
        return path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? path[(prefix.Length - 1)..] : null;
    }

    public IFileInfo GetFileInfo(string subpath) => Inner(subpath) is { } p ? inner.GetFileInfo(p) : new NotFoundFileInfo(subpath);
    public IDirectoryContents GetDirectoryContents(string subpath) => Inner(subpath) is { } p ? inner.GetDirectoryContents(p) : NotFoundDirectoryContents.Singleton;
    public IChangeToken Watch(string filter) => Inner(filter) is { } p ? inner.Watch(p) : NullChangeToken.Singleton;
}
