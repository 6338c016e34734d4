/*
 * Maps the plugin's endpoints, in two groups. The storefront routes share a language prefix and
 * all go to the CustomForm controller: submit, field change, file upload, submission history and
 * one submission's details. The admin routes have no prefix and set the admin area, for the
 * submission list, the form list and the settings page. The settings route takes its URL pattern
 * from CustomFormsDefaults.ConfigurationRouteName.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Nop.Web.Framework;
using Nop.Web.Framework.Mvc.Routing;
using Nop.Web.Infrastructure;
 
namespace MelveVo.Plugin.Misc.CustomForms;
 
/// <summary>
/// Being an IRouteProvider, this class has RegisterRoutes called with the endpoint builder and
/// reports its Priority of 1.
/// </summary>
public class RouteProvider : BaseRouteProvider, IRouteProvider
{
    /// <summary>
    /// Register the storefront routes of the plugin.
    /// </summary>
    public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
    {
        // The base class supplies the language pattern, and a slash is appended. If the pattern is
        // empty, the submit route becomes "/customforms/submit".
        var prefix = GetLanguageRoutePattern() + "/";
 
        // Public form submit.
        endpointRouteBuilder.MapControllerRoute("MelveVo.CustomForms.WidgetSubmit",
            $"{prefix}customforms/submit",
            new { controller = "CustomForm", action = "WidgetSubmit" });
 
        // This route has no parameters, so any input it needs comes from the request itself.
        endpointRouteBuilder.MapControllerRoute("MelveVo.CustomForms.FieldChange",
            $"{prefix}customforms/fieldchange",
            new { controller = "CustomForm", action = "FieldChange" });
 
        // File upload: {fieldId}
        endpointRouteBuilder.MapControllerRoute("MelveVo.CustomForms.UploadFile",
            $"{prefix}customforms/upload/{{fieldId:min(1)}}",
            new { controller = "CustomForm", action = "UploadFile" });
 
        // Customer-facing "my submissions" history.
        endpointRouteBuilder.MapControllerRoute("MelveVo.CustomForms.MySubmissions",
            $"{prefix}customforms/history",
            new { controller = "CustomForm", action = "MySubmissions" });
 
        // The min(1) constraint means a submission id of 0 or below matches no route, so the
        // action is never reached for it.
        endpointRouteBuilder.MapControllerRoute("MelveVo.CustomForms.SubmissionDetails",
            $"{prefix}customforms/submission/{{submissionId:min(1)}}",
            new { controller = "CustomForm", action = "SubmissionDetails" });
 
        // Admin menu link: form submissions.
        endpointRouteBuilder.MapControllerRoute("MelveVo.CustomForms.Admin.CustomFormSubmissionAdmin",
            "admin/custom-form-submission/list",
            new { area = AreaNames.ADMIN, controller = "CustomFormSubmissionAdmin", action = "List" });
 
        // Admin menu link: forms.
        endpointRouteBuilder.MapControllerRoute("MelveVo.CustomForms.Admin.CustomForm",
            "admin/custom-form/list",
            new { area = AreaNames.ADMIN, controller = "CustomForm", action = "List" });
 
        // Admin menu link: plugin settings (the configuration page).
        endpointRouteBuilder.MapControllerRoute("MelveVo.CustomForms.Admin.CustomFormSettings",
            CustomFormsDefaults.ConfigurationRouteName,
            new { area = AreaNames.ADMIN, controller = "CustomFormSettings", action = "Configure" });
    }
 
    /// <summary>
    /// Route priority.
    /// </summary>
    public int Priority => 1;
}
