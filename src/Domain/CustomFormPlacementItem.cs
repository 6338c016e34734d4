/*
 * Links a placement to one targeted entity, whose kind is stored as EntityTypeId and read through
 * the EntityType enum.
 */
using Nop.Core;

namespace MelveVo.Plugin.Misc.CustomForms.Domain;

public class CustomFormPlacementItem : BaseEntity
{
    public int CustomFormPlacementId { get; set; }

    public int EntityTypeId { get; set; }

    public int EntityId { get; set; }

    public CustomFormPlacementItemType EntityType
    {
        // A plain cast, so an id with no matching enum member still converts.
        get => (CustomFormPlacementItemType)EntityTypeId;
        set => EntityTypeId = (int)value;
    }
}
