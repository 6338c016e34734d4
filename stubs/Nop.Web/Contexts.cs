// Stand-in for the host's store and work contexts: the seeded store, the signed-in or guest customer (cookie) and the first language.
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Localization;
using Nop.Services.Stores;

namespace Nop.Web;

public class StoreContext(IStoreService storeService) : IStoreContext
{
    /// <summary>
    /// Always the first store, unlike nopCommerce, which matches the request host against the hosts
    /// of each store.
    /// </summary>
    public async Task<Store> GetCurrentStoreAsync() => (await storeService.GetAllStoresAsync()).FirstOrDefault();
}

public class WorkContext(IHttpContextAccessor accessor, IRepository<Customer> customers, IRepository<CustomerRole> roles,
    IRepository<CustomerCustomerRoleMapping> mappings, ILanguageService languageService) : IWorkContext
{
    public const string CookieName = "host.customer";
    Customer _customer;

    public static void SignIn(HttpResponse response, int customerId) =>
        response.Cookies.Append(CookieName, customerId.ToString(), new CookieOptions { HttpOnly = true, IsEssential = true, Expires = DateTimeOffset.UtcNow.AddYears(1) });

    public async Task<Customer> GetCurrentCustomerAsync()
    {
        var context = accessor.HttpContext;
        if (_customer == null && int.TryParse(context?.Request.Cookies[CookieName], out var id))
            _customer = customers.Table.FirstOrDefault(c => c.Id == id && c.Active && !c.Deleted);
        if (_customer != null)
            return _customer;

        //a new guest, kept by the cookie
        _customer = new Customer { CustomerGuid = Guid.NewGuid(), Active = true, CreatedOnUtc = DateTime.UtcNow };
        await customers.InsertAsync(_customer);
        if (roles.Table.FirstOrDefault(r => r.SystemName == NopCustomerDefaults.GuestsRoleName) is { } guests)
            await mappings.InsertAsync(new CustomerCustomerRoleMapping { CustomerId = _customer.Id, CustomerRoleId = guests.Id });
        if (context?.Response.HasStarted == false)
            SignIn(context.Response, _customer.Id);
        return _customer;
    }

    /// <summary>
    /// Always the first language, whatever the customer or the browser prefers.
    /// </summary>
    public async Task<Language> GetWorkingLanguageAsync() => (await languageService.GetAllLanguagesAsync()).FirstOrDefault();
}
