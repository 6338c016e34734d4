/*
 * Holds the filter values for an admin search of custom form submissions, together with the
 * dropdown options shown for the form, status and store fields. The constructor gives each list an
 * empty instance, so code that reads or adds to them before anything is assigned never meets null.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models;

/// <summary>
/// Represents a custom form submission search model
/// </summary>
public record CustomFormSubmissionSearchModel : BaseSearchModel
{
    #region Ctor

    public CustomFormSubmissionSearchModel()
    {
        AvailableForms = new List<SelectListItem>();

        AvailableStatuses = new List<SelectListItem>();

        AvailableStores = new List<SelectListItem>();

        SearchStatusIds = new List<int>();
    }

    #endregion

    #region Properties

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Submission.List.SearchFormId")]
    public int SearchFormId { get; set; }

    /// <summary>
    /// A list of ids, so several statuses can be chosen at once, unlike the single int form and
    /// store values.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Submission.List.SearchStatusIds")]
    public IList<int> SearchStatusIds { get; set; }

    /// <summary>
    /// Nullable, so a date left blank stays null instead of binding to DateTime.MinValue.
    /// </summary>
    [NopResourceDisplayName("Admin.Orders.List.StartDate")]
    [UIHint("DateNullable")]
    public DateTime? SearchStartDate { get; set; }

    [NopResourceDisplayName("Admin.Orders.List.EndDate")]
    [UIHint("DateNullable")]
    public DateTime? SearchEndDate { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Submission.List.SearchCustomerEmail")]
    public string SearchCustomerEmail { get; set; }

    [NopResourceDisplayName("Admin.Orders.List.Store")]
    public int SearchStoreId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Submission.List.GoDirectlyToNumber")]
    public int GoDirectlyToNumber { get; set; }

    /// <summary>
    /// No display attribute, unlike the search values above.
    /// </summary>
    public bool HideStoresList { get; set; }

    public IList<SelectListItem> AvailableForms { get; set; }

    public IList<SelectListItem> AvailableStatuses { get; set; }

    public IList<SelectListItem> AvailableStores { get; set; }

    #endregion
}
