// Stand-in for the host's shared model factories (locales, ACL, stores, sitemap URLs, admin select lists).
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.Stores;
using Nop.Services.Customers;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.Routing;
using Nop.Web.Models.Sitemap;

namespace Nop.Web.Framework.Factories
{
    public interface ILocalizedModelFactory
    {
        Task<IList<T>> PrepareLocalizedModelsAsync<T>(Func<T, int, Task> configure) where T : ILocalizedLocaleModel, new();
    }

    public interface IAclSupportedModelFactory
    {
        Task PrepareModelCustomerRolesAsync<TModel>(TModel model) where TModel : IAclSupportedModel;
        Task PrepareModelCustomerRolesAsync<TModel, TEntity>(TModel model, TEntity entity, bool ignoreAclMappings)
            where TModel : IAclSupportedModel where TEntity : BaseEntity;
    }

    public interface IStoreMappingSupportedModelFactory
    {
        Task PrepareModelStoresAsync<TModel, TEntity>(TModel model, TEntity entity, bool ignoreStoreMappings)
            where TModel : IStoreMappingSupportedModel where TEntity : BaseEntity, IStoreMappingSupported;
    }

    public class WebModelFactory(ILanguageService languageService, ICustomerService customerService, IAclService aclService,
        IStoreService storeService, IStoreMappingService storeMappingService)
        : ILocalizedModelFactory, IAclSupportedModelFactory, IStoreMappingSupportedModelFactory
    {
        public async Task<IList<T>> PrepareLocalizedModelsAsync<T>(Func<T, int, Task> configure) where T : ILocalizedLocaleModel, new()
        {
            var locales = new List<T>();
            foreach (var language in await languageService.GetAllLanguagesAsync(storeId: 0))
            {
                var locale = new T { LanguageId = language.Id };
                if (configure != null)
                    await configure(locale, language.Id);
                locales.Add(locale);
            }
            return locales;
        }

        public async Task PrepareModelCustomerRolesAsync<TModel>(TModel model) where TModel : IAclSupportedModel
        {
            model.AvailableCustomerRoles = (await customerService.GetAllCustomerRolesAsync(showHidden: true))
                .Select(role => new SelectListItem(role.Name, role.Id.ToString(), model.SelectedCustomerRoleIds.Contains(role.Id))).ToList();
        }

        public async Task PrepareModelCustomerRolesAsync<TModel, TEntity>(TModel model, TEntity entity, bool ignoreAclMappings)
            where TModel : IAclSupportedModel where TEntity : BaseEntity
        {
            if (!ignoreAclMappings && entity != null)
                model.SelectedCustomerRoleIds = (await aclService.GetCustomerRoleIdsWithAccessAsync(entity.Id, typeof(TEntity).Name)).ToList();
            await PrepareModelCustomerRolesAsync(model);
        }

        public async Task PrepareModelStoresAsync<TModel, TEntity>(TModel model, TEntity entity, bool ignoreStoreMappings)
            where TModel : IStoreMappingSupportedModel where TEntity : BaseEntity, IStoreMappingSupported
        {
            if (!ignoreStoreMappings && entity != null)
                model.SelectedStoreIds = (await storeMappingService.GetStoresIdsWithAccessAsync(entity)).ToList();
            model.AvailableStores = (await storeService.GetAllStoresAsync())
                .Select(store => new SelectListItem(store.Name, store.Id.ToString(), model.SelectedStoreIds.Contains(store.Id))).ToList();
        }
    }
}

namespace Nop.Web.Factories
{
    public interface ISitemapModelFactory
    {
        Task<SitemapUrl> PrepareLocalizedSitemapUrlAsync<TEntity>(TEntity entity, DateTime? dateTimeUpdatedOn,
            UpdateFrequency updateFreq) where TEntity : BaseEntity;
    }

    public class SitemapModelFactory(INopUrlHelper nopUrlHelper, IWebHelper webHelper) : ISitemapModelFactory
    {
        /// <summary>
        /// The host's factory can also add alternate URLs for each language. This stub returns a
        /// single URL in the current request's protocol and uses the current UTC time when no
        /// update date is given.
        /// </summary>
        public async Task<SitemapUrl> PrepareLocalizedSitemapUrlAsync<TEntity>(TEntity entity, DateTime? dateTimeUpdatedOn,
            UpdateFrequency updateFreq) where TEntity : BaseEntity =>
            new(await nopUrlHelper.RouteGenericUrlAsync(entity, webHelper.GetCurrentRequestProtocol()), updateFreq, dateTimeUpdatedOn ?? DateTime.UtcNow);
    }
}

namespace Nop.Web.Areas.Admin.Factories
{
    public interface IBaseAdminModelFactory
    {
        Task PrepareStoresAsync(IList<SelectListItem> items);
    }

    public class BaseAdminModelFactory(IStoreService storeService, ILocalizationService localizationService) : IBaseAdminModelFactory
    {
        /// <summary>
        /// The host's method takes options for whether and how to add the default item. Here an
        /// "All" item with value "0" is always added first.
        /// </summary>
        public async Task PrepareStoresAsync(IList<SelectListItem> items)
        {
            items.Add(new SelectListItem(await localizationService.GetResourceAsync("Admin.Common.All"), "0"));
            foreach (var store in await storeService.GetAllStoresAsync())
                items.Add(new SelectListItem(store.Name, store.Id.ToString()));
        }
    }
}

namespace Nop.Web.Framework.Extensions
{
    public static class SelectListExtensions
    {
        public static bool SelectionIsNotPossible(this IList<SelectListItem> items) => items.Count(item => item.Value != "0") < 2;
    }
}
