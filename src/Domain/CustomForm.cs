/*
 * Describes a form as stored in the database. It takes part in Nop's localization, store mapping,
 * ACL, URL slug and meta-tag support through the interfaces it implements. The form carries five
 * optional contact inputs, several notification and display settings, an optional UTC date window,
 * and creation and update timestamps. Its fields and placements are separate entities that point
 * back to it by id.
 */
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Stores;

namespace MelveVo.Plugin.Misc.CustomForms.Domain;

public class CustomForm : BaseEntity,
    ILocalizedEntity,
    IStoreMappingSupported,
    IAclSupported,
    ISlugSupported,
    IMetaTagsSupported
{
    public string Name { get; set; }

    public string PageTitle { get; set; }

    public string Description { get; set; }

    public string ThankYouMessage { get; set; }

    public string SendButtonCaption { get; set; }

    public string CssClass { get; set; }

    /// <summary>
    /// Each contact input has an Enabled and a Required flag; nothing in this type stops Required
    /// being true while Enabled is false.
    /// </summary>
    public bool NameEnabled { get; set; }

    public bool NameRequired { get; set; }

    public bool EmailEnabled { get; set; }

    public bool EmailRequired { get; set; }

    public bool PhoneEnabled { get; set; }

    public bool PhoneRequired { get; set; }

    public bool CountryEnabled { get; set; }

    public bool CountryRequired { get; set; }

    public bool StateProvinceEnabled { get; set; }

    public bool StateProvinceRequired { get; set; }

    public bool DisplayCaptcha { get; set; }

    public bool NotifyStoreOwner { get; set; }

    public bool NotifyCustomer { get; set; }

    public int EmailAccountId { get; set; }

    public string MetaKeywords { get; set; }

    public string MetaTitle { get; set; }

    public string MetaDescription { get; set; }

    public bool IncludeInSitemap { get; set; }

    /// <summary>
    /// Both bounds are nullable, so a form may have no stored start date, no end date, or neither.
    /// </summary>
    public DateTime? StartDateUtc { get; set; }

    public DateTime? EndDateUtc { get; set; }

    public bool Published { get; set; }

    public int DisplayOrder { get; set; }

    public string AdminComment { get; set; }

    /// <summary>
    /// SubjectToAcl and LimitedToStores are the flags that the IAclSupported and
    /// IStoreMappingSupported interfaces expose.
    /// </summary>
    public bool SubjectToAcl { get; set; }

    public bool LimitedToStores { get; set; }

    public DateTime CreatedOnUtc { get; set; }

    public DateTime UpdatedOnUtc { get; set; }
}
