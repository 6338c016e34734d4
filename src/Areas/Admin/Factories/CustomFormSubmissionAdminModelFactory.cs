/*
 * Builds the admin view models for custom form submissions: the search panel with its form, status
 * and store dropdowns, the paged grid rows, and the single-submission detail view. Search dates
 * are converted from the current user's time zone to UTC before the submission query, and stored
 * UTC times are converted back for display. Grid rows and the detail view both look up the store,
 * product and other catalog records by the ids saved on the submission. When a lookup finds
 * nothing, they fall back to values saved on the submission or to placeholder text.
 */
using MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models;
using MelveVo.Plugin.Misc.CustomForms.Domain;
using MelveVo.Plugin.Misc.CustomForms.Services;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Extensions;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Framework.Extensions;
using Nop.Web.Framework.Models.Extensions;

namespace MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Factories;

/// <summary>
/// Holds no state of its own beyond the injected services, so each method can be called on its own
/// and in any order.
/// </summary>
public class CustomFormSubmissionAdminModelFactory(
    IBaseAdminModelFactory baseAdminModelFactory,
    ICustomFormService customFormService,
    IStoreService storeService,
    ICustomerService customerService,
    IProductService productService,
    ICategoryService categoryService,
    IManufacturerService manufacturerService,
    ILocalizationService localizationService,
    IDateTimeHelper dateTimeHelper,
    CatalogSettings catalogSettings) : ICustomFormSubmissionAdminModelFactory
{
    /// <summary>
    /// Widget submissions get the widget resource text with the widget zone placed into its format
    /// slot, and every other source type gets the plain form resource text; only the detail view
    /// uses this.
    /// </summary>
    private async Task<string> GetSourceNameAsync(CustomFormSubmission submission)
    {
        return submission.SourceType switch
        {
            CustomFormSourceType.Widget => string.Format(await localizationService.GetResourceAsync("MelveVo.CustomForms.Widget"), submission.WidgetZone),
            _ => await localizationService.GetResourceAsync("MelveVo.CustomForms.Form")
        };
    }

    public virtual async Task<CustomFormSubmissionSearchModel> PrepareCustomFormSubmissionSearchModelAsync(
        CustomFormSubmissionSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        searchModel.SetGridPageSize();

        // Clearing first keeps repeated preparation of the same model from duplicating entries;
        // the leading entry with value 0 stands for all forms.
        searchModel.AvailableForms.Clear();
        searchModel.AvailableForms.Add(new SelectListItem
        {
            Text = await localizationService.GetResourceAsync("Admin.Common.All"),
            Value = "0"
        });

        // Passing showHidden and a page size of int.MaxValue - 1 loads every form, hidden ones
        // included, in a single page.
        var forms = await customFormService.GetAllFormsAsync(showHidden: true, pageIndex: 0, pageSize: int.MaxValue - 1);
        foreach (var form in forms)
        {
            searchModel.AvailableForms.Add(new SelectListItem
            {
                Text = form.Name,
                Value = form.Id.ToString(),
                Selected = form.Id == searchModel.SearchFormId
            });
        }

        // New only selects the enum type; false keeps New from being marked as selected, so the
        // Select entry inserted below is the default.
        searchModel.AvailableStatuses = (await CustomFormSubmissionStatus.New.ToSelectListAsync(false)).ToList();
        // The value 0 for this entry matters: the list method drops the status filter whenever 0
        // is among the selected ids.
        searchModel.AvailableStatuses.Insert(0, new SelectListItem
        {
            Text = await localizationService.GetResourceAsync("Admin.Common.Select"),
            Value = "0",
            Selected = true
        });

        await baseAdminModelFactory.PrepareStoresAsync(searchModel.AvailableStores);

        // The store dropdown is hidden when store limitations are ignored or the prepared store
        // list offers no real choice.
        searchModel.HideStoresList = catalogSettings.IgnoreStoreLimitations ||
                                     searchModel.AvailableStores.SelectionIsNotPossible();

        return searchModel;
    }

    public virtual async Task<CustomFormSubmissionListModel> PrepareCustomFormSubmissionListModelAsync(
        CustomFormSubmissionSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        var timeZone = await dateTimeHelper.GetCurrentTimeZoneAsync();

        var startDateUtc = searchModel.SearchStartDate == null
            ? null
            : (DateTime?)dateTimeHelper.ConvertToUtcTime(searchModel.SearchStartDate.Value, timeZone);
        // The end date is converted to UTC first and then moved forward one day, so an end date at
        // midnight covers the whole selected day rather than stopping at its start.
        var endDateUtc = searchModel.SearchEndDate == null
            ? null
            : (DateTime?)dateTimeHelper.ConvertToUtcTime(searchModel.SearchEndDate.Value, timeZone)
                .AddDays(1);

        // A null list means no status filtering. For example, selections [0, 2] give null because
        // the Select entry is present, while [1, 2] are copied and passed on.
        List<int> statusIds = searchModel.SearchStatusIds != null && !searchModel.SearchStatusIds.Contains(0)
            ? [.. searchModel.SearchStatusIds]
            : null;

        // The grid page is 1-based and the service page index is 0-based, hence the subtraction.
        var submissions = await customFormService.SearchSubmissionsAsync(
            storeId: searchModel.SearchStoreId,
            formId: searchModel.SearchFormId,
            statusIds: statusIds,
            createdFromUtc: startDateUtc,
            createdToUtc: endDateUtc,
            customerEmail: searchModel.SearchCustomerEmail,
            pageIndex: searchModel.Page - 1,
            pageSize: searchModel.PageSize);

        // PrepareToGridAsync takes paging totals from the paged result and the rows from the
        // callback, which maps each submission separately, with one store lookup per row.
        return await new CustomFormSubmissionListModel().PrepareToGridAsync(searchModel, submissions, () =>
        {
            return submissions.SelectAwait(async submission =>
            {
                var store = await storeService.GetStoreByIdAsync(submission.StoreId);

                string sentFrom = null;
                // The Sent From column has a priority order: product name first, then the page
                // URL, then the widget zone. A product id with no product found shows "[Unknown]"
                // followed by the id.
                if (submission.ProductId > 0)
                {
                    var product = await productService.GetProductByIdAsync(submission.ProductId);
                    sentFrom = product?.Name ?? $"[Unknown]{submission.ProductId}";
                }

                if (string.IsNullOrEmpty(sentFrom) && !string.IsNullOrEmpty(submission.PageUrl))
                {
                    sentFrom = Uri.TryCreate(submission.PageUrl, UriKind.Absolute, out var pageUri)
                        ? pageUri.PathAndQuery
                        : submission.PageUrl;
                }

                if (string.IsNullOrEmpty(sentFrom))
                    sentFrom = submission.WidgetZone;

                return new CustomFormSubmissionModel
                {
                    Id = submission.Id,
                    CustomFormId = submission.CustomFormId,
                    FormName = !string.IsNullOrEmpty(submission.FormName) ? submission.FormName : submission.FormTitle,
                    StatusId = submission.StatusId,
                    Status = await localizationService.GetLocalizedEnumAsync(submission.Status),
                    CustomerName = submission.CustomerName ?? string.Empty,
                    CustomerEmail = submission.CustomerEmail ?? string.Empty,
                    StoreName = store?.Name ?? "[Unknown]",
                    SentFrom = sentFrom ?? string.Empty,
                    CreatedOn = await dateTimeHelper.ConvertToUserTimeAsync(submission.CreatedOnUtc, DateTimeKind.Utc)
                };
            });
        });
    }

    public virtual async Task<CustomFormSubmissionModel> PrepareCustomFormSubmissionModelAsync(
        CustomFormSubmissionModel model, CustomFormSubmission submission)
    {
        ArgumentNullException.ThrowIfNull(submission);

        // A null model is replaced with a new one, so callers may pass null on first display.
        model ??= new CustomFormSubmissionModel();

        model.Id = submission.Id;
        model.CustomFormId = submission.CustomFormId;

        var form = await customFormService.GetFormByIdAsync(submission.CustomFormId);
        model.FormExists = form != null;
        // A deleted form leaves FormExists false, and the name falls back to the name saved on the
        // submission, or its title when that name is empty.
        model.FormName = form?.Name ?? (!string.IsNullOrEmpty(submission.FormName) ? submission.FormName : submission.FormTitle);

        model.StatusId = submission.StatusId;
        model.Status = await localizationService.GetLocalizedEnumAsync(submission.Status);
        // Unlike the search list, the current status is left selected here so the edit dropdown
        // shows it.
        model.AvailableStatuses = (await submission.Status.ToSelectListAsync(useLocalization: true)).ToList();

        model.AdminNote = submission.AdminNote;

        model.CreatedOn = await dateTimeHelper.ConvertToUserTimeAsync(submission.CreatedOnUtc, DateTimeKind.Utc);

        model.UpdatedOn = submission.UpdatedOnUtc.HasValue
            ? await dateTimeHelper.ConvertToUserTimeAsync(submission.UpdatedOnUtc.Value, DateTimeKind.Utc)
            : null;

        var store = await storeService.GetStoreByIdAsync(submission.StoreId);
        model.StoreName = store?.Name ?? "[Unknown]";

        model.CustomerId = submission.CustomerId;
        var customer = await customerService.GetCustomerByIdAsync(submission.CustomerId);
        // The visitor counts as a guest when the customer record is missing or not registered;
        // customer.Email is read only in the registered case, so customer is non-null there.
        model.IsGuest = customer == null || !await customerService.IsRegisteredAsync(customer);
        model.CustomerInfo = model.IsGuest
            ? await localizationService.GetResourceAsync("MelveVo.CustomForms.Customer.Guest")
            : customer.Email;
        // These contact fields come from what was entered on the form, not from the customer
        // account.
        model.CustomerName = submission.CustomerName;
        model.CustomerEmail = submission.CustomerEmail;
        model.CustomerPhone = submission.CustomerPhone;
        model.CustomerIp = submission.CustomerIp;

        model.Source = await GetSourceNameAsync(submission);
        model.PageUrl = submission.PageUrl;

        model.ProductId = submission.ProductId;
        // Product, category and manufacturer names are filled only for ids above 0. A missing or
        // deleted record shows "[ID: n]", and an id of 0 leaves the name unset.
        if (submission.ProductId > 0)
        {
            var product = await productService.GetProductByIdAsync(submission.ProductId);
            model.ProductName = product == null || product.Deleted
                ? $"[ID: {submission.ProductId}]"
                : product.Name;
        }

        model.CategoryId = submission.CategoryId;
        if (submission.CategoryId > 0)
        {
            var category = await categoryService.GetCategoryByIdAsync(submission.CategoryId);
            model.CategoryName = category == null || category.Deleted
                ? $"[ID: {submission.CategoryId}]"
                : category.Name;
        }

        model.ManufacturerId = submission.ManufacturerId;
        if (submission.ManufacturerId > 0)
        {
            var manufacturer = await manufacturerService.GetManufacturerByIdAsync(submission.ManufacturerId);
            model.ManufacturerName = manufacturer == null || manufacturer.Deleted
                ? $"[ID: {submission.ManufacturerId}]"
                : manufacturer.Name;
        }

        // The details HTML is copied exactly as stored on the submission.
        model.DetailsHtml = submission.DetailsHtml;

        return model;
    }
}
