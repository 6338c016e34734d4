// Stand-in for the host's demo data: one seed of a store, a language, countries, roles, customers, catalog, topics and an e-mail account.
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Topics;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Security;

namespace Nop.Web;

public static class Seed
{
    public static async Task RunAsync(IServiceProvider sp, string storeUrl)
    {
        // The whole seed is skipped when any store row already exists, so it runs at most once per
        // data store.
        if (sp.GetRequiredService<IRepository<Store>>().Table.Any())
            return;

        async Task<T> Add<T>(T entity) where T : BaseEntity
        {
            await sp.GetRequiredService<IRepository<T>>().InsertAsync(entity);
            return entity;
        }
        async Task<T> AddWithSlug<T>(T entity, string name) where T : BaseEntity
        {
            await Add(entity);
            await Add(new UrlRecord { EntityId = entity.Id, EntityName = typeof(T).Name, Slug = name.ToLowerInvariant().Replace(' ', '-'), IsActive = true });
            return entity;
        }

        await Add(new Store { Name = "Demo store", Url = storeUrl, Hosts = new Uri(storeUrl).Authority });
        await Add(new Language { Name = "English", LanguageCulture = "en-US", UniqueSeoCode = "en", Published = true, DisplayOrder = 1 });
        var states = new List<StateProvince>();
        foreach (var (name, code, stateNames) in new[] { ("United States", "US", new[] { "New York", "California", "Texas" }), ("Canada", "CA", ["Ontario", "Quebec"]), ("Germany", "DE", []) })
        {
            var country = await Add(new Country { Name = name, TwoLetterIsoCode = code, Published = true });
            foreach (var state in stateNames)
                states.Add(await Add(new StateProvince { CountryId = country.Id, Name = state, Abbreviation = state[..2].ToUpperInvariant(), Published = true }));
        }

        var roles = new Dictionary<string, CustomerRole>();
        foreach (var role in new[] { NopCustomerDefaults.AdministratorsRoleName, NopCustomerDefaults.RegisteredRoleName, NopCustomerDefaults.GuestsRoleName })
            roles[role] = await Add(new CustomerRole { Name = role, SystemName = role, Active = true });
        foreach (var (email, first, last, roleNames) in new[]
        {
            ("admin@example.com", "John", "Smith", new[] { NopCustomerDefaults.AdministratorsRoleName, NopCustomerDefaults.RegisteredRoleName }),
            ("steve@example.com", "Steve", "Gates", [NopCustomerDefaults.RegisteredRoleName]),
            (null, null, null, [NopCustomerDefaults.GuestsRoleName]),
            (null, null, null, [NopCustomerDefaults.GuestsRoleName])
        })
        {
            // Customers get no password record, unlike nopCommerce's install, which stores a
            // password for its demo accounts; the two guests get country and state 0.
            var customer = await Add(new Customer
            {
                CustomerGuid = Guid.NewGuid(), Email = email, Username = email, FirstName = first, LastName = last, Active = true, CreatedOnUtc = DateTime.UtcNow,
                CountryId = email == null ? 0 : states[0].CountryId, StateProvinceId = email == null ? 0 : states[0].Id
            });
            foreach (var role in roleNames)
                await Add(new CustomerCustomerRoleMapping { CustomerId = customer.Id, CustomerRoleId = roles[role].Id });
        }
        foreach (var type in typeof(BaseEntity).Assembly.GetTypes().Where(t => typeof(IPermissionConfigManager).IsAssignableFrom(t) && t is { IsClass: true, IsAbstract: false }))
            await sp.GetRequiredService<IPermissionService>().InstallPermissionsAsync((IPermissionConfigManager)Activator.CreateInstance(type));

        var computers = await AddWithSlug(new Category { Name = "Computers", Description = "Desktops and notebooks.", Published = true }, "Computers");
        var notebooks = await AddWithSlug(new Category { Name = "Notebooks", ParentCategoryId = computers.Id, Published = true, DisplayOrder = 1 }, "Notebooks");
        var apparel = await AddWithSlug(new Category { Name = "Apparel", Published = true, DisplayOrder = 2 }, "Apparel");
        var contoso = await AddWithSlug(new Manufacturer { Name = "Contoso", Published = true }, "Contoso");
        var fabrikam = await AddWithSlug(new Manufacturer { Name = "Fabrikam", Published = true, DisplayOrder = 1 }, "Fabrikam");
        foreach (var (name, sku, price, category, manufacturer) in new[]
        {
            ("Desktop PC", "PC-1", 899m, computers, contoso), ("Light notebook", "NB-1", 1199m, notebooks, contoso),
            ("Gaming notebook", "NB-2", 1799m, notebooks, fabrikam), ("Cotton T-shirt", "TS-1", 19m, apparel, fabrikam)
        })
        {
            var product = await AddWithSlug(new Product { Name = name, Sku = sku, Price = price, ShortDescription = $"{name} of the demo store.", Published = true }, name);
            await Add(new ProductCategory { ProductId = product.Id, CategoryId = category.Id });
            await Add(new ProductManufacturer { ProductId = product.Id, ManufacturerId = manufacturer.Id });
        }
        foreach (var (systemName, title) in new[] { ("AboutUs", "About us"), ("ShippingInfo", "Shipping and returns") })
            await AddWithSlug(new Topic { SystemName = systemName, Title = title, Body = $"<p>{title} of the demo store.</p>", Published = true }, title);

        var account = await Add(new EmailAccount { Email = "store@example.com", DisplayName = "Demo store" });
        var settingService = sp.GetRequiredService<ISettingService>();
        await settingService.SaveSettingAsync(new EmailAccountSettings { DefaultEmailAccountId = account.Id });
        await settingService.SaveSettingAsync(new SecuritySettings { HoneypotInputName = "hpinput", LogHoneypotDetection = true });
        //reCAPTCHA on, with the stand-in that accepts any non-empty g-recaptcha-response
        await settingService.SaveSettingAsync(new CaptchaSettings { Enabled = true, CaptchaType = CaptchaType.CheckBoxReCaptchaV2 });
        //the host's own strings that the plug-in's pages read
        await sp.GetRequiredService<ILocalizationService>().AddOrUpdateLocaleResourceAsync(new Dictionary<string, string>
        {
            ["Admin.Common.All"] = "All", ["Admin.Common.AreYouSure"] = "Are you sure?", ["Admin.Common.Delete"] = "Delete", ["Admin.Common.Go"] = "Go",
            ["Admin.Common.Save"] = "Save", ["Admin.Common.SaveContinue"] = "Save and Continue Edit", ["Admin.Common.Search"] = "Search",
            ["Admin.Common.Select"] = "Select", ["Admin.Orders.List.StartDate"] = "Start date", ["Admin.Orders.List.EndDate"] = "End date",
            ["Admin.Orders.List.Store"] = "Store", ["Admin.SEO.SeName.MaxLengthValidation"] = "Max length of search name is {0} chars"
        });
    }
}
