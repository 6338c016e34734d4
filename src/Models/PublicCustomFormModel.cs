/*
 * Holds the data for showing and posting back one public custom form. It carries display text,
 * page metadata, enable and required flags for the built-in contact fields, the dynamic fields
 * with their options, captcha and honeypot settings, the page the form was posted from, and the
 * outcome of a submission. Nested records describe each field, each of a field's values and each
 * error. The constructor starts every collection empty, so a new instance has lists ready to fill.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using System.ComponentModel;
using MelveVo.Plugin.Misc.CustomForms.Domain;

namespace MelveVo.Plugin.Misc.CustomForms.Models;

/// <summary>
/// Represents the public form model.
/// </summary>
public record PublicCustomFormModel : BaseNopEntityModel
{
    /// <summary>
    /// Assigns empty lists to all four collection properties, so a new model never has them null;
    /// the public setters can still replace them, null included.
    /// </summary>
    public PublicCustomFormModel()
    {
        AvailableCountries = new List<SelectListItem>();
        AvailableStates = new List<SelectListItem>();
        Fields = new List<FieldModel>();
        Errors = new List<ErrorModel>();
    }

    public string InstanceId { get; set; }

    public string FormDomId { get; set; }

    public bool IsWidget { get; set; }

    public int PlacementId { get; set; }

    public string WidgetZone { get; set; }

    public string CssClass { get; set; }

    public string PageTitle { get; set; }

    public string Description { get; set; }

    public string ThankYouMessage { get; set; }

    public string SendButtonCaption { get; set; }

    public bool ShowTitle { get; set; }

    public bool ShowDescription { get; set; }

    public string SeName { get; set; }

    public string MetaTitle { get; set; }

    public string MetaDescription { get; set; }

    public string MetaKeywords { get; set; }

    public string CanonicalUrl { get; set; }

    public string FormActionUrl { get; set; }

    public string Name { get; set; }

    public string EmailAddress { get; set; }

    public string Phone { get; set; }

    public int CountryId { get; set; }

    public int StateProvinceId { get; set; }

    /// <summary>
    /// Name, email, phone, country and state each have an Enabled and a Required flag; the model
    /// does not check that Required implies Enabled.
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

    /// <summary>
    /// CountryId and StateProvinceId hold the chosen values, but the model does not require them to
    /// match an item in these lists.
    /// </summary>
    public IList<SelectListItem> AvailableCountries { get; set; }

    public IList<SelectListItem> AvailableStates { get; set; }

    public IList<FieldModel> Fields { get; set; }

    /// <summary>
    /// These flags are set on their own and are not worked out from the Fields list here.
    /// </summary>
    public bool HasConditions { get; set; }

    public bool HasFileUpload { get; set; }

    public int ImageSquaresPictureSize { get; set; }

    // Captcha / Honeypot
    public bool DisplayCaptcha { get; set; }

    public string CaptchaType { get; set; }

    public string CaptchaSiteKey { get; set; }

    public string CaptchaTheme { get; set; }

    public string CaptchaApiUrl { get; set; }

    public string CaptchaLanguage { get; set; }

    public bool DisplayHoneypot { get; set; }

    public string HoneypotInputName { get; set; }

    // Post context
    public string SourcePageUrl { get; set; }

    public int SourceProductId { get; set; }

    public int SourceCategoryId { get; set; }

    public int SourceManufacturerId { get; set; }

    // Current customer form behavior
    public bool IsRegisted { get; set; }

    // Result
    public IList<ErrorModel> Errors { get; set; }

    public bool SuccessfullySent { get; set; }

    public string Result { get; set; }

    public int SubmissionId { get; set; }

    /// <summary>
    /// Pairs the Key of an error with its text in Message.
    /// </summary>
    public record ErrorModel
    {
        public string Key { get; set; }

        public string Message { get; set; }
    }

    public record FieldModel : BaseNopEntityModel
    {
        /// <summary>
        /// Starts AllowedFileExtensions and Values as empty lists rather than null.
        /// </summary>
        public FieldModel()
        {
            AllowedFileExtensions = new List<string>();
            Values = new List<FieldValueModel>();
        }

        public string Name { get; set; }

        public CustomFormFieldControlType ControlType { get; set; }

        public bool IsRequired { get; set; }

        public string DefaultValue { get; set; }

        public string Placeholder { get; set; }

        public string HintText { get; set; }

        public CustomFormFieldValidationType ValidationType { get; set; }

        /// <summary>
        /// The day, month and year parts are nullable, so an unset part is null rather than zero,
        /// and the model does not check that they form a real date.
        /// </summary>
        public int? SelectedDay { get; set; }

        public int? SelectedMonth { get; set; }

        public int? SelectedYear { get; set; }

        public IList<string> AllowedFileExtensions { get; set; }

        public string UploadedFileName { get; set; }

        public string UploadedFileUrl { get; set; }

        public bool IsHidden { get; set; }

        public IList<FieldValueModel> Values { get; set; }
    }

    /// <summary>
    /// Describes one selectable value of a field; the color and picture strings are plain text, and
    /// IsPreSelected is a flag stored on each value.
    /// </summary>
    public record FieldValueModel : BaseNopEntityModel
    {
        public string Name { get; set; }

        public string ColorSquaresRgb { get; set; }

        public string PictureUrl { get; set; }

        public string FullPictureUrl { get; set; }

        public bool IsPreSelected { get; set; }
    }
}
