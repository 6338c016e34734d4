// Stand-in for the host's data layer: entities kept in memory for the life of the process, with entity events.
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Events;
using Nop.Data.Mapping;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Events;

namespace Nop.Data;

public interface IRepository<T> where T : BaseEntity
{
    IQueryable<T> Table { get; }
    Task<T> GetByIdAsync(int? id, Func<IStaticCacheManager, CacheKey> getCacheKey = null);
    Task<IList<T>> GetAllAsync(Func<IQueryable<T>, IQueryable<T>> func = null, Func<IStaticCacheManager, CacheKey> getCacheKey = null);
    Task InsertAsync(T entity, bool publishEvent = true);
    Task InsertAsync(IList<T> entities, bool publishEvent = true);
    Task UpdateAsync(T entity, bool publishEvent = true);
    Task UpdateAsync(IList<T> entities, bool publishEvent = true);
    Task DeleteAsync(T entity, bool publishEvent = true);
    Task DeleteAsync(IList<T> entities, bool publishEvent = true);
    Task<int> DeleteAsync(Expression<Func<T, bool>> predicate);
}

// one list of rows and an identity counter per entity type, shared by every scope
public class InMemoryStore
{
    public class Rows { public readonly List<BaseEntity> List = []; public int LastId; }
    private readonly ConcurrentDictionary<Type, Rows> _tables = new();
    public Rows Of(Type type) => _tables.GetOrAdd(type, _ => new Rows());
    public void Clear(Func<Type, bool> which) { foreach (var (t, r) in _tables) if (which(t)) lock (r) r.List.Clear(); }
    // cascading foreign keys declared by the entity builders: (parent table, child entity, child column)
    public static readonly ConcurrentDictionary<(string Parent, Type Child, string Column), byte> Cascades = new();
}

internal interface ICascadeDelete { Task DeleteByAsync(string column, HashSet<int> ids, bool publishEvent); }

// rows are stored and handed out as copies, so only Insert/Update/Delete change what is stored
public class EntityRepository<T>(InMemoryStore store, IEventPublisher eventPublisher, IServiceProvider services) : IRepository<T>, ICascadeDelete where T : BaseEntity
{
    private static readonly MethodInfo CloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
    private readonly InMemoryStore.Rows _rows = store.Of(typeof(T));

    private static T Copy(BaseEntity e) => (T)CloneMethod.Invoke(e, null);

    private List<T> Snapshot() { lock (_rows) return _rows.List.Select(Copy).ToList(); }

    public IQueryable<T> Table => Snapshot().AsQueryable();

    /// <summary>
    /// The cache key function is never called here; the host's repository caches the entity under
    /// that key when one is given.
    /// </summary>
    public async Task<T> GetByIdAsync(int? id, Func<IStaticCacheManager, CacheKey> getCacheKey = null) =>
        id is > 0 ? Snapshot().FirstOrDefault(e => e.Id == id) : null;

    /// <summary>
    /// getCacheKey is ignored here as well, while the host's repository caches the list under it.
    /// </summary>
    public async Task<IList<T>> GetAllAsync(Func<IQueryable<T>, IQueryable<T>> func = null, Func<IStaticCacheManager, CacheKey> getCacheKey = null) =>
        (func?.Invoke(Table) ?? Table).ToList();

    public Task InsertAsync(T entity, bool publishEvent = true) => InsertAsync([entity], publishEvent);

    public async Task InsertAsync(IList<T> entities, bool publishEvent = true)
    {
        lock (_rows)
            foreach (var e in entities)
            {
                e.Id = ++_rows.LastId;
                _rows.List.Add(Copy(e));
            }
        if (publishEvent)
            foreach (var e in entities) await eventPublisher.PublishAsync(new EntityInsertedEvent<T>(e));
    }

    public Task UpdateAsync(T entity, bool publishEvent = true) => UpdateAsync([entity], publishEvent);

    public async Task UpdateAsync(IList<T> entities, bool publishEvent = true)
    {
        lock (_rows)
            foreach (var e in entities)
            {
                var i = _rows.List.FindIndex(r => r.Id == e.Id);
                if (i >= 0) _rows.List[i] = Copy(e);
            }
        if (publishEvent)
            foreach (var e in entities) await eventPublisher.PublishAsync(new EntityUpdatedEvent<T>(e));
    }

    public Task DeleteAsync(T entity, bool publishEvent = true) => DeleteAsync([entity], publishEvent);

    /// <summary>
    /// Every given entity is removed here; the host's repository instead marks an entity with a
    /// Deleted flag as deleted and updates it.
    /// </summary>
    public async Task DeleteAsync(IList<T> entities, bool publishEvent = true)
    {
        var ids = entities.Select(e => e.Id).ToHashSet();
        lock (_rows) _rows.List.RemoveAll(r => ids.Contains(r.Id));
        // as the database does: children of a cascading foreign key go too, through their own repository (and events)
        var table = NameCompatibilityManager.GetTableName(typeof(T));
        foreach (var (parent, child, column) in InMemoryStore.Cascades.Keys)
            if (parent == table)
                await ((ICascadeDelete)services.GetRequiredService(typeof(IRepository<>).MakeGenericType(child))).DeleteByAsync(column, ids, publishEvent);
        if (publishEvent)
            foreach (var e in entities) await eventPublisher.PublishAsync(new EntityDeletedEvent<T>(e));
    }

    Task ICascadeDelete.DeleteByAsync(string column, HashSet<int> ids, bool publishEvent)
    {
        var p = typeof(T).GetProperty(column);
        return DeleteAsync(Snapshot().Where(e => p.GetValue(e) is int id && ids.Contains(id)).ToList(), publishEvent);
    }

    /// <summary>
    /// Here each match goes through DeleteAsync, so deleted events are published and cascades run;
    /// the host's predicate delete is a bulk delete that publishes no events.
    /// </summary>
    public async Task<int> DeleteAsync(Expression<Func<T, bool>> predicate)
    {
        var matched = Table.Where(predicate).ToList();
        await DeleteAsync(matched);
        return matched.Count;
    }
}
