/*
 * Describes one selectable option of a field, ordered by DisplayOrder, with an optional colour
 * string and a picture id.
 */
using Nop.Core;
using Nop.Core.Domain.Localization;

namespace MelveVo.Plugin.Misc.CustomForms.Domain;

public class CustomFormFieldValue : BaseEntity, ILocalizedEntity
{
    public int CustomFormFieldId { get; set; }

    public string Name { get; set; }

    public string ColorSquaresRgb { get; set; }

    /// <summary>
    /// A plain int rather than a nullable one.
    /// </summary>
    public int PictureId { get; set; }

    public bool IsPreSelected { get; set; }

    public int DisplayOrder { get; set; }
}
