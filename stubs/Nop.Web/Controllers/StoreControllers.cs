// Stand-in for the host's storefront pages: home, slug routing, catalog, product and topic pages, account, sitemap, files, sign-in.
using System.Xml.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Routing;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Topics;
using Nop.Data;
using Nop.Services.Customers;
using Nop.Services.Events;
using Nop.Services.Helpers;
using Nop.Services.Media;
using Nop.Services.Seo;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.Routing;
using Nop.Web.Models.Catalog;
using Nop.Web.Models.Customer;
using Nop.Web.Models.Sitemap;
using Nop.Web.Models.Topics;
using RouteValue = Nop.Web.Framework.Mvc.Routing.NopRoutingDefaults.RouteValue;

namespace Nop.Web.Controllers;

//a slug names a host page (product, category, manufacturer, topic) or, through GenericRoutingEvent, a page of a plug-in
public class SlugRouteTransformer(IRepository<UrlRecord> urlRecords, IEventPublisher eventPublisher) : DynamicRouteValueTransformer
{
    public override async ValueTask<RouteValueDictionary> TransformAsync(HttpContext httpContext, RouteValueDictionary values)
    {
        var slug = values[RouteValue.SeName]?.ToString();
        // An inactive slug is routed to its entity like an active one, whereas nopCommerce
        // permanently redirects it to the entity's active slug.
        var urlRecord = urlRecords.Table.OrderByDescending(u => u.IsActive).FirstOrDefault(u => string.Equals(u.Slug, slug, StringComparison.InvariantCultureIgnoreCase));
        if (urlRecord == null)
            return null;
        (string Controller, string Action, string Key) page = urlRecord.EntityName switch
        {
            nameof(Product) => ("Product", "Product", RouteValue.ProductId),
            nameof(Category) => ("Catalog", "Category", RouteValue.CategoryId),
            nameof(Manufacturer) => ("Catalog", "Manufacturer", RouteValue.ManufacturerId),
            nameof(Topic) => ("Topic", "TopicDetails", RouteValue.TopicId),
            _ => default
        };
        if (page.Controller == null)
        {
            var routingEvent = new GenericRoutingEvent(httpContext, values, urlRecord);
            await eventPublisher.PublishAsync(routingEvent);
            return routingEvent.StopProcessing ? values : null;
        }
        values[RouteValue.Controller] = page.Controller;
        values[RouteValue.Action] = page.Action;
        values[page.Key] = urlRecord.EntityId;
        return values;
    }
}

public class RedirectController : Controller
{
    public IActionResult Index() => RouteData.Values[RouteValue.PermanentRedirect] is true
        ? LocalRedirectPermanent(RouteData.Values[RouteValue.Url]?.ToString())
        : LocalRedirect(RouteData.Values[RouteValue.Url]?.ToString());
}

public class HomeController(IRepository<Category> categories, IRepository<Product> products) : Controller
{
    [HttpGet("/")]
    public IActionResult Index()
    {
        ViewBag.Categories = categories.Table.Where(c => c.Published && !c.Deleted).OrderBy(c => c.DisplayOrder).ToList();
        return View(products.Table.Where(p => p.Published && !p.Deleted).OrderBy(p => p.DisplayOrder).ToList());
    }
}

public class ProductController(IRepository<Product> products) : Controller
{
    public IActionResult Product(int productId)
    {
        // Only the published and deleted flags are checked, whereas nopCommerce also checks ACL
        // and store mapping. The model carries just the Id, and the entity goes through ViewBag.
        ViewBag.Entity = products.Table.FirstOrDefault(p => p.Id == productId && p.Published && !p.Deleted);
        return ViewBag.Entity == null ? NotFound() : View("ProductDetails", new ProductDetailsModel { Id = productId });
    }
}

public class CatalogController(IRepository<Category> categories, IRepository<Manufacturer> manufacturers, IRepository<Product> products,
    IRepository<ProductCategory> productCategories, IRepository<ProductManufacturer> productManufacturers) : Controller
{
    IActionResult Listing(BaseNopEntityModel model, object entity, IEnumerable<int> productIds)
    {
        ViewBag.Entity = entity;
        ViewBag.Products = products.Table.Where(p => p.Published && !p.Deleted && productIds.Contains(p.Id)).ToList();
        return entity == null ? NotFound() : View("Listing", model);
    }

    public IActionResult Category(int categoryId)
    {
        ViewBag.Subcategories = categories.Table.Where(c => c.ParentCategoryId == categoryId && c.Published && !c.Deleted).ToList();
        return Listing(new CategoryModel { Id = categoryId }, categories.Table.FirstOrDefault(c => c.Id == categoryId && c.Published && !c.Deleted),
            productCategories.Table.Where(m => m.CategoryId == categoryId).Select(m => m.ProductId).ToList());
    }

    public IActionResult Manufacturer(int manufacturerId) =>
        Listing(new ManufacturerModel { Id = manufacturerId }, manufacturers.Table.FirstOrDefault(m => m.Id == manufacturerId && m.Published && !m.Deleted),
            productManufacturers.Table.Where(m => m.ManufacturerId == manufacturerId).Select(m => m.ProductId).ToList());
}

public class TopicController(IRepository<Topic> topics) : Controller
{
    public IActionResult TopicDetails(int topicId)
    {
        ViewBag.Entity = topics.Table.FirstOrDefault(t => t.Id == topicId && t.Published);
        return ViewBag.Entity == null ? NotFound() : View(new TopicModel { Id = topicId });
    }
}

