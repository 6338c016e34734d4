using MelveVo.Plugin.Misc.CustomForms.Services;
using Nop.Core.Domain.Gdpr;
using Nop.Services.Events;

namespace MelveVo.Plugin.Misc.CustomForms.Infrastructure;

/// <summary>
/// Deletes custom form submissions when a customer is permanently deleted
/// </summary>
public class CustomerDeletedEventConsumer : IConsumer<CustomerPermanentlyDeleted>
{
    private readonly ICustomFormService _customFormService;

    #region Ctor

    /// <summary>
    /// Constructor for custom form submission deletion event consumer.
    /// </summary>
    /// <param name="customFormService">A service that handles creation and searching of custom forms</param>
    public CustomerDeletedEventConsumer(ICustomFormService customFormService)
    {
        _customFormService = customFormService;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Deletes custom form submission records for the provided customer identifier.
    /// </summary>
    /// <param name="eventMessage">Event that provides the deleted customer identifier.</param>
    /// <returns>Task that completes when deletion attempt is finished.</returns>
    public async Task HandleEventAsync(CustomerPermanentlyDeleted eventMessage)
    {
        if (eventMessage == null || eventMessage.CustomerId == 0)
            return;

        await _customFormService.DeleteSubmissionsByCustomerIdAsync(eventMessage.CustomerId);
    }

    #endregion
}
