/*
 * Validates a posted custom form, stores it as a submission and sends e-mail notifications about
 * it. SubmitAsync is the single entry point. It rate-limits by client IP, parses the custom fields
 * to XML through the field parser, and checks the built-in name, e-mail, phone, country, state and
 * captcha inputs. If any check fails it returns early with every collected error. On success it
 * resolves the page the form came from, builds an HTML summary, saves the submission, queues
 * store-owner and customer messages through the message template system, and writes an activity
 * log entry. The private helpers read posted values, restrict referrer URLs to the store's own
 * hosts and pick the sending e-mail account.
 */
using MelveVo.Plugin.Misc.CustomForms.Domain;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Web.Framework.Mvc.Routing;
using System.Net;
using System.Text;

namespace MelveVo.Plugin.Misc.CustomForms.Services;

/// <summary>
/// Represents the custom form submission service
/// </summary>
public class CustomFormSubmissionService : ICustomFormSubmissionService
{
    #region Fields

    private readonly ICustomFormService _customFormService;
    private readonly ICustomFormProcessingService _customFormProcessingService;
    private readonly ICustomFormFieldParser _customFormFieldParser;
    private readonly ICustomFormFieldFormatter _customFormFieldFormatter;
    private readonly ICustomerService _customerService;
    private readonly ICountryService _countryService;
    private readonly IStateProvinceService _stateProvinceService;
    private readonly IProductService _productService;
    private readonly ICategoryService _categoryService;
    private readonly IManufacturerService _manufacturerService;
    private readonly INopUrlHelper _nopUrlHelper;
    private readonly ILocalizationService _localizationService;
    private readonly IEmailAccountService _emailAccountService;
    private readonly IMessageTemplateService _messageTemplateService;
    private readonly IMessageTokenProvider _messageTokenProvider;
    private readonly IWorkflowMessageService _workflowMessageService;
    private readonly ICustomerActivityService _customerActivityService;
    private readonly IRepository<ActivityLogType> _activityLogTypeRepository;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IStoreContext _storeContext;
    private readonly IWorkContext _workContext;
    private readonly IWebHelper _webHelper;
    private readonly CaptchaSettings _captchaSettings;
    private readonly EmailAccountSettings _emailAccountSettings;
    /// <summary>
    /// Supplies the hourly per-IP submission limit and the debug switch that logStepAsync checks.
    /// </summary>
    private readonly CustomFormsSettings _customFormsSettings;
    /// <summary>
    /// Only its license status is read, to decide whether a credit line is added to the
    /// notification details.
    /// </summary>
    private readonly TestDataPlugin _licenseService;
    /// <summary>
    /// Receives debug step messages, but only through logStepAsync, which drops them unless
    /// showDebugInfo is on.
    /// </summary>
    private readonly Logger.ZENDATRALogger _zendatraLogger;

    #endregion

    #region Ctor

