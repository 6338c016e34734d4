using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.CustomForms.Domain;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.CustomForms.Data;

public class CustomFormPlacementBuilder : NopEntityBuilder<CustomFormPlacement>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table.WithColumn(nameof(CustomFormPlacement.CustomFormId))
            .AsInt32()
            .ForeignKey<CustomForm>(onDelete: System.Data.Rule.Cascade)
            .WithColumn(nameof(CustomFormPlacement.ComponentKind))
            .AsString(100)
            .NotNullable()
            .WithColumn(nameof(CustomFormPlacement.ProductWidgetSlot))
            .AsString(400)
            .Nullable()
            .WithColumn(nameof(CustomFormPlacement.CategoryPageSlot))
            .AsString(400)
            .Nullable()
            .WithColumn(nameof(CustomFormPlacement.BlogPostPageSlot))
            .AsString(400)
            .Nullable();
    }
}