public class CommonController(IWorkContext workContext, ICustomerService customerService, IEventPublisher eventPublisher,
    IUrlRecordService urlRecordService, IWebHelper webHelper, IDownloadService downloadService, IRepository<Customer> customers,
    IRepository<Category> categories, IRepository<Manufacturer> manufacturers, IRepository<Product> products, IRepository<Topic> topics) : Controller
{
    [HttpGet("customer/info", Name = "CustomerInfo")]
    public async Task<IActionResult> Info()
    {
        var customer = await workContext.GetCurrentCustomerAsync();
        if (!await customerService.IsRegisteredAsync(customer))
            return Redirect("/login?returnUrl=%2Fcustomer%2Finfo");
        var model = new CustomerNavigationModel { CustomerNavigationItems = { new CustomerNavigationItemModel { RouteName = "CustomerInfo", Title = "Customer info" } } };
        await eventPublisher.PublishAsync(new ModelPreparedEvent<BaseNopModel>(model));
        ViewBag.Customer = customer;
        return View(model);
    }

    async Task<List<(string Group, string Name, string Slug)>> PagesAsync()
    {
        var pages = categories.Table.Where(c => c.Published && !c.Deleted).AsEnumerable().Select(c => ("Categories", c.Name, c.Id, nameof(Category)))
            .Concat(manufacturers.Table.Where(m => m.Published && !m.Deleted).AsEnumerable().Select(m => ("Manufacturers", m.Name, m.Id, nameof(Manufacturer))))
            .Concat(products.Table.Where(p => p.Published && !p.Deleted).AsEnumerable().Select(p => ("Products", p.Name, p.Id, nameof(Product))))
            .Concat(topics.Table.Where(t => t.Published).AsEnumerable().Select(t => ("Topics", t.Title, t.Id, nameof(Topic))));
        var result = new List<(string, string, string)>();
        foreach (var (group, name, id, entityName) in pages)
            result.Add((group, name, await urlRecordService.GetSeNameAsync(id, entityName)));
        return result;
    }

    [HttpGet("sitemap")]
    public async Task<IActionResult> Sitemap()
    {
        var model = new SitemapModel();
        foreach (var (group, name, slug) in await PagesAsync())
            model.Items.Add(new SitemapModel.SitemapItemModel { GroupTitle = group, Name = name, Url = "/" + slug });
        await eventPublisher.PublishAsync(new ModelPreparedEvent<BaseNopModel>(model));
        return View(model);
    }

    [HttpGet("sitemap.xml")]
    public async Task<IActionResult> SitemapXml()
    {
        // Every URL gets the current date as its last modification, unlike nopCommerce, which uses
        // each entity's update time.
        var urls = (await PagesAsync()).Select(p => new SitemapUrl(webHelper.GetStoreLocation() + p.Slug, UpdateFrequency.Weekly, DateTime.UtcNow)).ToList();
        await eventPublisher.PublishAsync(new SitemapCreatedEvent(urls));
        XNamespace ns = "http://www.sitemaps.org/schemas/sitemap/0.9";
        return Content(new XElement(ns + "urlset", urls.Select(u => new XElement(ns + "url", new XElement(ns + "loc", u.Location),
            new XElement(ns + "changefreq", u.UpdateFrequency.ToString().ToLowerInvariant()), new XElement(ns + "lastmod", u.UpdatedOn.ToString("yyyy-MM-dd"))))).ToString(), "text/xml");
    }

    [HttpGet("download/getfileupload/{downloadGuid?}", Name = "GetFileUpload")]
    public async Task<IActionResult> GetFileUpload(Guid downloadGuid, Guid downloadId)
    {
        var download = await downloadService.GetDownloadByGuidAsync(downloadGuid == Guid.Empty ? downloadId : downloadGuid);
        // A download kept as a URL gives not found here, whereas nopCommerce redirects to that
        // URL.
        return download?.DownloadBinary == null ? NotFound()
            : File(download.DownloadBinary, string.IsNullOrEmpty(download.ContentType) ? "application/octet-stream" : download.ContentType, download.Filename + download.Extension);
    }

    [HttpGet("images/{pictureId:int}")]
    public IActionResult Picture(int pictureId, [FromServices] IRepository<Picture> pictures, [FromServices] IRepository<PictureBinary> binaries) =>
        pictures.Table.FirstOrDefault(p => p.Id == pictureId) is { } picture && binaries.Table.FirstOrDefault(b => b.PictureId == pictureId) is { } binary
            ? File(binary.BinaryData, picture.MimeType) : NotFound();

    [HttpGet("login")]
    public IActionResult Login() => View(customers.Table.Where(c => c.Email != null && c.Active && !c.Deleted).ToList());

    [HttpPost("login"), IgnoreAntiforgeryToken]
    public IActionResult Login(int customerId, string returnUrl)
    {
        // Signs in whichever customer id is posted, with no password, whereas nopCommerce's login
        // checks the credentials.
        WorkContext.SignIn(Response, customerId);
        return LocalRedirect(Url.IsLocalUrl(returnUrl) ? returnUrl : "/");
    }

    [HttpGet("logout")]
    public IActionResult Logout()
    {
        Response.Cookies.Delete(WorkContext.CookieName);
        return Redirect("/");
    }
}
