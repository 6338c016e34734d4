/*
 * Sets the shape of the CustomFormFieldValue table and links each value to its field. Because the
 * field table already cascades from the form, deleting a form removes its fields and then their
 * values.
 */
using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.CustomForms.Domain;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.CustomForms.Data;

public class CustomFormFieldValueBuilder : NopEntityBuilder<CustomFormFieldValue>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // Name is required; ColorSquaresRgb is optional and capped at 100 characters.
        table
            .WithColumn(nameof(CustomFormFieldValue.CustomFormFieldId))
            .AsInt32()
            .ForeignKey<CustomFormField>(onDelete: System.Data.Rule.Cascade)
            .WithColumn(nameof(CustomFormFieldValue.Name))
            .AsString(400)
            .NotNullable()
            .WithColumn(nameof(CustomFormFieldValue.ColorSquaresRgb))
            .AsString(100)
            .Nullable();
    }
}