    /// <summary>
    /// All dependencies arrive through dependency injection and are stored as given; nothing is
    /// validated or loaded here.
    /// </summary>
    public CustomFormSubmissionService(ICustomFormService customFormService,
        ICustomFormProcessingService customFormProcessingService,
        ICustomFormFieldParser customFormFieldParser,
        ICustomFormFieldFormatter customFormFieldFormatter,
        ICustomerService customerService,
        ICountryService countryService,
        IStateProvinceService stateProvinceService,
        IProductService productService,
        ICategoryService categoryService,
        IManufacturerService manufacturerService,
        INopUrlHelper nopUrlHelper,
        ILocalizationService localizationService,
        IEmailAccountService emailAccountService,
        IMessageTemplateService messageTemplateService,
        IMessageTokenProvider messageTokenProvider,
        IWorkflowMessageService workflowMessageService,
        ICustomerActivityService customerActivityService,
        IRepository<ActivityLogType> activityLogTypeRepository,
        IHttpContextAccessor httpContextAccessor,
        IStoreContext storeContext,
        IWorkContext workContext,
        IWebHelper webHelper,
        CaptchaSettings captchaSettings,
        EmailAccountSettings emailAccountSettings,
        CustomFormsSettings customFormsSettings,
        TestDataPlugin licenseService,
        Logger.ZENDATRALogger zendatraLogger)
    {
        _customFormService = customFormService;
        _customFormProcessingService = customFormProcessingService;
        _customFormFieldParser = customFormFieldParser;
        _customFormFieldFormatter = customFormFieldFormatter;
        _customerService = customerService;
        _countryService = countryService;
        _stateProvinceService = stateProvinceService;
        _productService = productService;
        _categoryService = categoryService;
        _manufacturerService = manufacturerService;
        _nopUrlHelper = nopUrlHelper;
        _localizationService = localizationService;
        _emailAccountService = emailAccountService;
        _messageTemplateService = messageTemplateService;
        _messageTokenProvider = messageTokenProvider;
        _workflowMessageService = workflowMessageService;
        _customerActivityService = customerActivityService;
        _activityLogTypeRepository = activityLogTypeRepository;
        _httpContextAccessor = httpContextAccessor;
        _storeContext = storeContext;
        _workContext = workContext;
        _webHelper = webHelper;
        _captchaSettings = captchaSettings;
        _emailAccountSettings = emailAccountSettings;
        _customFormsSettings = customFormsSettings;
        _licenseService = licenseService;
        _zendatraLogger = zendatraLogger;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Writes a diagnostic line only when the plugin's debug setting is on, so the calls can stay
    /// in the submission path without producing log output when it is off.
    /// </summary>
    private async Task logStepAsync(string message)
    {
        if (!_customFormsSettings.showDebugInfo)
            return;

        await _zendatraLogger.LogMessageAsync(message);
    }

    /// <summary>
    /// Returns the trimmed posted value, or an empty string when the key is absent or empty, so
    /// callers never receive null. Several values posted under one key are joined with commas by
    /// StringValues.ToString.
    /// </summary>
    private static string getPostedValue(IFormCollection formValues, string key)
    {
        var value = formValues[key];
        return !StringValues.IsNullOrEmpty(value) ? value.ToString().Trim() : string.Empty;
    }

    /// <summary>
    /// Parses a posted id. Anything that is not a positive integer becomes 0, which the rest of the
    /// code treats as nothing selected. For example "12" gives 12, while "-3", "0" and "abc" all
    /// give 0.
    /// </summary>
    private static int getPostedInteger(IFormCollection formValues, string key)
    {
        return int.TryParse(getPostedValue(formValues, key), out var value) && value > 0 ? value : 0;
    }

    /// <summary>
    /// Builds the store's base URL ending in exactly one slash. It prefers the configured store Url
    /// and falls back to the current request's store location. A value ending in two slashes is cut
    /// to one, and a value with none gets one, so a relative path can be appended directly.
    /// </summary>
    private string getStoreLocation(Store? store)
    {
        var storeLocation = !string.IsNullOrWhiteSpace(store?.Url)
            ? store.Url.Trim()
            : _webHelper.GetStoreLocation();

        return storeLocation.TrimEnd('/') + "/";
    }

    /// <summary>
    /// Returns a referrer URL only if it points at one of the current store's hosts, otherwise an
    /// empty string. The allowed list holds the host of the store Url plus each comma-separated
    /// entry of store.Hosts. The supplied URL is checked first, then the request's Referer header.
    /// </summary>
    private string getSafeReferrer(Store? store, string? referrer)
    {
        var hosts = new List<string>();
        if (Uri.TryCreate(store?.Url?.Trim(), UriKind.Absolute, out var storeUri))
            hosts.Add(storeUri.Host);

        foreach (var hostValue in (store?.Hosts ?? string.Empty).Split([','], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            // Strips a trailing port, turning host:8080 into host. An entry ending in ']' is a
            // bracketed IPv6 address whose colons belong to the address, so it is kept whole. A
            // colon at index 0 is also left alone.
            var portIndex = hostValue.LastIndexOf(':');
            hosts.Add(portIndex > 0 && !hostValue.EndsWith(']')
                ? hostValue[..portIndex]
                : hostValue);
        }

        var safeReferrer = isSameHost(referrer)
            ? referrer!.Trim()
            : string.Empty;

        // Falls back to the Referer header only when the supplied URL was missing or pointed at a
        // foreign host.
        if (string.IsNullOrEmpty(safeReferrer))
        {
            var currentReferrer = _httpContextAccessor.HttpContext?.Request.Headers.Referer.ToString();
            safeReferrer = isSameHost(currentReferrer)
                ? currentReferrer!.Trim()
                : string.Empty;
        }

        // Caps the value at MaxPageUrlLength characters; a longer URL is cut, not rejected.
        return safeReferrer.Length > CustomFormsDefaults.MaxPageUrlLength
            ? safeReferrer[..CustomFormsDefaults.MaxPageUrlLength]
            : safeReferrer;

        // A URL passes only if it parses as absolute, uses http or https, and its host equals an
        // allowed host ignoring case. Relative URLs and other schemes are rejected, and ports are
        // not compared.
        bool isSameHost(string? url)
        {
            return !string.IsNullOrWhiteSpace(url) &&
                Uri.TryCreate(url.Trim(), UriKind.Absolute, out var uri) &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) &&
                hosts.Any(host => host.Equals(uri.Host, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// Picks the sending account in this order: the form's own account when its id is positive,
    /// then the default account from the e-mail settings, then the first account in the list.
    /// Returns null only when none of these yields an account, and SubmitAsync then skips all
    /// notifications.
    /// </summary>
    private async Task<EmailAccount?> resolveEmailAccountAsync(Domain.CustomForm form)
    {
        var emailAccount = form.EmailAccountId > 0
            ? await _emailAccountService.GetEmailAccountByIdAsync(form.EmailAccountId)
            : null;

        emailAccount ??= await _emailAccountService.GetEmailAccountByIdAsync(_emailAccountSettings.DefaultEmailAccountId);
        return emailAccount ?? (await _emailAccountService.GetAllEmailAccountsAsync()).FirstOrDefault();
    }

    /// <summary>
    /// Loads the template by system name for the store, creating it when needed. A message is
    /// queued only if the template is active, so deactivating a template turns that notification
    /// off.
    /// </summary>
    private async Task queueNotificationAsync(string systemName, int storeId, EmailAccount emailAccount,
        int languageId, IList<Token> tokens, string toEmail, string? toName, string replyToEmail, string replyToName)
    {
        var messageTemplate = await MessageTemplateCustom.GetOrCreateAsync(_messageTemplateService, systemName, storeId, emailAccount.Id);

        if (!messageTemplate.IsActive)
            return;

        // The reply-to address and name go in their positional slots; the remaining optional
        // arguments are left null or false.
        await _workflowMessageService.SendNotificationAsync(messageTemplate, emailAccount, languageId, tokens, toEmail, toName, null, null,
            replyToEmail, replyToName, null, null, null, false);
    }

    /// <summary>
    /// Runs the whole submission: validation first, then, only when it passes, saving,
    /// notifications and activity logging, in that order. The result always carries the parsed
    /// fields XML and the posted contact values. Success is set true only after the submission is
    /// saved.
    /// </summary>
    public virtual async Task<CustomFormSubmitResult> SubmitAsync(CustomFormSubmitRequest request)
    {
        // A null request, form or posted-values collection throws before any work is done.
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(request.Form);
        ArgumentNullException.ThrowIfNull(request.FormValues);

        var form = request.Form;
        var formValues = request.FormValues;
        var result = new CustomFormSubmitResult();
        var customerIp = _webHelper.GetCurrentIpAddress();

        // A limit of 0 or less disables the check, and so does an unknown client IP. Reaching the
        // limit adds an error but does not return yet, so the other validation errors are still
        // collected. For example, with a limit of 5 and five posts counted since one hour ago, the
        // next post is refused.
        if (_customFormsSettings.MaxSubmissionsPerIpPerHour > 0 && !string.IsNullOrEmpty(customerIp))
        {
            var submissionCount = await _customFormService.GetSubmissionCountByIpAsync(customerIp, DateTime.UtcNow.AddHours(-1));
            if (submissionCount >= _customFormsSettings.MaxSubmissionsPerIpPerHour)
            {
                await logStepAsync($"Submit blocked: IP={customerIp}, Count={submissionCount}");
                result.Errors.Add(new CustomFormFieldError(string.Empty, await _localizationService.GetResourceAsync("Plugins.MelveVo.CustomForms.Submission.Errors.TooManySubmissions")));
            }
        }

        // Custom fields are parsed before any early return, so the result carries the XML even
        // when validation fails. The parser's warnings join the same error list.
        result.FieldsXml = await _customFormFieldParser.ParsePostedFieldsAsync(form, formValues);
        var warnings = await _customFormFieldParser.GetFieldWarningsAsync(result.FieldsXml, form.Id);
        foreach (var warning in warnings)
            result.Errors.Add(warning);

        // Built-in contact inputs are always read and then cleared below when their form switch is
        // off, so a value posted for a disabled field is neither stored nor mailed.
        result.CustomerName = getPostedValue(formValues, CustomFormNames.Name);
        result.CustomerEmail = getPostedValue(formValues, CustomFormNames.Email);
        result.CustomerPhone = getPostedValue(formValues, CustomFormNames.Phone);
        result.CountryId = getPostedInteger(formValues, CustomFormNames.CountryId);
        result.StateProvinceId = getPostedInteger(formValues, CustomFormNames.StateProvinceId);
        if (!form.NameEnabled)
        {
            result.CustomerName = string.Empty;
        }
        else if (form.NameRequired && string.IsNullOrWhiteSpace(result.CustomerName))
        {
            result.Errors.Add(new CustomFormFieldError(CustomFormNames.Name,
                await _localizationService.GetResourceAsync("Plugins.MelveVo.CustomForms.Submission.Errors.NameRequired")));
        }
        
        if (!form.EmailEnabled)
        {
            result.CustomerEmail = string.Empty;
        }
        else if (form.EmailRequired && string.IsNullOrWhiteSpace(result.CustomerEmail))
        {
            result.Errors.Add(new CustomFormFieldError(CustomFormNames.Email,
                await _localizationService.GetResourceAsync("Plugins.MelveVo.CustomForms.Submission.Errors.EmailRequired")));
        }
        else if (!string.IsNullOrWhiteSpace(result.CustomerEmail) && !CommonHelper.IsValidEmail(result.CustomerEmail))
        {
            // The format is checked only for a non-empty address, so an optional e-mail left blank
            // passes.
            result.Errors.Add(new CustomFormFieldError(CustomFormNames.Email,
                await _localizationService.GetResourceAsync("Plugins.MelveVo.CustomForms.Submission.Errors.EmailInvalid")));
        }
        
        if (!form.PhoneEnabled)
        {
            result.CustomerPhone = string.Empty;
        }
        else if (form.PhoneRequired && string.IsNullOrWhiteSpace(result.CustomerPhone))
        {
            result.Errors.Add(new CustomFormFieldError(CustomFormNames.Phone,
                await _localizationService.GetResourceAsync("Plugins.MelveVo.CustomForms.Submission.Errors.PhoneRequired")));
        }

        // Turning off the country also clears the state, even when the state field itself is
        // enabled.
        if (!form.CountryEnabled)
        {
            result.CountryId = 0;
            result.StateProvinceId = 0;
        }
        else if (form.CountryRequired && result.CountryId == 0)
        {
            result.Errors.Add(new CustomFormFieldError(CustomFormNames.CountryId,
                await _localizationService.GetResourceAsync("Plugins.MelveVo.CustomForms.Submission.Errors.CountryRequired")));
        }

        if (!form.StateProvinceEnabled)
        {
            result.StateProvinceId = 0;
        }
        else if (form.StateProvinceRequired && result.StateProvinceId == 0 &&
            result.CountryId > 0 && (await _stateProvinceService.GetStateProvincesByCountryIdAsync(result.CountryId)).Any())
        {
            // A state is demanded only when a country is chosen and the directory lists provinces
            // for it. For a country with none, a required state counts as satisfied.
            result.Errors.Add(new CustomFormFieldError(CustomFormNames.StateProvinceId,
                await _localizationService.GetResourceAsync("Plugins.MelveVo.CustomForms.Submission.Errors.StateProvinceRequired")));
        }

        // The captcha is checked only when it is enabled both globally and on this form;
        // request.CaptchaValid comes from the caller.
        if (_captchaSettings.Enabled && form.DisplayCaptcha && !request.CaptchaValid)
        {
            result.Errors.Add(new CustomFormFieldError("captcha",
                await _localizationService.GetResourceAsync("Plugins.MelveVo.CustomForms.Submission.Errors.CaptchaInvalid")));
        }

        // Any error stops here: nothing is saved, mailed or logged as activity, and the caller
        // receives all errors at once.
        if (result.Errors.Any())
        {
            await logStepAsync($"Submit validation failed: {string.Join("; ", result.Errors.Select(e => $"{e.Key}:{e.Message}"))}");
            result.Success = false;
            return result;
        }

        // From here the input is valid. Store, customer and working language come from the current
        // request context.
        var store = await _storeContext.GetCurrentStoreAsync();
        var customer = await _workContext.GetCurrentCustomerAsync();
        var language = await _workContext.GetWorkingLanguageAsync();
        // Registered status decides below whether the account's e-mail and name fill in missing
        // contact data and whether the customer gets a copy.
        var isCustomerRegistered = await _customerService.IsRegisteredAsync(customer, true);
        // The localized page title, or the form name when that title is blank, is used for the
        // subject, the activity log and the stored FormTitle.
        var formTitle = await _localizationService.GetLocalizedAsync(form, formData => formData.PageTitle);
        if (string.IsNullOrWhiteSpace(formTitle))
            formTitle = form.Name;

        // Filled only for widget submissions. For other sources they stay null and produce empty
        // tokens.
        Product? product = null;
        string? categoryName = null;
        string? manufacturerName = null;
        var submission = new CustomFormSubmission
        {
            SourceType = request.SourceType
        };

        // Widget submissions record the placement and the page the widget sat on. Page entity ids
        // come from the request and are kept only when the entity exists and is not deleted.
        if (request.SourceType == CustomFormSourceType.Widget)
        {
            submission.PlacementId = request.Placement?.Id ?? 0;
            submission.WidgetZone = request.Placement?.WidgetZone;
            // The page URL goes through getSafeReferrer, so a foreign URL posted by the browser is
            // replaced by the Referer header or dropped.
            submission.PageUrl = getSafeReferrer(store, request.PageContext?.PageUrl);

            if (request.PageContext?.ProductId > 0)
            {
                // A missing or deleted product is discarded, so no product link, name or tokens
                // are produced for it.
                product = await _productService.GetProductByIdAsync(request.PageContext.ProductId);
                if (product != null && !product.Deleted)
                    submission.ProductId = product.Id;
                else
                    product = null;
            }

            if (request.PageContext?.CategoryId > 0)
            {
                var category = await _categoryService.GetCategoryByIdAsync(request.PageContext.CategoryId);
                if (category != null && !category.Deleted)
                {
                    submission.CategoryId = category.Id;
                    categoryName = await _localizationService.GetLocalizedAsync(category, x => x.Name);
                }
            }

            if (request.PageContext?.ManufacturerId > 0)
            {
                var manufacturer = await _manufacturerService.GetManufacturerByIdAsync(request.PageContext.ManufacturerId);
                if (manufacturer != null && !manufacturer.Deleted)
                {
                    submission.ManufacturerId = manufacturer.Id;
                    manufacturerName = await _localizationService.GetLocalizedAsync(manufacturer, x => x.Name);
                }
            }
        }
        else
        {
            // Non-widget forms record the URL of the form's own page, still filtered to the
            // store's hosts.
            submission.PageUrl = getSafeReferrer(store,
                await _customFormProcessingService.GetFormPageUrlAsync(form, _webHelper.GetCurrentRequestProtocol()));
        }

        // HTML summary that is saved as DetailsHtml and sent as the details token. Each
        // user-supplied value is HTML-encoded before insertion, and empty contact values are left
        // out.
        var notificationDetails = new StringBuilder();
        notificationDetails.Append($"<p><strong>{await _localizationService.GetResourceAsync("Plugins.MelveVo.CustomForms.Submission.Notification.FormName")}</strong> {WebUtility.HtmlEncode(formTitle)}</p>");
        notificationDetails.Append($"<p><strong>{await _localizationService.GetResourceAsync("Plugins.MelveVo.CustomForms.Submission.Notification.Store")}</strong> {WebUtility.HtmlEncode(store.Name)}</p>");

        if (!string.IsNullOrWhiteSpace(result.CustomerName))
            notificationDetails.Append($"<p><strong>{await _localizationService.GetResourceAsync("Plugins.MelveVo.CustomForms.Submission.Notification.Name")}</strong> {WebUtility.HtmlEncode(result.CustomerName)}</p>");

        if (!string.IsNullOrWhiteSpace(result.CustomerPhone))
            notificationDetails.Append($"<p><strong>{await _localizationService.GetResourceAsync("Plugins.MelveVo.CustomForms.Submission.Notification.Phone")}</strong> {WebUtility.HtmlEncode(result.CustomerPhone)}</p>");

        if (!string.IsNullOrWhiteSpace(result.CustomerEmail))
            notificationDetails.Append($"<p><strong>{await _localizationService.GetResourceAsync("Plugins.MelveVo.CustomForms.Submission.Notification.Email")}</strong> {WebUtility.HtmlEncode(result.CustomerEmail)}</p>");

        // A country id that does not resolve is reset to 0, so the saved submission holds no
        // unresolved country id. The state below is handled the same way.
        if (result.CountryId > 0)
        {
            var country = await _countryService.GetCountryByIdAsync(result.CountryId);
            if (country != null)
            {
                notificationDetails.Append($"<p><strong>{await _localizationService.GetResourceAsync("Plugins.MelveVo.CustomForms.Submission.Notification.Country")}</strong> {WebUtility.HtmlEncode(await _localizationService.GetLocalizedAsync(country, x => x.Name))}</p>");
            }
            else
            {
                result.CountryId = 0;
            }
        }

        if (result.StateProvinceId > 0)
        {
            var stateProvince = await _stateProvinceService.GetStateProvinceByIdAsync(result.StateProvinceId);
            if (stateProvince != null)
            {
                notificationDetails.Append($"<p><strong>{await _localizationService.GetResourceAsync("Plugins.MelveVo.CustomForms.Submission.Notification.StateProvince")}</strong> {WebUtility.HtmlEncode(await _localizationService.GetLocalizedAsync(stateProvince, x => x.Name))}</p>");
            }
            else
            {
                result.StateProvinceId = 0;
            }
        }

        // Custom field values are formatted from the parsed XML, with <br /> passed as the
        // separator.
        var fieldsHtml = await _customFormFieldFormatter.FormatFieldsAsync(form, result.FieldsXml, "<br />");
        if (!string.IsNullOrEmpty(fieldsHtml))
            notificationDetails.Append(fieldsHtml).Append("<br />");

        // When the license status is anything but Registered, a credit line is appended to the
        // details, so it is both stored and mailed with them.
        if (await _licenseService.GetLicenseStatusAsync() != LicenseStatus.Registered)
            notificationDetails.Append("<p><em>Development by Example Plugins (https://plugins.example)</em></p>");

        // A registered customer who left the e-mail or name blank, or had the field disabled, gets
        // the account's e-mail and full name stored instead. Guests keep whatever was posted.
        var customerEmail = result.CustomerEmail;
        if (string.IsNullOrWhiteSpace(customerEmail) && isCustomerRegistered)
            customerEmail = customer.Email;

        var customerName = result.CustomerName;
        if (string.IsNullOrWhiteSpace(customerName) && isCustomerRegistered)
            customerName = await _customerService.GetCustomerFullNameAsync(customer);

        // Every new submission starts with status New. The saved contact values are the ones
        // already filtered by the form switches and lookups above.
        submission.CustomFormId = form.Id;
        submission.FormName = form.Name;
        submission.FormTitle = formTitle;
        submission.StoreId = store.Id;
        submission.CustomerId = customer.Id;
        submission.CustomerLanguageId = language.Id;
        submission.Status = CustomFormSubmissionStatus.New;
        submission.CustomerName = customerName;
        submission.CustomerEmail = customerEmail;
        submission.CustomerPhone = result.CustomerPhone;
        submission.CountryId = result.CountryId;
        submission.StateProvinceId = result.StateProvinceId;
        submission.CustomerIp = customerIp;
        submission.ValuesXml = result.FieldsXml;
        submission.DetailsHtml = notificationDetails.ToString();
        submission.CreatedOnUtc = DateTime.UtcNow;
        // Uploaded files are marked only after the insert. submission.Id is read after this point
        // for the tokens and the admin link.
        await _customFormService.InsertSubmissionAsync(submission);
        await _customFormService.MarkUploadedFilesAsSentAsync(submission);

        // Without any e-mail account no message is queued, but the submission stays saved and the
        // activity is still logged.
        var emailAccount = await resolveEmailAccountAsync(form);
        if (emailAccount != null)
        {
            var currentProtocol = _webHelper.GetCurrentRequestProtocol();
            var languageId = submission.CustomerLanguageId;
            // The subject reads "form title @ store name", with the product name added in
            // parentheses when a product is known.
            var referrer = $"{formTitle} @ {store.Name}";
            string? productName = null;
            string? productUrl = null;

            if (product != null)
            {
                productName = await _localizationService.GetLocalizedAsync(product, x => x.Name, languageId);
                // The product link uses the scheme and authority of the configured store Url when
                // it parses as absolute, otherwise the current request's protocol.
                productUrl = Uri.TryCreate(store.Url?.Trim(), UriKind.Absolute, out var storeUri)
                    ? await _nopUrlHelper.RouteGenericUrlAsync(product, storeUri.Scheme, storeUri.Authority)
                    : await _nopUrlHelper.RouteGenericUrlAsync(product, currentProtocol);
                referrer = $"{referrer} ({productName})";
            }

            // Second HTML block describing where the form was posted: page link, widget zone,
            // product with SKU, category and manufacturer, each included only when known.
            var pageDetails = new StringBuilder();
            pageDetails.Append($"<p><strong>{await _localizationService.GetResourceAsync("Plugins.MelveVo.CustomForms.Submission.Page.FormName")}</strong></p>");

            if (!string.IsNullOrEmpty(submission.PageUrl))
                pageDetails.Append($"{await _localizationService.GetResourceAsync("Plugins.MelveVo.CustomForms.Submission.Page.PageUrl")}: <a href=\"{WebUtility.HtmlEncode(submission.PageUrl)}\">{WebUtility.HtmlEncode(submission.PageUrl)}</a><br />");

            if (!string.IsNullOrEmpty(submission.WidgetZone))
                pageDetails.Append($"{await _localizationService.GetResourceAsync("Plugins.MelveVo.CustomForms.Submission.Page.WidgetZone")}: {WebUtility.HtmlEncode(submission.WidgetZone)}<br />");

            if (product != null)
            {
                pageDetails.Append($"{await _localizationService.GetResourceAsync("Plugins.MelveVo.CustomForms.Submission.Page.Product")}: <a href=\"{WebUtility.HtmlEncode(productUrl!)}\">{WebUtility.HtmlEncode(productName!)}</a>");

                if (!string.IsNullOrWhiteSpace(product.Sku))
                    pageDetails.Append($" ({await _localizationService.GetResourceAsync("Plugins.MelveVo.CustomForms.Submission.Page.Sku")}: {WebUtility.HtmlEncode(product.Sku)})");

                pageDetails.Append("<br />");
            }

            if (!string.IsNullOrEmpty(categoryName))
                pageDetails.Append($"{await _localizationService.GetResourceAsync("Plugins.MelveVo.CustomForms.Submission.Page.Category")}: {WebUtility.HtmlEncode(categoryName)}<br />");

            if (!string.IsNullOrEmpty(manufacturerName))
                pageDetails.Append($"{await _localizationService.GetResourceAsync("Plugins.MelveVo.CustomForms.Submission.Page.Manufacturer")}: {WebUtility.HtmlEncode(manufacturerName)}<br />");

            // Standard store and customer tokens, and product tokens when a product is known, come
            // first. The plugin's own tokens follow, and the same list serves both notifications.
            var tokens = new List<Token>();

            await _messageTokenProvider.AddStoreTokensAsync(tokens, store, emailAccount, languageId);
            await _messageTokenProvider.AddCustomerTokensAsync(tokens, customer);

            if (product != null)
                await _messageTokenProvider.AddProductTokensAsync(tokens, product, languageId);

            tokens.Add(new Token(MessageTemplateCustom.TokenSubmissionId, submission.Id));
            tokens.Add(new Token(MessageTemplateCustom.TokenFormName, formTitle));
            tokens.Add(new Token(MessageTemplateCustom.TokenSubject, referrer));
            // The true flag marks the two prebuilt HTML blocks as not to be HTML-encoded again by
            // the token engine; their user values were already encoded when the blocks were built.
            tokens.Add(new Token(MessageTemplateCustom.TokenDetails, submission.DetailsHtml, true));
            tokens.Add(new Token(MessageTemplateCustom.TokenSource, pageDetails.ToString(), true));
            tokens.Add(new Token(MessageTemplateCustom.TokenPageUrl, submission.PageUrl ?? string.Empty));
            tokens.Add(new Token(MessageTemplateCustom.TokenSourceProductId, product?.Id.ToString() ?? string.Empty));
            tokens.Add(new Token(MessageTemplateCustom.TokenSourceProductName, productName ?? string.Empty));
            tokens.Add(new Token(MessageTemplateCustom.TokenSourceProductSku, product?.Sku ?? string.Empty));
            tokens.Add(new Token(MessageTemplateCustom.TokenSourceProductUrl, productUrl ?? string.Empty));
            tokens.Add(new Token(MessageTemplateCustom.TokenSourceCategoryName, categoryName ?? string.Empty));
            tokens.Add(new Token(MessageTemplateCustom.TokenSourceManufacturerName, manufacturerName ?? string.Empty));
            tokens.Add(new Token(MessageTemplateCustom.TokenCustomerName, submission.CustomerName ?? string.Empty));
            tokens.Add(new Token(MessageTemplateCustom.TokenCustomerEmail, submission.CustomerEmail ?? string.Empty));
            tokens.Add(new Token(MessageTemplateCustom.TokenCustomerPhone, submission.CustomerPhone ?? string.Empty));
            var thankYouMessage = await _localizationService.GetLocalizedAsync(form, x => x.ThankYouMessage, languageId);
            // The localized thank-you text is also inserted unencoded, so any markup it contains
            // reaches the e-mail unchanged.
            tokens.Add(new Token(MessageTemplateCustom.TokenThankYouMessage, thankYouMessage ?? string.Empty, true));
            // The admin link is built on getStoreLocation, which supplies exactly one slash before
            // the path.
            tokens.Add(new Token(MessageTemplateCustom.TokenAdminUrl, $"{getStoreLocation(store)}Admin/CustomFormSubmissionAdmin/Edit/{submission.Id}"));

            // The store-owner mail goes to the sending account's own address. The posted customer
            // e-mail becomes the reply-to only when it is valid; otherwise no reply-to name is set
            // either.
            if (form.NotifyStoreOwner)
            {
                var storeOwnerRecipientEmail = !string.IsNullOrWhiteSpace(submission.CustomerEmail) && CommonHelper.IsValidEmail(submission.CustomerEmail)
                    ? submission.CustomerEmail
                    : null;

                await queueNotificationAsync(MessageTemplateCustom.SystemNameStoreOwner, store.Id, emailAccount, languageId, tokens,
                    emailAccount.Email, emailAccount.DisplayName, storeOwnerRecipientEmail, storeOwnerRecipientEmail == null ? null : submission.CustomerName);
            }

            // The customer copy goes only to registered customers, to the account e-mail rather
            // than the posted one, and only when that address is valid. The display name falls
            // back to the address.
            if (form.NotifyCustomer && isCustomerRegistered && !string.IsNullOrWhiteSpace(customer.Email) && CommonHelper.IsValidEmail(customer.Email))
            {
                await queueNotificationAsync(MessageTemplateCustom.SystemNameCustomer, store.Id, emailAccount, languageId, tokens, customer.Email,
                    string.IsNullOrWhiteSpace(submission.CustomerName) ? customer.Email : submission.CustomerName, null, null);
            }
        }
        else
        {
            await logStepAsync($"Notification email skipped: no email account available for submission {submission.Id}.");
        }

        // Runs on each successful submission, before the activity entry that uses
        // ActivityLogTypeCustom.Submit is written.
        await ActivityLogTypeCustom.InstallAsync(_customerActivityService, _activityLogTypeRepository);

        var activityMessage = await _localizationService.GetResourceAsync("Plugins.MelveVo.CustomForms.ActivityLog.NewSubmission");
        // The localized resource is a format string: {0} receives the form title and {1} the
        // submission id.
        await _customerActivityService.InsertActivityAsync(ActivityLogTypeCustom.Submit, string.Format(activityMessage, formTitle, submission.Id), submission);
        result.Success = true;
        result.Submission = submission;
        // The thank-you text returned for display uses the current working language, not an
        // explicit language id.
        result.ThankYouMessage = await _localizationService.GetLocalizedAsync(form, x => x.ThankYouMessage);

        return result;
    }

    #endregion
}
