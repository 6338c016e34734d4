// Stand-in for the host's customer service: customers, their roles (through role mappings) and names.
using Nop.Core.Domain.Customers;
using Nop.Data;

namespace Nop.Services.Customers;

public interface ICustomerService
{
    Task<Customer> GetCustomerByIdAsync(int customerId);
    Task<int[]> GetCustomerRoleIdsAsync(Customer customer, bool showHidden = false);
    Task<bool> IsRegisteredAsync(Customer customer, bool onlyActiveCustomerRoles = true);
    Task<string> GetCustomerFullNameAsync(Customer customer);
    Task<CustomerRole> GetCustomerRoleByIdAsync(int customerRoleId);
    Task<IList<CustomerRole>> GetAllCustomerRolesAsync(bool showHidden = false);
}

public class CustomerService(IRepository<Customer> customers, IRepository<CustomerRole> roles, IRepository<CustomerCustomerRoleMapping> mappings) : ICustomerService
{
    public Task<Customer> GetCustomerByIdAsync(int customerId) => Task.FromResult(customers.Table.FirstOrDefault(c => c.Id == customerId));

    Task<IList<CustomerRole>> GetCustomerRolesAsync(Customer customer, bool showHidden)
    {
        var ids = mappings.Table.Where(m => m.CustomerId == customer.Id).Select(m => m.CustomerRoleId).ToHashSet();
        return Task.FromResult<IList<CustomerRole>>(roles.Table.Where(r => (showHidden || r.Active) && ids.Contains(r.Id)).ToList());
    }

    public async Task<int[]> GetCustomerRoleIdsAsync(Customer customer, bool showHidden = false) =>
        (await GetCustomerRolesAsync(customer, showHidden)).Select(r => r.Id).ToArray();

    public async Task<bool> IsRegisteredAsync(Customer customer, bool onlyActiveCustomerRoles = true) =>
        (await GetCustomerRolesAsync(customer, !onlyActiveCustomerRoles)).Any(r => r.SystemName == NopCustomerDefaults.RegisteredRoleName);

    /// <summary>
    /// A null customer gives an empty name here; the host's service throws ArgumentNullException
    /// instead.
    /// </summary>
    public Task<string> GetCustomerFullNameAsync(Customer customer) =>
        Task.FromResult($"{customer?.FirstName} {customer?.LastName}".Trim());

    public Task<CustomerRole> GetCustomerRoleByIdAsync(int customerRoleId) => Task.FromResult(roles.Table.FirstOrDefault(r => r.Id == customerRoleId));

    public Task<IList<CustomerRole>> GetAllCustomerRolesAsync(bool showHidden = false) =>
        Task.FromResult<IList<CustomerRole>>(roles.Table.Where(r => showHidden || r.Active).OrderBy(r => r.Name).ToList());
}
