/*
 * Maps the placement item table, tying each item to one placement through a cascading foreign key
 * so that items are deleted together with their placement.
 */
using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.CustomForms.Domain;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.CustomForms.Data;

public class CustomFormPlacementItemBuilder : NopEntityBuilder<CustomFormPlacementItem>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table.WithColumn(nameof(CustomFormPlacementItem.CustomFormPlacementId))
            .AsInt32()
            .ForeignKey<CustomFormPlacement>(onDelete: System.Data.Rule.Cascade);
    }
}
