// Stand-in for the host's messages: templates, e-mail accounts, tokens, the workflow that queues e-mails (logged, never sent) and admin notifications.
using System.Net;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Logging;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Customers;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Stores;

namespace Nop.Services.Messages;

public class Token(string key, object value, bool neverHtmlEncoded = false)
{
    public string Key { get; } = key;
    public string Value { get; } = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) ?? "";
    public bool NeverHtmlEncoded { get; } = neverHtmlEncoded;
}

public interface IMessageTemplateService
{
    Task<IList<MessageTemplate>> GetMessageTemplatesByNameAsync(string messageTemplateName, int? storeId = null);
    Task InsertMessageTemplateAsync(MessageTemplate messageTemplate);
    Task DeleteMessageTemplateAsync(MessageTemplate messageTemplate);
}

public class MessageTemplateService(IRepository<MessageTemplate> templates, IStoreMappingService storeMappingService) : IMessageTemplateService
{
    public async Task<IList<MessageTemplate>> GetMessageTemplatesByNameAsync(string messageTemplateName, int? storeId = null)
    {
        var query = templates.Table.Where(t => t.Name == messageTemplateName);
        if (storeId > 0)
            query = await storeMappingService.ApplyStoreMapping(query, storeId.Value);
        return query.OrderBy(t => t.Id).ToList();
    }

    public Task InsertMessageTemplateAsync(MessageTemplate messageTemplate) => templates.InsertAsync(messageTemplate);
    public Task DeleteMessageTemplateAsync(MessageTemplate messageTemplate) => templates.DeleteAsync(messageTemplate);
}

public interface IEmailAccountService
{
    Task<EmailAccount> GetEmailAccountByIdAsync(int emailAccountId);
    Task<IList<EmailAccount>> GetAllEmailAccountsAsync();
}

public class EmailAccountService(IRepository<EmailAccount> accounts) : IEmailAccountService
{
    public Task<EmailAccount> GetEmailAccountByIdAsync(int emailAccountId) => Task.FromResult(accounts.Table.FirstOrDefault(a => a.Id == emailAccountId));
    public Task<IList<EmailAccount>> GetAllEmailAccountsAsync() => Task.FromResult<IList<EmailAccount>>(accounts.Table.OrderBy(a => a.Id).ToList());
}

public interface IMessageTokenProvider
{
    Task AddStoreTokensAsync(IList<Token> tokens, Store store, EmailAccount emailAccount, int languageId);
    Task AddCustomerTokensAsync(IList<Token> tokens, Customer customer);
    Task AddProductTokensAsync(IList<Token> tokens, Product product, int languageId);
}

public class MessageTokenProvider(ILocalizationService localizationService, ICustomerService customerService, IWebHelper webHelper) : IMessageTokenProvider
{
    /// <summary>
    /// Only these three store tokens are added here. The host also adds company details and other
    /// store tokens.
    /// </summary>
    public Task AddStoreTokensAsync(IList<Token> tokens, Store store, EmailAccount emailAccount, int languageId)
    {
        tokens.Add(new Token("Store.Name", store.Name));
        tokens.Add(new Token("Store.URL", string.IsNullOrWhiteSpace(store.Url) ? webHelper.GetStoreLocation() : store.Url));
        tokens.Add(new Token("Store.Email", emailAccount.Email));
        return Task.CompletedTask;
    }

    /// <summary>
    /// The host adds more customer tokens than these three, for example the VAT number.
    /// </summary>
    public async Task AddCustomerTokensAsync(IList<Token> tokens, Customer customer)
    {
        tokens.Add(new Token("Customer.Email", customer.Email));
        tokens.Add(new Token("Customer.Username", customer.Username));
        tokens.Add(new Token("Customer.FullName", await customerService.GetCustomerFullNameAsync(customer)));
    }

    public async Task AddProductTokensAsync(IList<Token> tokens, Product product, int languageId)
    {
        tokens.Add(new Token("Product.ID", product.Id));
        tokens.Add(new Token("Product.Name", await localizationService.GetLocalizedAsync(product, p => p.Name, languageId)));
        tokens.Add(new Token("Product.SKU", product.Sku));
    }
}

