/*
 * Sets the lengths of the submission table's text columns and makes every one of them optional.
 * Properties not listed here, such as the form and customer IDs, get conventional mapping, and
 * this builder declares no foreign key for them.
 */
using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.CustomForms.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.CustomForms.Data;

public class CustomFormSubmissionBuilder : NopEntityBuilder<CustomFormSubmission>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // The 45-character IP column fits the longest textual IPv6 address, the IPv4-mapped form,
        // while the page URL limit comes from a shared constant.
        table.WithColumn(nameof(CustomFormSubmission.FormName)).AsString(200).Nullable()
            .WithColumn(nameof(CustomFormSubmission.FormTitle)).AsString(400).Nullable()
            .WithColumn(nameof(CustomFormSubmission.CustomerName)).AsString(200).Nullable()
            .WithColumn(nameof(CustomFormSubmission.CustomerEmail)).AsString(255).Nullable()
            .WithColumn(nameof(CustomFormSubmission.CustomerPhone)).AsString(100).Nullable()
            .WithColumn(nameof(CustomFormSubmission.CustomerIp)).AsString(45).Nullable()
            .WithColumn(nameof(CustomFormSubmission.WidgetZone)).AsString(100).Nullable()
            .WithColumn(nameof(CustomFormSubmission.PageUrl)).AsString(CustomFormsDefaults.MaxPageUrlLength).Nullable();
    }
}
