// Stand-in for the host's schema layer: entity tables built by convention, table names, and FluentMigrator on in-memory SQLite.
using System.Collections.Concurrent;
using System.Data;
using System.Globalization;
using System.Reflection;
using FluentMigrator;
using FluentMigrator.Builders.Create.Table;
using FluentMigrator.Runner;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Nop.Core;
using Nop.Data.Mapping;
using Nop.Data.Mapping.Builders;

namespace Nop.Data.Mapping
{
    public interface INameCompatibility
    {
        Dictionary<Type, string> TableNames { get; }
        Dictionary<(Type, string), string> ColumnName { get; }
    }

    public static class NameCompatibilityManager
    {
        private static readonly ConcurrentDictionary<Assembly, INameCompatibility[]> Found = new();

        public static string GetTableName(Type type)
        {
            foreach (var nc in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => Found.GetOrAdd(a, x => LoadableTypes(x)
                .Where(t => typeof(INameCompatibility).IsAssignableFrom(t) && t is { IsClass: true, IsAbstract: false })
                .Select(t => (INameCompatibility)Activator.CreateInstance(t)).ToArray())))
                if (nc.TableNames.TryGetValue(type, out var name))
                    return name;
            return type.Name;
        }

        internal static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }
    }
}

namespace Nop.Data.Mapping.Builders
{
    public abstract class NopEntityBuilder<TEntity> where TEntity : BaseEntity
    {
        public abstract void MapEntity(CreateTableExpressionBuilder table);
    }
}

namespace Nop.Data.Migrations
{
    /// <summary>
    /// Only NoMatter exists here, while nopCommerce also has Installation and Update.
    /// </summary>
    public enum MigrationProcessType { NoMatter }

    // the version is the ticks of the given date ("yyyy/MM/dd HH:mm:ss:fffffff")
    public class NopSchemaMigrationAttribute : MigrationAttribute
    {
        /// <summary>
        /// The target process argument is ignored, so every migration runs whenever the assembly is
        /// migrated.
        /// </summary>
        public NopSchemaMigrationAttribute(string dateTime, string description, MigrationProcessType targetMigrationProcess = MigrationProcessType.NoMatter)
            : base(DateTime.ParseExact(dateTime, "yyyy/MM/dd HH:mm:ss:fffffff", CultureInfo.InvariantCulture).Ticks, description) { }
    }

    public interface IMigrationManager
    {
        void ApplyUpMigrations(Assembly assembly);
        void ApplyDownMigrations(Assembly assembly);
    }

    // one private in-memory database per manager, kept alive by a connection open for the manager's life
    public class MigrationManager : IMigrationManager, IDisposable
    {
        private readonly string _connectionString = $"Data Source=nop-{Guid.NewGuid():N};Mode=Memory;Cache=Shared";
        private readonly SqliteConnection _keepAlive;
        private readonly ILogger<MigrationManager> _logger;
        private readonly InMemoryStore _store;

        public MigrationManager(ILogger<MigrationManager> logger, InMemoryStore store)
        {
            _logger = logger;
            _store = store;
            _keepAlive = new SqliteConnection(_connectionString);
            _keepAlive.Open();
        }

        public void ApplyUpMigrations(Assembly assembly) => Run(assembly, r => r.MigrateUp());

        // a dropped table takes its rows with it
        public void ApplyDownMigrations(Assembly assembly)
        {
            var dropped = Tables();
            Run(assembly, r => r.MigrateDown(0));
            dropped.ExceptWith(Tables());
            _store.Clear(t => dropped.Contains(NameCompatibilityManager.GetTableName(t)));
        }

        private HashSet<string> Tables()
        {
            using var cmd = _keepAlive.CreateCommand();
            cmd.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table'";
            using var r = cmd.ExecuteReader();
            var names = new HashSet<string>();
            while (r.Read()) names.Add(r.GetString(0));
            return names;
        }

        private void Run(Assembly assembly, Action<IMigrationRunner> action)
        {
            using var services = new ServiceCollection()
                .AddLogging(b => b.AddProvider(new ForwardingLoggerProvider(_logger)))
                .AddFluentMigratorCore()
                .ConfigureRunner(rb => rb.AddSQLite().WithGlobalConnectionString(_connectionString).ScanIn(assembly).For.Migrations())
                .BuildServiceProvider(false);
            using var scope = services.CreateScope();
            action(scope.ServiceProvider.GetRequiredService<IMigrationRunner>());
        }

        public void Dispose() => _keepAlive.Dispose();

        private class ForwardingLoggerProvider(ILogger logger) : ILoggerProvider
        {
            public ILogger CreateLogger(string categoryName) => logger;
            public void Dispose() { }
        }
    }
}

namespace Nop.Data.Extensions
{
    public static class MigrationExtensions
    {
        private static readonly Dictionary<Type, Func<ICreateTableColumnAsTypeSyntax, ICreateTableColumnOptionOrWithColumnSyntax>> ColumnTypes = new()
        {
            [typeof(int)] = c => c.AsInt32(),
            [typeof(bool)] = c => c.AsBoolean(),
            [typeof(decimal)] = c => c.AsDecimal(18, 4),
            [typeof(DateTime)] = c => c.AsDateTime2(),
            [typeof(Guid)] = c => c.AsGuid(),
            [typeof(string)] = c => c.AsString(int.MaxValue)
        };

        // Id key, the entity builder's columns, then one column per other plain writable property (an enum backed by <Name>Id is skipped)
        public static void CreateTableIfNotExists<TEntity>(this MigrationBase migration) where TEntity : BaseEntity
        {
            var type = typeof(TEntity);
            var tableName = NameCompatibilityManager.GetTableName(type);
            if (migration.Schema.Table(tableName).Exists())
                return;
            var table = (CreateTableExpressionBuilder)migration.Create.Table(tableName);
            table.WithColumn(nameof(BaseEntity.Id)).AsInt32().PrimaryKey().Identity();
            var builderType = NameCompatibilityManager.LoadableTypes(type.Assembly)
                .FirstOrDefault(t => !t.IsAbstract && t.BaseType == typeof(NopEntityBuilder<TEntity>));
            if (builderType != null)
                ((NopEntityBuilder<TEntity>)Activator.CreateInstance(builderType)).MapEntity(table);
            foreach (var c in table.Expression.Columns.Where(c => c.ForeignKey?.OnDelete == Rule.Cascade))
                InMemoryStore.Cascades[(c.ForeignKey.PrimaryTable, type, c.Name)] = 0;
            foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                if (!p.CanWrite || table.Expression.Columns.Any(c => c.Name == p.Name) || (t.IsEnum && type.GetProperty(p.Name + "Id") != null))
                    continue;
                if (ColumnTypes.TryGetValue(t.IsEnum ? typeof(int) : t, out var asType))
                {
                    var column = asType(table.WithColumn(p.Name));
                    if (t == typeof(string) || t != p.PropertyType) column.Nullable(); else column.NotNullable();
                }
            }
        }

        public static ICreateTableColumnOptionOrWithColumnSyntax ForeignKey<TPrimary>(this ICreateTableColumnOptionOrWithColumnSyntax column,
            Rule onDelete = Rule.Cascade) where TPrimary : BaseEntity =>
            column.ForeignKey(NameCompatibilityManager.GetTableName(typeof(TPrimary)), nameof(BaseEntity.Id)).OnDelete(onDelete);
    }
}
