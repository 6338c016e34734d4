// Stand-in for the host's base models, model interfaces and grid helpers.
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;

namespace Nop.Web.Framework.Models
{
    public record BaseNopModel;

    public record BaseNopEntityModel : BaseNopModel
    {
        public virtual int Id { get; set; }
    }

    public record BaseSearchModel : BaseNopModel
    {
        public string Draw { get; set; }
        public int Start { get; set; }
        public int Length { get; set; } = 15;
        public int Page => Length > 0 ? Start / Length + 1 : 1;
        public int PageSize => Length > 0 ? Length : int.MaxValue - 1;

        /// <summary>
        /// Always 15 rows here; nopCommerce's version reads the default grid page size and the
        /// offered sizes from the admin area settings.
        /// </summary>
        public void SetGridPageSize()
        {
            Start = 0;
            Length = 15;
        }
    }

    public record BasePagedListModel<T> : BaseNopModel
    {
        public IEnumerable<T> Data { get; set; }
        public string Draw { get; set; }
        public int RecordsFiltered { get; set; }
        public int RecordsTotal { get; set; }
    }

    public interface ILocalizedLocaleModel
    {
        int LanguageId { get; set; }
    }

    public interface ILocalizedModel<T> where T : ILocalizedLocaleModel
    {
        IList<T> Locales { get; set; }
    }

    public interface IAclSupportedModel
    {
        IList<int> SelectedCustomerRoleIds { get; set; }
        IList<SelectListItem> AvailableCustomerRoles { get; set; }
    }

    public interface IStoreMappingSupportedModel
    {
        IList<int> SelectedStoreIds { get; set; }
        IList<SelectListItem> AvailableStores { get; set; }
    }

    public interface ISettingsModel
    {
        int ActiveStoreScopeConfiguration { get; set; }
    }
}

namespace Nop.Web.Framework.Models.Extensions
{
    public static class ModelExtensions
    {
        public static IPagedList<T> ToPagedList<T>(this IEnumerable<T> source, BaseSearchModel searchModel) =>
            new PagedList<T>(source.ToList(), searchModel.Page - 1, searchModel.PageSize);

        public static async Task<TListModel> PrepareToGridAsync<TListModel, TModel, TObject>(this TListModel listModel,
            BaseSearchModel searchModel, IPagedList<TObject> objectList, Func<IAsyncEnumerable<TModel>> dataFillFunction)
            where TListModel : BasePagedListModel<TModel>
        {
            var data = new List<TModel>();
            await foreach (var item in dataFillFunction())
                data.Add(item);
            listModel.Data = data;
            listModel.Draw = searchModel.Draw;
            listModel.RecordsTotal = listModel.RecordsFiltered = objectList.TotalCount;
            return listModel;
        }
    }
}