public interface IWorkflowMessageService
{
    Task<int> SendNotificationAsync(MessageTemplate messageTemplate, EmailAccount emailAccount, int languageId, IList<Token> tokens,
        string toEmailAddress, string toName, string attachmentFilePath = null, string attachmentFileName = null,
        string replyToEmailAddress = null, string replyToName = null, string fromEmail = null, string fromName = null,
        string subject = null, bool ignoreDelayBeforeSend = false);
}

public class WorkflowMessageService(IRepository<QueuedEmail> queuedEmails, ILocalizationService localizationService,
    ILogger<WorkflowMessageService> log) : IWorkflowMessageService
{
    public static string Replace(string template, IEnumerable<Token> tokens, bool htmlEncode) =>
        tokens.Aggregate(template ?? "", (text, token) => text.Replace($"%{token.Key}%",
            htmlEncode && !token.NeverHtmlEncoded ? WebUtility.HtmlEncode(token.Value) : token.Value, StringComparison.InvariantCultureIgnoreCase));

    /// <summary>
    /// The attachment path and name, the reply-to name and ignoreDelayBeforeSend are accepted but
    /// never used here. The host's service stores them on the queued e-mail and uses the template's
    /// delay to set when sending may start.
    /// </summary>
    public async Task<int> SendNotificationAsync(MessageTemplate messageTemplate, EmailAccount emailAccount, int languageId, IList<Token> tokens,
        string toEmailAddress, string toName, string attachmentFilePath = null, string attachmentFileName = null,
        string replyToEmailAddress = null, string replyToName = null, string fromEmail = null, string fromName = null,
        string subject = null, bool ignoreDelayBeforeSend = false)
    {
        subject = Replace(string.IsNullOrEmpty(subject) ? await localizationService.GetLocalizedAsync(messageTemplate, t => t.Subject, languageId) : subject, tokens, false);
        var body = Replace(await localizationService.GetLocalizedAsync(messageTemplate, t => t.Body, languageId), tokens, true);
        var email = new QueuedEmail
        {
            From = string.IsNullOrEmpty(fromEmail) ? emailAccount.Email : fromEmail, FromName = string.IsNullOrEmpty(fromName) ? emailAccount.DisplayName : fromName,
            To = toEmailAddress, ToName = toName, ReplyTo = replyToEmailAddress, Subject = subject, Body = body,
            EmailAccountId = emailAccount.Id, CreatedOnUtc = DateTime.UtcNow
        };
        await queuedEmails.InsertAsync(email);
        log.LogInformation("Queued e-mail #{Id} ({Template}) from {From} to {To} <{ToName}>, reply to {ReplyTo}\nSubject: {Subject}\n{Body}",
            email.Id, messageTemplate.Name, email.From, email.To, email.ToName, email.ReplyTo, email.Subject, email.Body);
        return email.Id;
    }
}

public enum NotifyType { Success, Warning, Error }

public record NotifyData(NotifyType Type, string Message);

public interface INotificationService
{
    void SuccessNotification(string message, bool encode = true);
    void WarningNotification(string message, bool encode = true);
    void ErrorNotification(string message, bool encode = true);
    Task ErrorNotificationAsync(Exception exception, bool logException = true);
}

// notifications wait in TempData (so they survive a redirect) until the admin layout takes them
public class NotificationService(IHttpContextAccessor accessor, ITempDataDictionaryFactory tempDataFactory, Logging.ILogger logger) : INotificationService
{
    const string Key = "host.notifications";

    public static IList<NotifyData> Take(ITempDataDictionary tempData) =>
        tempData[Key] is string json ? JsonSerializer.Deserialize<List<NotifyData>>(json) : [];

    void Add(NotifyType type, string message, bool encode)
    {
        var tempData = tempDataFactory.GetTempData(accessor.HttpContext);
        var list = Take(tempData);
        list.Add(new NotifyData(type, encode ? WebUtility.HtmlEncode(message) : message));
        tempData[Key] = JsonSerializer.Serialize(list);
    }

    public void SuccessNotification(string message, bool encode = true) => Add(NotifyType.Success, message, encode);
    public void WarningNotification(string message, bool encode = true) => Add(NotifyType.Warning, message, encode);
    public void ErrorNotification(string message, bool encode = true) => Add(NotifyType.Error, message, encode);

    public async Task ErrorNotificationAsync(Exception exception, bool logException = true)
    {
        if (logException)
            await logger.ErrorAsync(exception.Message, exception);
        ErrorNotification(exception.Message);
    }
}
