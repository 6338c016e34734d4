/*
 * Describes one input on a form and belongs to that form through CustomFormId. The control type
 * and the validation type are stored as ints, and typed enum properties convert them in both
 * directions. The length and file limits are nullable, so each one can be left unset.
 */
using Nop.Core;
using Nop.Core.Domain.Localization;

namespace MelveVo.Plugin.Misc.CustomForms.Domain;

public class CustomFormField : BaseEntity, ILocalizedEntity
{
    public int CustomFormId { get; set; }

    public string Name { get; set; }

    public int ControlTypeId { get; set; }

    public bool IsRequired { get; set; }

    public int DisplayOrder { get; set; }

    public int? ValidationMinLength { get; set; }

    public int? ValidationMaxLength { get; set; }

    public string ValidationFileAllowedExtensions { get; set; }

    public int? ValidationFileMaximumSize { get; set; }

    public int ValidationTypeId { get; set; }

    public string DefaultValue { get; set; }

    public string Placeholder { get; set; }

    public string HintText { get; set; }

    public string QueryStringKey { get; set; }

    /// <summary>
    /// Kept as raw XML text; this type neither parses it nor checks it.
    /// </summary>
    public string ConditionAttributeXml { get; set; }

    /// <summary>
    /// A plain cast in both directions: an int with no matching enum member still reads back
    /// without error, so check it with Enum.IsDefined if needed.
    /// </summary>
    public CustomFormFieldControlType ControlType
    {
        get => (CustomFormFieldControlType)ControlTypeId;
        set => ControlTypeId = (int)value;
    }

    public CustomFormFieldValidationType ValidationType
    {
        get => (CustomFormFieldValidationType)ValidationTypeId;
        set => ValidationTypeId = (int)value;
    }
}
