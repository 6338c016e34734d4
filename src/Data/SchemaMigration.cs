/*
 * Creates the plugin's six tables and four nonclustered indexes in Up, and drops the tables again
 * in Down. Up checks each table and index before creating it, so it can run again over a partly
 * built schema without failing. Indexes are added only after all tables exist. Table names are
 * resolved through the name compatibility mapping, so the existence checks, creation and deletion
 * all refer to the same physical table.
 */
using FluentMigrator;
using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.CustomForms.Domain;
using Nop.Core;
using Nop.Data.Extensions;
using Nop.Data.Migrations;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.CustomForms.Data;

/// <summary>
/// Initial base table creation migration.
/// </summary>
[NopSchemaMigration("2026/12/01 14:37:26:5918347",
    "MelveVo.CustomForms base schema",
    MigrationProcessType.NoMatter)]
public class SchemaMigration : Migration
{
    #region Constants

    /// <summary>
    /// Index names are fixed so that Up can look each one up by name before creating it.
    /// </summary>
    private const string CustomFormPlacementItemTypeEntityIndexName = "IX_ZENDATRA_CustomFormPlacementItem_Type_Entity";
    private const string CustomFormSubmissionCustomFormIdIndexName = "IX_ZENDATRA_CustomFormSubmission_CustomFormId";
    private const string CustomFormSubmissionCustomerIdIndexName = "IX_ZENDATRA_CustomFormSubmission_CustomerId";
    private const string CustomFormSubmissionCreatedOnUtcIndexName = "IX_ZENDATRA_CustomFormSubmission_CreatedOnUtc";

    #endregion

    #region Utils

    /// <summary>
    /// Get the real table name
    /// </summary>
    private static string GetTableName<T>() where T : BaseEntity
    {
        // Resolves the entity type to its mapped table name, which may differ from the class name,
        // so that existence checks match the table that CreateTableIfNotExists builds.
        return NameCompatibilityManager.GetTableName(typeof(T));
    }

    #endregion

    #region Methods

    /// <summary>
    /// Collect the UP migration expressions
    /// </summary>
    public override void Up()
    {
        // Tables that already exist are skipped, for example when some were created before and
        // others were not.
        if (!Schema.Table(GetTableName<CustomForm>()).Exists())
            this.CreateTableIfNotExists<CustomForm>();

        if (!Schema.Table(GetTableName<CustomFormField>()).Exists())
            this.CreateTableIfNotExists<CustomFormField>();

        if (!Schema.Table(GetTableName<CustomFormFieldValue>()).Exists())
            this.CreateTableIfNotExists<CustomFormFieldValue>();

        // Placements must come after forms, and placement items after placements, because each
        // builder declares a foreign key to the table created before it.
        if (!Schema.Table(GetTableName<CustomFormPlacement>()).Exists())
            this.CreateTableIfNotExists<CustomFormPlacement>();

        if (!Schema.Table(GetTableName<CustomFormPlacementItem>()).Exists())
            this.CreateTableIfNotExists<CustomFormPlacementItem>();

        if (!Schema.Table(GetTableName<CustomFormSubmission>()).Exists())
            this.CreateTableIfNotExists<CustomFormSubmission>();

        // The composite index is ordered by entity type and then entity ID, so it serves lookups
        // by type alone or by type and entity together, since the type column leads.
        var placementItemTableName = GetTableName<CustomFormPlacementItem>();
        if (!Schema.Table(placementItemTableName).Index(CustomFormPlacementItemTypeEntityIndexName).Exists())
        {
            Create.Index(CustomFormPlacementItemTypeEntityIndexName)
                .OnTable(placementItemTableName)
                .OnColumn(nameof(CustomFormPlacementItem.EntityTypeId)).Ascending()
                .OnColumn(nameof(CustomFormPlacementItem.EntityId)).Ascending()
                .WithOptions().NonClustered();
        }

        // Each of the three submission indexes covers a single column, supporting filtering or
        // sorting of submissions by form, by customer or by creation time.
        var submissionTableName = GetTableName<CustomFormSubmission>();
        if (!Schema.Table(submissionTableName).Index(CustomFormSubmissionCustomFormIdIndexName).Exists())
        {
            Create.Index(CustomFormSubmissionCustomFormIdIndexName)
                  .OnTable(submissionTableName).OnColumn(nameof(CustomFormSubmission.CustomFormId)).Ascending()
                  .WithOptions().NonClustered();
        }

        if (!Schema.Table(submissionTableName).Index(CustomFormSubmissionCustomerIdIndexName).Exists())
        {
            Create.Index(CustomFormSubmissionCustomerIdIndexName)
                  .OnTable(submissionTableName).OnColumn(nameof(CustomFormSubmission.CustomerId)).Ascending()
                  .WithOptions().NonClustered();
        }

        if (!Schema.Table(submissionTableName).Index(CustomFormSubmissionCreatedOnUtcIndexName).Exists())
        {
            Create.Index(CustomFormSubmissionCreatedOnUtcIndexName)
                  .OnTable(submissionTableName).OnColumn(nameof(CustomFormSubmission.CreatedOnUtc)).Ascending()
                  .WithOptions().NonClustered();
        }
    }

    /// <summary>
    /// Collects the DOWN migration expressions
    /// </summary>
    public override void Down()
    {
        // Tables are dropped child first, placement items before placements and placements before
        // forms, so that no drop is blocked by a foreign key from a table that still exists.
        if (Schema.Table(GetTableName<CustomFormSubmission>()).Exists())
            Delete.Table(GetTableName<CustomFormSubmission>());

        if (Schema.Table(GetTableName<CustomFormPlacementItem>()).Exists())
            Delete.Table(GetTableName<CustomFormPlacementItem>());

        if (Schema.Table(GetTableName<CustomFormPlacement>()).Exists())
            Delete.Table(GetTableName<CustomFormPlacement>());

        if (Schema.Table(GetTableName<CustomFormFieldValue>()).Exists())
            Delete.Table(GetTableName<CustomFormFieldValue>());

        if (Schema.Table(GetTableName<CustomFormField>()).Exists())
            Delete.Table(GetTableName<CustomFormField>());

        if (Schema.Table(GetTableName<CustomForm>()).Exists())
            Delete.Table(GetTableName<CustomForm>());
    }

    #endregion
}
