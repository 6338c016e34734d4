// Stand-in for the host's storefront page models that the plug-in reads or extends.
using Nop.Web.Framework.Models;

namespace Nop.Web.Models.Customer
{
    public record CustomerNavigationModel : BaseNopModel
    {
        public IList<CustomerNavigationItemModel> CustomerNavigationItems { get; set; } = [];
    }

    public record CustomerNavigationItemModel : BaseNopModel
    {
        public string RouteName { get; set; }
        public string Title { get; set; }
        public int Tab { get; set; }
        public string ItemClass { get; set; }
    }
}

namespace Nop.Web.Models.Sitemap
{
    public record SitemapModel : BaseNopModel
    {
        public IList<SitemapItemModel> Items { get; set; } = [];

        public record SitemapItemModel
        {
            public string GroupTitle { get; set; }
            public string Name { get; set; }
            public string Url { get; set; }
        }
    }

    /// <summary>
    /// Only Weekly exists here; nopCommerce's enum also has Always, Hourly, Daily, Monthly, Yearly
    /// and Never.
    /// </summary>
    public enum UpdateFrequency { Weekly }

    public record SitemapUrl(string Location, UpdateFrequency UpdateFrequency, DateTime UpdatedOn);
}

namespace Nop.Web.Models.Catalog
{
    public record ProductDetailsModel : BaseNopEntityModel
    {
        public record AddToCartModel : BaseNopModel
        {
            public int ProductId { get; set; }
        }

        public record ProductBreadcrumbModel : BaseNopModel
        {
            public int ProductId { get; set; }
        }
    }

    public record ProductOverviewModel : BaseNopEntityModel;

    public record CategoryModel : BaseNopEntityModel;

    public record ManufacturerModel : BaseNopEntityModel;
}

namespace Nop.Web.Models.Topics
{
    public record TopicModel : BaseNopEntityModel;
}
