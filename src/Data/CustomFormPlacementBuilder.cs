/*
 * Maps the placement table: each row points to one form and a required widget zone of up to 100
 * characters, with store IDs, customer role IDs and an admin comment kept as optional text of up
 * to 400 characters.
 */
using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.CustomForms.Domain;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.CustomForms.Data;

public class CustomFormPlacementBuilder : NopEntityBuilder<CustomFormPlacement>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // Cascade delete removes a form's placements along with the form, and the item builder's
        // cascade then removes their placement items too.
        table.WithColumn(nameof(CustomFormPlacement.CustomFormId))
            .AsInt32()
            .ForeignKey<CustomForm>(onDelete: System.Data.Rule.Cascade)
            .WithColumn(nameof(CustomFormPlacement.WidgetZone))
            .AsString(100)
            .NotNullable()
            .WithColumn(nameof(CustomFormPlacement.StoreIds))
            .AsString(400)
            .Nullable()
            .WithColumn(nameof(CustomFormPlacement.CustomerRoleIds))
            .AsString(400)
            .Nullable()
            .WithColumn(nameof(CustomFormPlacement.AdminComment))
            .AsString(400)
            .Nullable();
    }
}
