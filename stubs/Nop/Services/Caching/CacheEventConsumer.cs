// Stand-in for the host's cache event consumer: clears cache entries when an entity is inserted, updated or deleted.
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Events;
using Nop.Core.Infrastructure;
using Nop.Services.Events;

namespace Nop.Services.Caching;

public abstract class CacheEventConsumer<TEntity> : IConsumer<EntityInsertedEvent<TEntity>>, IConsumer<EntityUpdatedEvent<TEntity>>, IConsumer<EntityDeletedEvent<TEntity>> where TEntity : BaseEntity
{
    protected virtual Task ClearCacheAsync(TEntity entity) => Task.CompletedTask;
    protected Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters) =>
        EngineContext.Current.Resolve<IStaticCacheManager>().RemoveByPrefixAsync(prefix, prefixParameters);
    /// <summary>
    /// Only ClearCacheAsync runs here; the host's consumer first also clears the entity type's own
    /// cache entries.
    /// </summary>
    public Task HandleEventAsync(EntityInsertedEvent<TEntity> e) => ClearCacheAsync(e.Entity);
    public Task HandleEventAsync(EntityUpdatedEvent<TEntity> e) => ClearCacheAsync(e.Entity);
    public Task HandleEventAsync(EntityDeletedEvent<TEntity> e) => ClearCacheAsync(e.Entity);
}
