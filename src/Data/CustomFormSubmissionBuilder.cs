using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.CustomForms.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.CustomForms.Data;

public class CustomFormSubmissionBuilder : NopEntityBuilder<CustomFormSubmission>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table.WithColumn(nameof(CustomFormSubmission.UserAgent)).AsString(200).Nullable()
            .WithColumn(nameof(CustomFormSubmission.RefererUrl)).AsString(400).Nullable()
            .WithColumn(nameof(CustomFormSubmission.LanguageCode)).AsString(200).Nullable()
            .WithColumn(nameof(CustomFormSubmission.TimeZone)).AsString(255).Nullable()
            .WithColumn(nameof(CustomFormSubmission.IpAddress)).AsString(100).Nullable()
            .WithColumn(nameof(CustomFormSubmission.CaptchaVerified)).AsString(45).Nullable()
            .WithColumn(nameof(CustomFormSubmission.Notes)).AsString(100).Nullable()
            .WithColumn(nameof(CustomFormSubmission.Resolution)).AsString(1000).Nullable();
    }
}
