using MelveVo.Plugin.Misc.CustomForms.Domain;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.CustomForms.Areas.Admin.Models;

/// <summary>
/// Custom form field model
/// </summary>
public partial record CustomFormFieldModel : BaseNopEntityModel
{
    #region Properties

    /// <summary>
    /// Gets or sets the custom from identifier
    /// </summary>
    public int CustomFormId { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the control is displayed or not
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.IsDisplayed")]
    public bool IsDisplayed { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the control is required or not
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.RequiredField")]
    public bool IsRequired { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the control has a mask
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.ShowMask")]
    public bool? ShowMask { get; set; }

    /// <summary>
    /// Gets or sets a value r indicating whether to send the form by email via agreement
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.IsSendForm")]
    public bool IsSendForm { get; set; }

    /// <summary>
    /// Gets or sets the custome form field name
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.Name")]
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the custome form field type
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.ControlType")]
    public CustomFormFieldControlType ControlType { get; set; }

    /// <summary>
    /// Gets or sets the custom form field field phone number
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.PhoneFieldType")]
    public CustomFormPhoneFieldType? PhoneFieldType { get; set; }

    /// <summary>
    /// Gets or sets a value that defines which formats allowed fo file field types
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.AllowedFileExtensions")]
    public string AllowedFileExtensions { get; set; }

    /// <summary>
    /// Gets or sets the custom form field mask
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.Mask")]
    public string Mask { get; set; }

    /// <summary>
    /// Gets or sets the custom form field placeholder text
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.Placeholder")]
    public string Placeholder { get; set; }

    /// <summary>
    /// Gets or sets the custom form field default text
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.DefaultText")]
    public string DefaultText { get; set; }

    /// <summary>
    /// Gets or sets the custom form field minimum length
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.MinLength")]
    public int? MinLength { get; set; }

    /// <summary>
    /// Gets or sets the custom form field maximum length
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.MaxLength")]
    public int? MaxLength { get; set; }

    /// <summary>
    /// Gets or sets the custom form field minimum number
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.MinNumber")]
    public decimal? MinNumber { get; set; }

    /// <summary>
    /// Gets or sets the custom form field maximum number
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.MaxNumber")]
    public decimal? MaxNumber { get; set; }

    /// <summary>
    /// Gets or sets the custom form field minimum file size in megabytes
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.MinFileSize")]
    public decimal? MinFileSize { get; set; }

    /// <summary>
    /// Gets or sets the custom form field maximum file size in megabytes
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.MaxFileSize")]
    public decimal? MaxFileSize { get; set; }

    /// <summary>
    /// Gets or sets the regular expresion value
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.ValidationRegEx")]
    public string ValidationRegEx { get; set; }

    /// <summary>
    /// Gets or sets the field dependency
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.DependsOnField")]
    public int DependsOnFieldId { get; set; }

    /// <summary>
    /// Gets or sets the dependency value
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.DependsOnFieldValue")]
    public int DependsOnValueId { get; set; }

    /// <summary>
    /// Gets or sets the agreement field html text
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.AgreementText")]
    public string AgreementText { get; set; }

    /// <summary>
    /// Gets or sets the checkbox or radiobutton label
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.Label")]
    public string Label { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to show the field as child in the submitted form
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.UseChildInSubmitForm")]
    public bool IsChild { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the selected checkbox by default
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.SelectedByDefault")]
    public bool? Checked { get; set; }

    /// <summary>
    /// Gets or sets the field description
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.Description")]
    public string Description { get; set; }

    /// <summary>
    /// Gets or sets the position where are place the description
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.DescriptionPosition")]
    public CustomFormFieldDescriptionPosition? DescriptionPosition { get; set; }

    /// <summary>
    /// Gets or sets the display order
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.DisplayOrder")]
    public int DisplayOrder { get; set; }

    /// <summary>
    /// Gets or sets a value indicating wheter a label should be displayed or not when the field uses as child on another custom form
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomForms.Field.Fields.ChildFieldDisplayLabelText")]
    public bool? DisplayLabelText { get; set; }

    #endregion
}
