// Stand-in for the host's domain entities and settings the plug-in and the host pages use.
using Nop.Core.Configuration;
using Nop.Core.Domain.Localization;

namespace Nop.Core.Domain.Common
{
    public interface IMetaTagsSupported { }
}

namespace Nop.Core.Domain.Configuration
{
    public class Setting : BaseEntity { public string Name { get; set; } public string Value { get; set; } public int StoreId { get; set; } }
}

namespace Nop.Core.Domain.Customers
{
    public class Customer : BaseEntity
    {
        public Guid CustomerGuid { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Phone { get; set; }
        public int CountryId { get; set; }
        public int StateProvinceId { get; set; }
        public string SystemName { get; set; }
        public bool Active { get; set; }
        public bool Deleted { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class CustomerRole : BaseEntity { public string Name { get; set; } public string SystemName { get; set; } public bool Active { get; set; } }
    public static class NopCustomerDefaults
    {
        public const string AdministratorsRoleName = "Administrators";
        public const string RegisteredRoleName = "Registered";
        public const string GuestsRoleName = "Guests";
    }

    public class CustomerCustomerRoleMapping : BaseEntity { public int CustomerId { get; set; } public int CustomerRoleId { get; set; } }
}

namespace Nop.Core.Domain.Stores
{
    public interface IStoreMappingSupported { bool LimitedToStores { get; set; } }
    public class Store : BaseEntity { public string Name { get; set; } public string Url { get; set; } public string Hosts { get; set; } public int DisplayOrder { get; set; } }
    public class StoreMapping : BaseEntity { public int EntityId { get; set; } public string EntityName { get; set; } public int StoreId { get; set; } }
}

namespace Nop.Core.Domain.Localization
{
    public interface ILocalizedEntity { }
    public class Language : BaseEntity
    {
        public string Name { get; set; }
        public string LanguageCulture { get; set; }
        public string UniqueSeoCode { get; set; }
        public bool Published { get; set; }
        public int DisplayOrder { get; set; }
    }
    public class LocalizedProperty : BaseEntity
    {
        public int EntityId { get; set; }
        public int LanguageId { get; set; }
        public string LocaleKeyGroup { get; set; }
        public string LocaleKey { get; set; }
        public string LocaleValue { get; set; }
    }
    public class LocaleStringResource : BaseEntity { public int LanguageId { get; set; } public string ResourceName { get; set; } public string ResourceValue { get; set; } }
    public class LocalizationSettings : ISettings { public bool SeoFriendlyUrlsForLanguagesEnabled { get; set; } }
}

namespace Nop.Core.Domain.Seo
{
    public interface ISlugSupported { }
    public class UrlRecord : BaseEntity
    {
        public int EntityId { get; set; }
        public string EntityName { get; set; }
        public string Slug { get; set; }
        public bool IsActive { get; set; }
        public int LanguageId { get; set; }
    }
}

namespace Nop.Core.Domain.Security
{
    public interface IAclSupported { bool SubjectToAcl { get; set; } }
    public class AclRecord : BaseEntity { public int EntityId { get; set; } public string EntityName { get; set; } public int CustomerRoleId { get; set; } }
    public class PermissionRecord : BaseEntity { public string Name { get; set; } public string SystemName { get; set; } public string Category { get; set; } }
    public class PermissionRecordCustomerRoleMapping : BaseEntity { public int PermissionRecordId { get; set; } public int CustomerRoleId { get; set; } }
    /// <summary>
    /// Members take the default values 0 and 1 here, whereas nopCommerce numbers them 10 and 20, so
    /// stored integers differ.
    /// </summary>
    public enum CaptchaType { CheckBoxReCaptchaV2, ReCaptchaV3 }
    public class CaptchaSettings : ISettings
    {
        public bool Enabled { get; set; }
        public CaptchaType CaptchaType { get; set; }
        public string ReCaptchaApiUrl { get; set; }
        public string ReCaptchaPublicKey { get; set; }
        public string ReCaptchaTheme { get; set; }
        public string ReCaptchaDefaultLanguage { get; set; }
        public bool AutomaticallyChooseLanguage { get; set; }
    }
    public class SecuritySettings : ISettings
    {
        public bool HoneypotEnabled { get; set; }
        public string HoneypotInputName { get; set; }
        public bool LogHoneypotDetection { get; set; }
    }
}

namespace Nop.Core.Domain.Logging
{
    public class ActivityLogType : BaseEntity { public string SystemKeyword { get; set; } public string Name { get; set; } public bool Enabled { get; set; } }
    public class ActivityLog : BaseEntity
    {
        public int ActivityLogTypeId { get; set; }
        public int? EntityId { get; set; }
        public string EntityName { get; set; }
        public int CustomerId { get; set; }
        public string Comment { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public string IpAddress { get; set; }
    }
}

namespace Nop.Core.Domain.Media
{
    public enum PictureType { Entity = 1 }
    public class Download : BaseEntity
    {
        public Guid DownloadGuid { get; set; }
        public bool UseDownloadUrl { get; set; }
        public string DownloadUrl { get; set; }
        public byte[] DownloadBinary { get; set; }
        public string ContentType { get; set; }
        public string Filename { get; set; }
        public string Extension { get; set; }
        public bool IsNew { get; set; }
    }
    public class Picture : BaseEntity
    {
        public string MimeType { get; set; }
        public string SeoFilename { get; set; }
        public bool IsNew { get; set; }
    }
    public class PictureBinary : BaseEntity { public int PictureId { get; set; } public byte[] BinaryData { get; set; } }
}

namespace Nop.Core.Domain.Catalog
{
    public class Product : BaseEntity, ILocalizedEntity
    {
        public string Name { get; set; }
        public string Sku { get; set; }
        public string ShortDescription { get; set; }
        public decimal Price { get; set; }
        public bool Published { get; set; }
        public bool Deleted { get; set; }
        public int DisplayOrder { get; set; }
    }
    public class Category : BaseEntity, ILocalizedEntity
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int ParentCategoryId { get; set; }
        public bool Published { get; set; }
        public bool Deleted { get; set; }
        public int DisplayOrder { get; set; }
    }
    public class Manufacturer : BaseEntity, ILocalizedEntity
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Published { get; set; }
        public bool Deleted { get; set; }
        public int DisplayOrder { get; set; }
    }
    public class ProductCategory : BaseEntity { public int ProductId { get; set; } public int CategoryId { get; set; } }
    public class ProductManufacturer : BaseEntity { public int ProductId { get; set; } public int ManufacturerId { get; set; } }
    public class CatalogSettings : ISettings { public bool IgnoreAcl { get; set; } public bool IgnoreStoreLimitations { get; set; } }
}

namespace Nop.Core.Domain.Topics
{
    public class Topic : BaseEntity, ILocalizedEntity
    {
        public string SystemName { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public bool Published { get; set; }
    }
}

namespace Nop.Core.Domain.Directory
{
    public class Country : BaseEntity, ILocalizedEntity
    {
        public string Name { get; set; }
        public string TwoLetterIsoCode { get; set; }
        public bool Published { get; set; }
        public int DisplayOrder { get; set; }
    }
    public class StateProvince : BaseEntity, ILocalizedEntity
    {
        public int CountryId { get; set; }
        public string Name { get; set; }
        public string Abbreviation { get; set; }
        public bool Published { get; set; }
    }
}

namespace Nop.Core.Domain.Messages
{
    public class MessageTemplate : BaseEntity, Stores.IStoreMappingSupported
    {
        public string Name { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public bool IsActive { get; set; }
        public int EmailAccountId { get; set; }
        public bool LimitedToStores { get; set; }
    }
    public class EmailAccount : BaseEntity { public string Email { get; set; } public string DisplayName { get; set; } }
    public class QueuedEmail : BaseEntity
    {
        public string From { get; set; }
        public string FromName { get; set; }
        public string To { get; set; }
        public string ToName { get; set; }
        public string ReplyTo { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public int EmailAccountId { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }
    public class EmailAccountSettings : ISettings { public int DefaultEmailAccountId { get; set; } }
}

namespace Nop.Core.Domain.Cms
{
    public class WidgetSettings : ISettings { public List<string> ActiveWidgetSystemNames { get; set; } = []; }
}

namespace Nop.Core.Domain.Gdpr
{
    public class CustomerPermanentlyDeleted(int customerId) { public int CustomerId { get; } = customerId; }
}
