// Stand-in for the host's stores and store mappings (an entity limited to stores shows only in the stores it is mapped to).
using Nop.Core;
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Services.Stores;

public interface IStoreService
{
    Task<IList<Store>> GetAllStoresAsync();
    Task<Store> GetStoreByIdAsync(int storeId);
}

public class StoreService(IRepository<Store> stores) : IStoreService
{
    public Task<IList<Store>> GetAllStoresAsync() => Task.FromResult<IList<Store>>(stores.Table.OrderBy(s => s.DisplayOrder).ThenBy(s => s.Id).ToList());
    public Task<Store> GetStoreByIdAsync(int storeId) => Task.FromResult(stores.Table.FirstOrDefault(s => s.Id == storeId));
}

public interface IStoreMappingService
{
    Task<IQueryable<TEntity>> ApplyStoreMapping<TEntity>(IQueryable<TEntity> query, int storeId) where TEntity : BaseEntity, IStoreMappingSupported;
    Task<int[]> GetStoresIdsWithAccessAsync<TEntity>(TEntity entity) where TEntity : BaseEntity, IStoreMappingSupported;
    Task SaveStoreMappingsAsync<TEntity>(TEntity entity, IList<int> storeIds) where TEntity : BaseEntity, IStoreMappingSupported;
}

public class StoreMappingService(IRepository<StoreMapping> mappings) : IStoreMappingService
{
    /// <summary>
    /// The host returns the query unchanged for storeId 0 or when store limitations are ignored.
    /// Here storeId 0 matches no mapping, so every entity limited to stores is dropped.
    /// </summary>
    public Task<IQueryable<TEntity>> ApplyStoreMapping<TEntity>(IQueryable<TEntity> query, int storeId) where TEntity : BaseEntity, IStoreMappingSupported
    {
        var allowed = mappings.Table.Where(m => m.EntityName == typeof(TEntity).Name && m.StoreId == storeId).Select(m => m.EntityId).ToHashSet();
        return Task.FromResult(query.Where(e => !e.LimitedToStores || allowed.Contains(e.Id)));
    }

    public Task<int[]> GetStoresIdsWithAccessAsync<TEntity>(TEntity entity) where TEntity : BaseEntity, IStoreMappingSupported =>
        Task.FromResult(mappings.Table.Where(m => m.EntityId == entity.Id && m.EntityName == typeof(TEntity).Name).Select(m => m.StoreId).Distinct().ToArray());

    // keeps exactly the given stores mapped to the entity
    public async Task SaveStoreMappingsAsync<TEntity>(TEntity entity, IList<int> storeIds) where TEntity : BaseEntity, IStoreMappingSupported
    {
        var name = typeof(TEntity).Name;
        await mappings.DeleteAsync(m => m.EntityId == entity.Id && m.EntityName == name && !storeIds.Contains(m.StoreId));
        foreach (var storeId in storeIds.Distinct().Except(await GetStoresIdsWithAccessAsync(entity)))
            await mappings.InsertAsync(new StoreMapping { EntityId = entity.Id, EntityName = name, StoreId = storeId });
    }
}
