/*
 * Sets the shape of the CustomFormField table and ties each field to its form. CustomFormId is a
 * foreign key with cascading delete, so deleting a form row also deletes its field rows. Name is
 * required at up to 400 characters; HintText allows 1000 and QueryStringKey only 50.
 */
using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.CustomForms.Domain;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.CustomForms.Data;

public class CustomFormFieldBuilder : NopEntityBuilder<CustomFormField>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // Changing a length here changes only newly created tables, since MapEntity describes the
        // CREATE TABLE expression.
        table
            .WithColumn(nameof(CustomFormField.CustomFormId))
            .AsInt32()
            .ForeignKey<CustomForm>(onDelete: System.Data.Rule.Cascade)
            .WithColumn(nameof(CustomFormField.Name))
            .AsString(400)
            .NotNullable()
            .WithColumn(nameof(CustomFormField.DefaultValue))
            .AsString(400)
            .Nullable()
            .WithColumn(nameof(CustomFormField.Placeholder))
            .AsString(400)
            .Nullable()
            .WithColumn(nameof(CustomFormField.HintText))
            .AsString(1000)
            .Nullable()
            .WithColumn(nameof(CustomFormField.QueryStringKey))
            .AsString(50)
            .Nullable();
    }
}
