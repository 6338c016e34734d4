/*
 * Holds the admin-side editing state for one custom form: its display texts, optional start and
 * end dates, per-field enable and required switches, SEO metadata, notification choices, and the
 * customer-role and store selections. It implements the nopCommerce localized, ACL and
 * store-mapping model interfaces, so per-language values sit in Locales and each chosen id list
 * sits beside the option list it is picked from. The constructor gives every collection and both
 * nested search models an empty instance, so a new model can be filled or rendered without null
 * checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models;

/// <summary>
/// Because this is a record, a with-expression copies only the references to its lists and nested
/// search models, so the copy and the original share them.
/// </summary>
public record CustomFormModel : BaseNopEntityModel, ILocalizedModel<CustomFormLocalizedModel>, IAclSupportedModel, IStoreMappingSupportedModel
{
    #region Ctor

    /// <summary>
    /// Only collections and nested models are set here; strings stay null, numbers zero and flags
    /// false until something fills them.
    /// </summary>
    public CustomFormModel()
    {
        // For an IList<T> target, a collection expression creates a List<T>, so these lists start
        // empty and accept Add.
        Locales = [];
        SelectedCustomerRoleIds = [];
        AvailableCustomerRoles = [];
        SelectedStoreIds = [];
        AvailableStores = [];
        AvailableEmailAccounts = [];
        CustomFormFieldSearchModel = new CustomFormFieldSearchModel();
        CustomFormPlacementSearchModel = new CustomFormPlacementSearchModel();
        HowShown = [];
    }

    #endregion

    #region Properties

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.Name")]
    public string Name { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.Published")]
    public bool Published { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.PageTitle")]
    public string PageTitle { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.Description")]
    public string Description { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.ThankYouMessage")]
    public string ThankYouMessage { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.SendButtonCaption")]
    public string SendButtonCaption { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.CssClass")]
    public string CssClass { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.DisplayCaptcha")]
    public bool DisplayCaptcha { get; set; }

    /// <summary>
    /// Unlike DisplayCaptcha, this flag has no resource display name, so it does not get a
    /// localized label.
    /// </summary>
    public bool EnabledCaptcha { get; set; }

    /// <summary>
    /// The "DateTimeNullable" hint selects an editor that lets the value stay empty, which matches
    /// the nullable type.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.StartDateUtc")]
    [UIHint("DateTimeNullable")]
    public DateTime? StartDateUtc { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.EndDateUtc")]
    [UIHint("DateTimeNullable")]
    public DateTime? EndDateUtc { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.DisplayOrder")]
    public int DisplayOrder { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.AdminComment")]
    public string AdminComment { get; set; }

    #region ACL

    /// <summary>
    /// Holds the ids of the chosen customer roles, while AvailableCustomerRoles supplies the
    /// options the "MultiSelect" editor renders.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.AclCustomerRoles")]
    [UIHint("MultiSelect")]
    public IList<int> SelectedCustomerRoleIds { get; set; }
    public IList<SelectListItem> AvailableCustomerRoles { get; set; }

    #endregion

    #region Store mapping

    /// <summary>
    /// Holds the ids of the chosen stores and works with AvailableStores in the same way as the
    /// role pair above.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.LimitedToStores")]
    [UIHint("MultiSelect")]
    public IList<int> SelectedStoreIds { get; set; }
    public IList<SelectListItem> AvailableStores { get; set; }

    #endregion

    #region Fields settings

    /// <summary>
    /// Each built-in contact field has an Enabled and a Required flag; nothing in this model stops
    /// Required being true while Enabled is false.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.NameEnabled")]
    public bool NameEnabled { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.NameRequired")]
    public bool NameRequired { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.EmailEnabled")]
    public bool EmailEnabled { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.EmailRequired")]
    public bool EmailRequired { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.PhoneEnabled")]
    public bool PhoneEnabled { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.PhoneRequired")]
    public bool PhoneRequired { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.CountryEnabled")]
    public bool CountryEnabled { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.CountryRequired")]
    public bool CountryRequired { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.StateProvinceEnabled")]
    public bool StateProvinceEnabled { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.StateProvinceRequired")]
    public bool StateProvinceRequired { get; set; }

    #endregion

    #region SEO

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.SeName")]
    public string SeName { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.MetaKeywords")]
    public string MetaKeywords { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.MetaDescription")]
    public string MetaDescription { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.MetaTitle")]
    public string MetaTitle { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.IncludeInSitemap")]
    public bool IncludeInSitemap { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.PageUrl")]
    public string PageUrl { get; set; }

    #endregion

    #region Messages

    /// <summary>
    /// Holds the id of the selected entry in AvailableEmailAccounts; it stays 0 until it is set.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.EmailAccount")]
    public int EmailAccountId { get; set; }
    public IList<SelectListItem> AvailableEmailAccounts { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.NotifyStoreOwner")]
    public bool NotifyStoreOwner { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.NotifyCustomer")]
    public bool NotifyCustomer { get; set; }

    /// <summary>
    /// Both template ids have no display name, so they are not shown with a localized label.
    /// </summary>
    public int MessageTemplateStoreOwnerId { get; set; }
    public int MessageTemplateCustomerId { get; set; }

    #endregion

    /// <summary>
    /// PlacementCount and SubmissionCount have display names but no editor hint; this model only
    /// carries their values.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.PlacementCount")]
    public int PlacementCount { get; set; }
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Form.Fields.SubmissionCount")]
    public int SubmissionCount { get; set; }

    /// <summary>
    /// Starts as an empty list of strings.
    /// </summary>
    public IList<string> HowShown { get; set; }
    /// <summary>
    /// Holds one entry per language for the localized values, as the ILocalizedModel interface
    /// requires.
    /// </summary>
    public IList<CustomFormLocalizedModel> Locales { get; set; }

    /// <summary>
    /// These nested search models come with the form model, so views for the form's fields and
    /// placements can use them without building their own.
    /// </summary>
    public CustomFormFieldSearchModel CustomFormFieldSearchModel { get; set; }
    public CustomFormPlacementSearchModel CustomFormPlacementSearchModel { get; set; }

    #endregion
}
