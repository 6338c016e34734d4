// Stand-in for the host's admin pages: dashboard with system warnings, plug-ins, customers, queued e-mails, activity log and its types, pictures.
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Gdpr;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Messages;
using Nop.Data;
using Nop.Services.Customers;
using Nop.Services.Events;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Models.Common;
using Nop.Web.Framework.Mvc.Filters;

namespace Nop.Web.Controllers;

public record HostTable(string Title, string[] Headers, IEnumerable<object[]> Rows, string DeleteUrl = null);

[AutoValidateAntiforgeryToken, CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
public class HostAdminController(PluginHost plugins, IEventPublisher eventPublisher, INotificationService notificationService, ICustomerService customerService) : Controller
{
    [HttpGet("Admin")]
    public async Task<IActionResult> Index()
    {
        var warnings = new SystemWarningCreatedEvent();
        await eventPublisher.PublishAsync(warnings);
        return View(warnings.SystemWarnings);
    }

    [HttpGet("Admin/Plugins")]
    public async Task<IActionResult> Plugins()
    {
        ViewBag.InstalledVersion = await plugins.InstalledVersionAsync(HttpContext.RequestServices);
        ViewBag.ConfigureUrl = (await plugins.GetAsync(HttpContext.RequestServices)).GetConfigurationPageUrl();
        return View(plugins.Descriptor);
    }

    [HttpPost("Admin/Plugins")]
    public async Task<IActionResult> Plugins(string act)
    {
        var services = HttpContext.RequestServices;
        // Any act other than install or uninstall runs the update. Every act runs at once within
        // the request, whereas nopCommerce records installs and uninstalls and applies them when
        // the application restarts.
        await (act switch { "install" => plugins.InstallAsync(services), "uninstall" => plugins.UninstallAsync(services), _ => plugins.UpdateAsync(services) });
        notificationService.SuccessNotification($"{plugins.Descriptor.FriendlyName}: {act} done");
        return RedirectToAction(nameof(Plugins));
    }

    [HttpGet("Admin/Customer/List")]
    public async Task<IActionResult> Customers([FromServices] IRepository<Customer> customers)
    {
        var rows = new List<object[]>();
        var roles = await customerService.GetAllCustomerRolesAsync(true);
        foreach (var c in customers.Table.Where(c => !c.Deleted).ToList())
        {
            var roleIds = await customerService.GetCustomerRoleIdsAsync(c, true);
            rows.Add([c.Id, c.Email ?? "(guest)", await customerService.GetCustomerFullNameAsync(c), string.Join(", ", roles.Where(r => roleIds.Contains(r.Id)).Select(r => r.Name)), c.CreatedOnUtc]);
        }
        return View("Table", new HostTable("Customers", ["Id", "Email", "Name", "Roles", "Created on"], rows, "/Admin/Customer/Delete/"));
    }

    //deletes the customer for good
    [HttpPost("Admin/Customer/Delete/{id:int}")]
    public async Task<IActionResult> DeleteCustomer(int id, [FromServices] IRepository<Customer> customers, [FromServices] IRepository<CustomerCustomerRoleMapping> mappings)
    {
        // Removes the rows outright, unlike nopCommerce's customer service, which only marks the
        // customer as deleted and keeps the record.
        if (await customerService.GetCustomerByIdAsync(id) is { } customer)
        {
            await mappings.DeleteAsync(m => m.CustomerId == id);
            await customers.DeleteAsync(customer);
            await eventPublisher.PublishAsync(new CustomerPermanentlyDeleted(id));
            notificationService.SuccessNotification($"Customer #{id} deleted");
        }
        return Redirect("/Admin/Customer/List");
    }

    [HttpGet("Admin/QueuedEmail/List")]
    public IActionResult QueuedEmails([FromServices] IRepository<QueuedEmail> emails) =>
        View("Table", new HostTable("Queued e-mails", ["Id", "Created on", "From", "To", "Subject", "Body"],
            emails.Table.OrderByDescending(e => e.Id).AsEnumerable().Select(e => new object[] { e.Id, e.CreatedOnUtc, e.From, $"{e.ToName} <{e.To}>", e.Subject, e.Body })));

    [HttpGet("Admin/ActivityLog/List")]
    public IActionResult ActivityLog([FromServices] IRepository<ActivityLog> log, [FromServices] IRepository<ActivityLogType> types)
    {
        ViewBag.ActivityTypes = types.Table.OrderBy(t => t.Name).ToList();
        return View("Table", new HostTable("Activity log", ["Id", "Created on", "Type", "Customer", "Entity", "Comment"],
            log.Table.OrderByDescending(e => e.Id).AsEnumerable().Select(e => new object[]
                { e.Id, e.CreatedOnUtc, types.Table.FirstOrDefault(t => t.Id == e.ActivityLogTypeId)?.SystemKeyword, e.CustomerId, $"{e.EntityName} {e.EntityId}", e.Comment })));
    }

    //the ticked boxes of the activity log page: those types are enabled, all others disabled
    [HttpPost("Admin/ActivityLog/Types")]
    public async Task<IActionResult> ActivityTypes(int[] enabled, [FromServices] IRepository<ActivityLogType> types)
    {
        foreach (var type in types.Table.Where(t => t.Enabled != enabled.Contains(t.Id)).ToList())
        {
            type.Enabled = !type.Enabled;
            await types.UpdateAsync(type);
        }
        notificationService.SuccessNotification("Activity types saved");
        return Redirect("/Admin/ActivityLog/List");
    }

    [HttpGet("Admin/MessageTemplate/Edit/{id:int}")]
    public IActionResult EditTemplate(int id, [FromServices] IRepository<MessageTemplate> templates) =>
        templates.Table.FirstOrDefault(t => t.Id == id) is { } template ? View(template) : NotFound();

    [HttpPost("Admin/MessageTemplate/Edit/{id:int}")]
    public async Task<IActionResult> EditTemplate(int id, string subject, string body, bool isActive, [FromServices] IRepository<MessageTemplate> templates)
    {
        if (templates.Table.FirstOrDefault(t => t.Id == id) is not { } template)
            return NotFound();
        (template.Subject, template.Body, template.IsActive) = (subject, body, isActive);
        await templates.UpdateAsync(template);
        notificationService.SuccessNotification($"{template.Name} saved");
        return Redirect($"/Admin/MessageTemplate/Edit/{id}");
    }

    //the picture editor template uploads here
    [HttpPost("Admin/Picture/Upload"), IgnoreAntiforgeryToken]
    public async Task<IActionResult> UploadPicture(IFormFile file, [FromServices] IRepository<Picture> pictures, [FromServices] IRepository<PictureBinary> binaries)
    {
        if (file == null || !file.ContentType.StartsWith("image/"))
            return BadRequest();
        // The bytes are stored as sent, with none of the validation or resizing that nopCommerce's
        // picture service applies on insert.
        var picture = new Picture { MimeType = file.ContentType, SeoFilename = Path.GetFileNameWithoutExtension(file.FileName), IsNew = true };
        await pictures.InsertAsync(picture);
        using var stream = new MemoryStream();
        await file.CopyToAsync(stream);
        await binaries.InsertAsync(new PictureBinary { PictureId = picture.Id, BinaryData = stream.ToArray() });
        return Json(new { pictureId = picture.Id, imageUrl = $"/images/{picture.Id}" });
    }
}
