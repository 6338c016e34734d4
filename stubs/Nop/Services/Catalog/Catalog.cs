// Stand-in for the host's catalog services: categories, manufacturers, products and their links.
using Nop.Core.Domain.Catalog;
using Nop.Data;
using Nop.Services.Localization;

namespace Nop.Services.Catalog;

public interface ICategoryService
{
    Task<Category> GetCategoryByIdAsync(int categoryId);
    Task<IList<ProductCategory>> GetProductCategoriesByProductIdAsync(int productId, bool showHidden = false);
    Task<string> GetFormattedBreadCrumbAsync(Category category, IList<Category> allCategories = null, string separator = ">>", int languageId = 0);
}

public class CategoryService(IRepository<Category> categories, IRepository<ProductCategory> productCategories, ILocalizationService localizationService) : ICategoryService
{
    public Task<Category> GetCategoryByIdAsync(int categoryId) => Task.FromResult(categories.Table.FirstOrDefault(c => c.Id == categoryId));

    public Task<IList<ProductCategory>> GetProductCategoriesByProductIdAsync(int productId, bool showHidden = false)
    {
        // Only Deleted and Published filter here; without showHidden the host's service also
        // applies ACL and store mapping.
        var shown = categories.Table.Where(c => !c.Deleted && (showHidden || c.Published)).Select(c => c.Id).ToHashSet();
        return Task.FromResult<IList<ProductCategory>>(productCategories.Table.Where(pc => pc.ProductId == productId && shown.Contains(pc.CategoryId)).ToList());
    }

    public async Task<string> GetFormattedBreadCrumbAsync(Category category, IList<Category> allCategories = null, string separator = ">>", int languageId = 0)
    {
        var names = new List<string>();
        // The walk stops only at a deleted or missing parent, or after 100 steps; the host also
        // stops at unpublished categories.
        for (var guard = 0; category != null && !category.Deleted && guard < 100; guard++)
        {
            names.Insert(0, await localizationService.GetLocalizedAsync(category, c => c.Name, languageId == 0 ? null : languageId));
            var parentId = category.ParentCategoryId;
            category = parentId == 0 ? null : allCategories?.FirstOrDefault(c => c.Id == parentId) ?? categories.Table.FirstOrDefault(c => c.Id == parentId);
        }
        return string.Join($" {separator} ", names);
    }
}

public interface IManufacturerService
{
    Task<Manufacturer> GetManufacturerByIdAsync(int manufacturerId);
    Task<IList<ProductManufacturer>> GetProductManufacturersByProductIdAsync(int productId, bool showHidden = false);
}

public class ManufacturerService(IRepository<Manufacturer> manufacturers, IRepository<ProductManufacturer> productManufacturers) : IManufacturerService
{
    public Task<Manufacturer> GetManufacturerByIdAsync(int manufacturerId) => Task.FromResult(manufacturers.Table.FirstOrDefault(m => m.Id == manufacturerId));

    public Task<IList<ProductManufacturer>> GetProductManufacturersByProductIdAsync(int productId, bool showHidden = false)
    {
        // As with categories, the host's ACL and store mapping checks are not applied here.
        var shown = manufacturers.Table.Where(m => !m.Deleted && (showHidden || m.Published)).Select(m => m.Id).ToHashSet();
        return Task.FromResult<IList<ProductManufacturer>>(productManufacturers.Table.Where(pm => pm.ProductId == productId && shown.Contains(pm.ManufacturerId)).ToList());
    }
}

public interface IProductService
{
    Task<Product> GetProductByIdAsync(int productId);
}

public class ProductService(IRepository<Product> products) : IProductService
{
    public Task<Product> GetProductByIdAsync(int productId) => Task.FromResult(products.Table.FirstOrDefault(p => p.Id == productId));
}
