/*
 * Records one sent form. It stores the form's id along with its name and title, the store,
 * customer and language, the contact values, the answers as XML and as HTML, and where the form
 * was shown, such as the placement, widget zone, URL and the product, category or manufacturer.
 * Status and source type are stored as ints and read through enum properties.
 */
using Nop.Core;

namespace MelveVo.Plugin.Misc.CustomForms.Domain;

public class CustomFormSubmission : BaseEntity
{
    public int CustomFormId { get; set; }

    public string FormName { get; set; }

    public string FormTitle { get; set; }

    public int StoreId { get; set; }

    public int CustomerId { get; set; }

    public int CustomerLanguageId { get; set; }

    public int StatusId { get; set; }

    public string CustomerName { get; set; }

    public string CustomerEmail { get; set; }

    public string CustomerPhone { get; set; }

    public int CountryId { get; set; }

    public int StateProvinceId { get; set; }

    public string CustomerIp { get; set; }

    public string ValuesXml { get; set; }

    public string DetailsHtml { get; set; }

    public int SourceTypeId { get; set; }

    public int PlacementId { get; set; }

    public string WidgetZone { get; set; }

    public string PageUrl { get; set; }

    public int ProductId { get; set; }

    public int CategoryId { get; set; }

    public int ManufacturerId { get; set; }

    public string AdminNote { get; set; }

    public DateTime CreatedOnUtc { get; set; }

    /// <summary>
    /// Nullable, unlike CreatedOnUtc, so a submission that has never been updated has no value
    /// here.
    /// </summary>
    public DateTime? UpdatedOnUtc { get; set; }

    /// <summary>
    /// A plain cast in both directions; an unknown StatusId still reads back as an enum value.
    /// </summary>
    public CustomFormSubmissionStatus Status
    {
        get => (CustomFormSubmissionStatus)StatusId;
        set => StatusId = (int)value;
    }

    public CustomFormSourceType SourceType
    {
        get => (CustomFormSourceType)SourceTypeId;
        set => SourceTypeId = (int)value;
    }
}
