// Stand-in for the host's logger and activity log: messages go to the host's console log; activity entries of enabled types are stored and logged.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Logging;
using Nop.Data;
using Nop.Services.Helpers;

namespace Nop.Services.Logging;

public interface ILogger
{
    Task WarningAsync(string message, Exception exception = null, Customer customer = null);
    Task ErrorAsync(string message, Exception exception = null, Customer customer = null);
}

public class DefaultLogger(ILogger<DefaultLogger> log) : ILogger
{
    /// <summary>
    /// Nothing is stored here, unlike the host's logger, which saves a log row with the message,
    /// the exception text and the customer.
    /// </summary>
    public Task WarningAsync(string message, Exception exception = null, Customer customer = null)
    {
        log.LogWarning(exception, "{Message} (customer {CustomerId})", message, customer?.Id);
        return Task.CompletedTask;
    }

    public Task ErrorAsync(string message, Exception exception = null, Customer customer = null)
    {
        log.LogError(exception, "{Message} (customer {CustomerId})", message, customer?.Id);
        return Task.CompletedTask;
    }
}

public interface ICustomerActivityService
{
    Task<IList<ActivityLogType>> GetAllActivityTypesAsync();
    Task<ActivityLog> InsertActivityAsync(string systemKeyword, string comment, BaseEntity entity = null);
}

public class CustomerActivityService(IRepository<ActivityLogType> types, IRepository<ActivityLog> activities, IServiceProvider services,
    IWebHelper webHelper, ILogger<CustomerActivityService> log) : ICustomerActivityService
{
    public Task<IList<ActivityLogType>> GetAllActivityTypesAsync() =>
        Task.FromResult<IList<ActivityLogType>>(types.Table.OrderBy(t => t.Name).ToList());

    public async Task<ActivityLog> InsertActivityAsync(string systemKeyword, string comment, BaseEntity entity = null)
    {
        var type = types.Table.FirstOrDefault(t => t.SystemKeyword == systemKeyword);
        if (type?.Enabled != true)
            return null;
        var customer = await services.GetRequiredService<IWorkContext>().GetCurrentCustomerAsync();
        var activity = new ActivityLog
        {
            ActivityLogTypeId = type.Id, EntityId = entity?.Id, EntityName = entity?.GetType().Name, CustomerId = customer?.Id ?? 0,
            Comment = comment ?? "", CreatedOnUtc = DateTime.UtcNow, IpAddress = webHelper.GetCurrentIpAddress()
        };
        await activities.InsertAsync(activity);
        // The host's activity service only stores the entry; this console line is added by the
        // stub.
        log.LogInformation("Activity {Keyword} by customer {CustomerId}: {Comment}", systemKeyword, activity.CustomerId, activity.Comment);
        return activity;
    }
}
