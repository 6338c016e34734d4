/*
 * Sets the explicit column shape of the CustomForm table when the table is created through
 * FluentMigrator. Name is the one required column and is capped at 200 characters. The other six
 * columns listed are nullable strings of 100 or 400 characters. Only these seven columns get a
 * length and nullability here.
 */
using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.CustomForms.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.CustomForms.Data;

public class CustomFormBuilder : NopEntityBuilder<CustomForm>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // Values longer than these lengths will not fit the columns, so edit forms that accept
        // longer text need matching limits.
        table
            .WithColumn(nameof(CustomForm.Name))
            .AsString(200)
            .NotNullable()
            .WithColumn(nameof(CustomForm.PageTitle))
            .AsString(400)
            .Nullable()
            .WithColumn(nameof(CustomForm.CssClass))
            .AsString(100)
            .Nullable()
            .WithColumn(nameof(CustomForm.SendButtonCaption))
            .AsString(100)
            .Nullable()
            .WithColumn(nameof(CustomForm.MetaKeywords))
            .AsString(400)
            .Nullable()
            .WithColumn(nameof(CustomForm.MetaTitle))
            .AsString(400)
            .Nullable()
            .WithColumn(nameof(CustomForm.MetaDescription))
            .AsString(400)
            .Nullable();
    }
}
