using System.ComponentModel.DataAnnotations;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models;

/// <summary>
/// Custom form field value model
/// </summary>
public partial record CustomFormFieldValueModel : BaseNopEntityModel, ILocalizedModel<CustomFormFieldValueLocalizedModel>
{
    #region Ctor

    public CustomFormFieldValueModel()
    {
        Locales = new List<CustomFormFieldValueLocalizedModel>();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the customer form field identifier
    /// </summary>
    public int CustomFormFieldId { get; set; }

    /// <summary>
    /// Gets or sets the custom form field value text
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.FieldValue.Fields.Name")]
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the color squares RGB value
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.FieldValue.Fields.ColorSquaresRgb")]
    public string ColorSquaresRgb { get; set; }

    public bool DisplayColorSquaresRgb { get; set; }

    /// <summary>
    /// Gets or sets the picture identifier
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.FieldValue.Fields.PictureId")]
    [UIHint("Picture")]
    public int PictureId { get; set; }

    public bool DisplayPicture { get; set; }

    public string PictureThumbnailUrl { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this checkbox or a radio button will be automatically check on first page
    /// open. It will allow a customer to leave this field empty without auto select the first item from the field values 
    /// automatically.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.FieldValue.Fields.IsPreSelected")]
    public bool IsPreSelected { get; set; }

    /// <summary>
    /// Gets or sets the display order
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.FieldValue.Fields.DisplayOrder")]
    public int DisplayOrder { get; set; }

    /// <summary>
    /// Gets or sets the custom form field value localized model
    /// </summary>
    public IList<CustomFormFieldValueLocalizedModel> Locales { get; set; }

    #endregion
}

/// <summary>
/// A custom form field value localized model
/// </summary>
public partial class CustomFormFieldValueLocalizedModel : ILocalizedLocaleModel
{
    #region Properties

    /// <summary>
    /// Gets or sets the languague identifier
    /// </summary>
    public int LanguageId { get; set; }

    /// <summary>
    /// Gets or sets the custom form value name
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.FieldValue.Fields.Name")]
    public string Name { get; set; }

    #endregion
}
