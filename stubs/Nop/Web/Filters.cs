// Stand-in for the host's MVC filters and action selectors.
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Core.Domain.Security;
using Nop.Services.Customers;
using Nop.Services.Security;

namespace Nop.Web.Framework.Mvc.Filters;

public sealed class CheckPermissionAttribute : TypeFilterAttribute
{
    public CheckPermissionAttribute(params string[] permissionSystemNames) : base(typeof(CheckPermissionFilter)) =>
        Arguments = [permissionSystemNames];

    private sealed class CheckPermissionFilter(string[] permissionSystemNames, IPermissionService permissionService,
        IWorkContext workContext, ICustomerService customerService) : IAsyncAuthorizationFilter
    {
        public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
        {
            foreach (var name in permissionSystemNames)
                if (await permissionService.AuthorizeAsync(name))
                    return;
            var request = context.HttpContext.Request;
            context.Result = await customerService.IsRegisteredAsync(await workContext.GetCurrentCustomerAsync())
                ? new StatusCodeResult(StatusCodes.Status403Forbidden)
                : new RedirectResult("/login?returnUrl=" + Uri.EscapeDataString(request.PathBase + request.Path + request.QueryString));
        }
    }
}

public sealed class HttpsRequirementAttribute : Attribute;

public sealed class ValidateCaptchaAttribute : TypeFilterAttribute
{
    public ValidateCaptchaAttribute() : base(typeof(ValidateCaptchaFilter)) { }

    private sealed class ValidateCaptchaFilter(CaptchaSettings captchaSettings) : IAsyncActionFilter
    {
        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            var request = context.HttpContext.Request;
            // Any non-empty g-recaptcha-response passes here; nopCommerce's filter verifies the
            // token with Google reCAPTCHA.
            context.ActionArguments["captchaValid"] = !captchaSettings.Enabled ||
                request.HasFormContentType && !string.IsNullOrEmpty((await request.ReadFormAsync())["g-recaptcha-response"]);
            await next();
        }
    }
}

public sealed class ValidateHoneypotAttribute : TypeFilterAttribute
{
    public ValidateHoneypotAttribute() : base(typeof(ValidateHoneypotFilter)) { }

    private sealed class ValidateHoneypotFilter(SecuritySettings securitySettings) : IAsyncActionFilter
    {
        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            var request = context.HttpContext.Request;
            // A filled honeypot gives 400 Bad Request in this stub; nopCommerce's filter logs a
            // warning and redirects to the same page.
            if (securitySettings.HoneypotEnabled && !string.IsNullOrEmpty(securitySettings.HoneypotInputName) && request.HasFormContentType &&
                !string.IsNullOrEmpty((await request.ReadFormAsync())[securitySettings.HoneypotInputName]))
                context.Result = new BadRequestResult();
            else
                await next();
        }
    }
}

public sealed class FormValueRequiredAttribute(params string[] submitButtonNames) : ActionMethodSelectorAttribute
{
    public override bool IsValidForRequest(RouteContext routeContext, ActionDescriptor action)
    {
        var request = routeContext.HttpContext.Request;
        // This stub matches any request method and exact names only; nopCommerce's selector also
        // requires POST and can match names by prefix.
        return request.HasFormContentType && submitButtonNames.Any(request.Form.ContainsKey);
    }
}

public sealed class ParameterBasedOnFormNameAttribute(string formKeyName, string actionParameterName) : ActionFilterAttribute
{
    public override async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        var request = context.HttpContext.Request;
        context.ActionArguments[actionParameterName] = request.HasFormContentType && (await request.ReadFormAsync()).ContainsKey(formKeyName);
        await next();
    }
}
