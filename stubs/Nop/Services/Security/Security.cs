// Stand-in for the host's security: permissions granted to customer roles, permission configs, standard permission names and ACL.
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Security;
using Nop.Data;
using Nop.Services.Customers;

namespace Nop.Services.Security;

public static class StandardPermission
{
    public static class Configuration
    {
        public const string MANAGE_SETTINGS = "Configuration.ManageSettings";
    }
}

public record PermissionConfig(string SystemName, string Name, string Category, string[] DefaultCustomerRoles);

public interface IPermissionConfigManager
{
    IList<PermissionConfig> AllConfigs { get; }
}

// the host's own permissions the plug-in checks, given to the administrators
public class StandardPermissionConfigManager : IPermissionConfigManager
{
    public IList<PermissionConfig> AllConfigs =>
        [new(StandardPermission.Configuration.MANAGE_SETTINGS, "Manage settings", "Configuration", [NopCustomerDefaults.AdministratorsRoleName])];
}

public interface IPermissionService
{
    Task<bool> AuthorizeAsync(string permissionSystemName);
    Task<IList<PermissionRecord>> GetAllPermissionRecordsAsync();
    Task DeletePermissionRecordAsync(PermissionRecord permission);
    Task InstallPermissionsAsync(IPermissionConfigManager permissionConfigManager);
}

public class PermissionService(IRepository<PermissionRecord> records, IRepository<PermissionRecordCustomerRoleMapping> mappings,
    IRepository<CustomerRole> roles, ICustomerService customerService, IServiceProvider services) : IPermissionService
{
    // the current customer has the permission when one of their active roles is granted it
    public async Task<bool> AuthorizeAsync(string permissionSystemName)
    {
        var customer = await services.GetRequiredService<IWorkContext>().GetCurrentCustomerAsync();
        if (customer == null || string.IsNullOrEmpty(permissionSystemName))
            return false;
        var roleIds = await customerService.GetCustomerRoleIdsAsync(customer);
        var ids = records.Table.Where(r => r.SystemName == permissionSystemName).Select(r => r.Id).ToList();
        return mappings.Table.AsEnumerable().Any(m => ids.Contains(m.PermissionRecordId) && roleIds.Contains(m.CustomerRoleId));
    }

    public Task<IList<PermissionRecord>> GetAllPermissionRecordsAsync() =>
        Task.FromResult<IList<PermissionRecord>>(records.Table.OrderBy(r => r.Category).ThenBy(r => r.Id).ToList());

    public async Task DeletePermissionRecordAsync(PermissionRecord permission)
    {
        await mappings.DeleteAsync(m => m.PermissionRecordId == permission.Id);
        await records.DeleteAsync(permission);
    }

    // adds the permissions that are missing and grants each to the roles its config names
    public async Task InstallPermissionsAsync(IPermissionConfigManager permissionConfigManager)
    {
        foreach (var config in permissionConfigManager.AllConfigs.Where(c => !records.Table.Any(r => r.SystemName == c.SystemName)))
        {
            var record = new PermissionRecord { SystemName = config.SystemName, Name = config.Name, Category = config.Category };
            await records.InsertAsync(record);
            foreach (var role in roles.Table.AsEnumerable().Where(r => config.DefaultCustomerRoles.Contains(r.SystemName)).ToList())
                await mappings.InsertAsync(new PermissionRecordCustomerRoleMapping { PermissionRecordId = record.Id, CustomerRoleId = role.Id });
        }
    }
}

public interface IAclService
{
    Task<IQueryable<TEntity>> ApplyAcl<TEntity>(IQueryable<TEntity> query, Customer customer) where TEntity : BaseEntity, IAclSupported;
    Task<int[]> GetCustomerRoleIdsWithAccessAsync(int entityId, string entityName);
    Task SaveAclAsync<TEntity>(TEntity entity, IList<int> customerRoleIds) where TEntity : BaseEntity, IAclSupported;
}

public class AclService(IRepository<AclRecord> aclRecords, ICustomerService customerService) : IAclService
{
    /// <summary>
    /// The host returns the query unchanged when its catalog setting to ignore ACL is on. This stub
    /// has no such setting, so it always filters.
    /// </summary>
    public async Task<IQueryable<TEntity>> ApplyAcl<TEntity>(IQueryable<TEntity> query, Customer customer) where TEntity : BaseEntity, IAclSupported
    {
        var roleIds = customer == null ? [] : await customerService.GetCustomerRoleIdsAsync(customer);
        var allowed = aclRecords.Table.AsEnumerable().Where(a => a.EntityName == typeof(TEntity).Name && roleIds.Contains(a.CustomerRoleId)).Select(a => a.EntityId).ToHashSet();
        return query.Where(e => !e.SubjectToAcl || allowed.Contains(e.Id));
    }

    public Task<int[]> GetCustomerRoleIdsWithAccessAsync(int entityId, string entityName) =>
        Task.FromResult(aclRecords.Table.Where(a => a.EntityId == entityId && a.EntityName == entityName).Select(a => a.CustomerRoleId).Distinct().ToArray());

    // keeps exactly the given roles mapped to the entity
    public async Task SaveAclAsync<TEntity>(TEntity entity, IList<int> customerRoleIds) where TEntity : BaseEntity, IAclSupported
    {
        var name = typeof(TEntity).Name;
        await aclRecords.DeleteAsync(a => a.EntityId == entity.Id && a.EntityName == name && !customerRoleIds.Contains(a.CustomerRoleId));
        var existing = await GetCustomerRoleIdsWithAccessAsync(entity.Id, name);
        foreach (var roleId in customerRoleIds.Distinct().Except(existing))
            await aclRecords.InsertAsync(new AclRecord { EntityId = entity.Id, EntityName = name, CustomerRoleId = roleId });
    }
}
