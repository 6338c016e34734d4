/*
 * Defines the plugin's two notification email templates and their token names, and installs or
 * removes them through nop's message template service. The store-owner and customer system names
 * are the lookup keys. GetOrCreateAsync looks a template up by name and store and inserts a
 * default one only when none is found. InstallAsync runs it for each name in SystemNames, so a
 * second run leaves existing templates alone. DeleteAsync walks the same array and deletes every
 * template the lookup returns for each name.
 */
using System.Linq;
using System.Threading.Tasks;
using Nop.Core.Domain.Messages;
using Nop.Services.Messages;
 
namespace MelveVo.Plugin.Misc.CustomForms;
 
/// <summary>
/// Represents the CustomForms-specific message templates, backed by the standard nop
/// MessageTemplate entity so admins can edit subject/body via Communication → Message templates.
/// </summary>
public static class MessageTemplateCustom
{
    /// <summary>
    /// GetOrCreateAsync compares the requested name against this one to pick the store-owner body;
    /// any other name gets the customer body.
    /// </summary>
    public const string SystemNameStoreOwner = "MelveVo.Plugin.Misc.CustomForms.StoreOwnerNotification";
    public const string SystemNameCustomer = "MelveVo.Plugin.Misc.CustomForms.CustomerNotification";
 
    // Token reference
    public const string Subject = "%CustomForm.Subject%";
    /// <summary>
    /// Default bodies are HTML whose placeholders are token names wrapped in percent signs; once
    /// inserted, admins' edits replace these defaults.
    /// </summary>
    public const string BodyStoreOwner = "<p>%CustomForm.Details%</p>" +
                                        "<p>%CustomForm.Source%</p>" +
                                        "<p><a href=\"%CustomForm.AdminUrl%\">%CustomForm.AdminUrl%</a></p>";
    public const string BodyCustomer = "<p><a href=\"%Store.URL%\">%Store.Name%</a></p>" +
                                       "<p>%CustomForm.ThankYouMessage%</p>" +
                                       "<p>%CustomForm.Details%</p>";
 
    // Tokens the plugin can populate.
    public const string TokenSubmissionId = "CustomForm.SubmissionId";
    /// <summary>
    /// Token names are stored without the percent signs the template bodies wrap them in.
    /// </summary>
    public const string TokenFormName = "CustomForm.FormName";
    public const string TokenSubject = "CustomForm.Subject";
    public const string TokenDetails = "CustomForm.Details";
    public const string TokenSource = "CustomForm.Source";
    public const string TokenPageUrl = "CustomForm.PageUrl";
    public const string TokenSourceProductId = "CustomForm.SourceProductId";
    public const string TokenSourceProductName = "CustomForm.SourceProductName";
    public const string TokenSourceProductSku = "CustomForm.SourceProductSku";
    public const string TokenSourceProductUrl = "CustomForm.SourceProductUrl";
    public const string TokenSourceCategoryName = "CustomForm.SourceCategoryName";
    public const string TokenSourceManufacturerName = "CustomForm.SourceManufacturerName";
    public const string TokenCustomerName = "CustomForm.CustomerName";
    public const string TokenCustomerEmail = "CustomForm.CustomerEmail";
    public const string TokenCustomerPhone = "CustomForm.CustomerPhone";
    public const string TokenThankYouMessage = "CustomForm.ThankYouMessage";
    public const string TokenAdminUrl = "CustomForm.AdminUrl";
 
    /// <summary>
    /// Returns an existing template by system name+store, creating one if missing.
    /// Existing templates stay unchanged.
    /// </summary>
    public static async Task<MessageTemplate> GetOrCreateAsync(IMessageTemplateService messageTemplateService,
        string systemName, int storeId, int emailAccountId)
    {
        var templates = await messageTemplateService.GetMessageTemplatesByNameAsync(systemName, storeId);
        // If the lookup returns several templates, the first is used, and it is returned as is, so
        // an admin's edited subject and body survive a re-install.
        var existing = templates.FirstOrDefault();
        if (existing is not null)
            return existing;
 
        // The new template is active, has no store limit, and sends through the given email
        // account.
        var template = new MessageTemplate
        {
            Name = systemName,
            IsActive = true,
            LimitedToStores = false,
            Subject = Subject,
            Body = systemName == SystemNameStoreOwner ? BodyStoreOwner : BodyCustomer,
            EmailAccountId = emailAccountId
        };
 
        await messageTemplateService.InsertMessageTemplateAsync(template);
        return template;
    }
 
    /// <summary>
    /// Ensures both CustomForms templates exist. Safe to re-invoke.
    /// </summary>
    public static async Task InstallAsync(IMessageTemplateService messageTemplateService, int emailAccountId)
    {
        // Templates are created one after another, each looked up and inserted with store id 0.
        foreach (var systemName in SystemNames)
            await GetOrCreateAsync(messageTemplateService, systemName, 0, emailAccountId);
    }
 
    /// <summary>
    /// Removes both CustomForms templates.
    /// </summary>
    public static async Task DeleteAsync(IMessageTemplateService messageTemplateService)
    {
        foreach (var systemName in SystemNames)
        {
            // The lookup gets null for the store rather than the 0 used at install, and every
            // template it returns is deleted, including duplicates under one name.
            var templates = await messageTemplateService.GetMessageTemplatesByNameAsync(systemName, null);
            foreach (var template in templates)
                await messageTemplateService.DeleteMessageTemplateAsync(template);
        }
    }
 
    /// <summary>
    /// All system names this plugin installs — iterated during install/remove.
    /// </summary>
    public static readonly string[] SystemNames = [SystemNameStoreOwner, SystemNameCustomer];
}
