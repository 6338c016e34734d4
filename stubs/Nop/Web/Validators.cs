// Stand-in for the host's validator base: database length rules come from the entity's builder.
using FluentMigrator.Builders.Create.Table;
using FluentMigrator.Expressions;
using FluentMigrator.Infrastructure;
using FluentValidation;
using Nop.Core;
using Nop.Data.Mapping.Builders;

namespace Nop.Web.Framework.Validators;

public abstract class BaseNopValidator<T> : AbstractValidator<T>
{
    /// <summary>
    /// Only string column lengths become rules here; nopCommerce's version also caps decimal
    /// properties by their column precision.
    /// </summary>
    protected void SetDatabaseValidationRules<TEntity>() where TEntity : BaseEntity
    {
        var builderType = typeof(TEntity).Assembly.GetTypes()
            .FirstOrDefault(t => !t.IsAbstract && typeof(NopEntityBuilder<TEntity>).IsAssignableFrom(t));
        if (builderType == null)
            return;
        var table = new CreateTableExpression();
        ((NopEntityBuilder<TEntity>)Activator.CreateInstance(builderType))
            .MapEntity(new CreateTableExpressionBuilder(table, new MigrationContext(null, null, null)));
        foreach (var column in table.Columns.Where(c => c.Size > 0))
        {
            var property = typeof(T).GetProperty(column.Name);
            if (property?.PropertyType == typeof(string))
                RuleFor(x => (string)property.GetValue(x)).Length(0, column.Size.Value).OverridePropertyName(property.Name);
        }
    }
}

public static class ValidatorExtensions
{
    public static IRuleBuilderOptions<T, TProperty> WithMessageAwait<T, TProperty>(this IRuleBuilderOptions<T, TProperty> rule,
        Task<string> message, params object[] args) =>
        rule.WithMessage(string.Format(message.GetAwaiter().GetResult(), args));
}
