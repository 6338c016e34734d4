/*
 * Admin view model that carries one form submission's data for display and editing, with field
 * labels taken from localized resource keys through NopResourceDisplayName. It pairs the editable
 * numeric status with its display text and a list of selectable statuses, and pairs customer,
 * product, category and manufacturer ids with readable names.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;
using System;
using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models;

/// <summary>
/// Represents a submission info model
/// </summary>
public record CustomFormSubmissionModel : BaseNopEntityModel
{
    #region Ctor

    /// <summary>
    /// Starts AvailableStatuses as an empty list, so code filling it or a view looping over it
    /// never meets null on a newly built model.
    /// </summary>
    public CustomFormSubmissionModel()
    {
        AvailableStatuses = new List<SelectListItem>();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Overridden only to attach a localized display label to the inherited Id.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Submission.Fields.Id")]
    public override int Id { get; set; }

    /// <summary>
    /// Has no display-name attribute, unlike FormName, which carries the form's label.
    /// </summary>
    public int CustomFormId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Submission.Fields.Form")]
    public string FormName { get; set; }

    public bool FormExists { get; set; }

    /// <summary>
    /// StatusId and Status share one resource key, so the numeric value and its text show under the
    /// same label.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Submission.Fields.Status")]
    public int StatusId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Submission.Fields.Status")]
    public string Status { get; set; }

    /// <summary>
    /// SelectListItem values are strings, so an item's Value must parse as an int for a selection
    /// to bind back to StatusId.
    /// </summary>
    public IList<SelectListItem> AvailableStatuses { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Submission.Fields.AdminNote")]
    public string AdminNote { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Submission.Fields.CreatedOn")]
    public DateTime CreatedOn { get; set; }

    /// <summary>
    /// Nullable, so it can hold no value, unlike CreatedOn.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Submission.Fields.UpdatedOn")]
    public DateTime? UpdatedOn { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Submission.Fields.Store")]
    public string StoreName { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Submission.Fields.Customer")]
    public int CustomerId { get; set; }

    /// <summary>
    /// Shares its label key with CustomerId.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Submission.Fields.Customer")]
    public string CustomerInfo { get; set; }

    public bool IsGuest { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Submission.Fields.CustomerName")]
    public string CustomerName { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Submission.Fields.CustomerEmail")]
    public string CustomerEmail { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Submission.Fields.CustomerPhone")]
    public string CustomerPhone { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Submission.Fields.CustomerIp")]
    public string CustomerIp { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Submission.Fields.Source")]
    public string Source { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Submission.Fields.PageUrl")]
    public string PageUrl { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Submission.Fields.Product")]
    public int ProductId { get; set; }

    /// <summary>
    /// Has no label attribute of its own and sits beside the labelled ProductId; CategoryName and
    /// ManufacturerName follow the same pattern.
    /// </summary>
    public string ProductName { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Submission.Fields.Category")]
    public int CategoryId { get; set; }

    public string CategoryName { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Submission.Fields.Manufacturer")]
    public int ManufacturerId { get; set; }

    public string ManufacturerName { get; set; }

    public string SentFrom { get; set; }

    /// <summary>
    /// Holds markup as a plain string.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Submission.Fields.Details")]
    public string DetailsHtml { get; set; }

    #endregion
}
