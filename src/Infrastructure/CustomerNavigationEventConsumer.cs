using MelveVo.Plugin.Misc.CustomForms.Services;
using Nop.Core;
using Nop.Services.Customers;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Models;
using Nop.Web.Models.Customer;

namespace MelveVo.Plugin.Misc.CustomForms.Infrastructure;

public class CustomerNavigationEventConsumer : IConsumer<ModelPreparedEvent<BaseNopModel>>
{
    #region Fields

    private readonly ICustomerService _customerService;
    private readonly ICustomFormService _customFormService;
    private readonly ILocalizationService _localizationService;
    private readonly IStoreContext _storeContext;
    private readonly IWorkContext _workContext;
    private readonly CustomFormsSettings _customFormsSettings;

    #endregion

    #region Ctor

    /// <summary>
    /// Constructor for CustomerNavigationEventConsumer.
    /// </summary>
    /// <param name="customerService">Customer service for customer management.</param>
    /// <param name="customFormService">Custom form service for data management.</param>
    /// <param name="localizationService">Localization service for resource lookup.</param>
    /// <param name="storeContext">Store context for current store information.</param>
    /// <param name="workContext">Work context for current customer information.</param>
    /// <param name="customFormsSettings"> Custom Forms settings.</param>
    public CustomerNavigationEventConsumer(ICustomerService customerService,
        ICustomFormService customFormService,
        ILocalizationService localizationService,
        IStoreContext storeContext,
        IWorkContext workContext,
        CustomFormsSettings customFormsSettings)
    {
        _customerService = customerService;
        _customFormService = customFormService;
        _localizationService = localizationService;
        _storeContext = storeContext;
        _workContext = workContext;
        _customFormsSettings = customFormsSettings;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Handles customer navigation menu events and adds custom form submissions link.
    /// </summary>
    /// <param name="eventMessage">Event containing the customer navigation model to modify.</param>
    public async Task HandleEventAsync(ModelPreparedEvent<BaseNopModel> eventMessage)
    {
        if (eventMessage?.Model is not CustomerNavigationModel navigationModel)
            return;

        //make sure that needed settings are enabled
        if (!_customFormsSettings.Enabled || !_customFormsSettings.ShowMySubmissionsInAccount)
            return;

        //only registered customers can view their form submissions
        var customer = await _workContext.GetCurrentCustomerAsync();
        if (!await _customerService.IsRegisteredAsync(customer, true))
            return;

        var store = await _storeContext.GetCurrentStoreAsync();
        if (!await _customFormService.HasSubmissionsAsync(customer.Id, store.Id))
            return;

        navigationModel.CustomerNavigationItems.Add(new CustomerNavigationItemModel
        {
            RouteName = CustomFormsDefaults.MySubmissionsRouteName,
            Title = await _localizationService.GetResourceAsync("Plugins.Melvevo.Misc.CustomForms.Account.Title"),
            Tab = CustomFormsDefaults.CustomerNavigationTabId,
            ItemClass = "fal fa-id-card"
        });
    }

    #endregion
}
