// Stand-in for the host's controller bases.
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewEngines;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.DependencyInjection;
using Nop.Web.Framework;

namespace Nop.Web.Framework.Controllers
{
    public abstract class BaseController : Controller
    {
        /// <summary>
        /// The host's version falls back to the action name when viewName is empty. Here an empty
        /// name goes straight to the view lookup.
        /// </summary>
        protected virtual async Task<string> RenderPartialViewToStringAsync(string viewName, object model)
        {
            var engine = HttpContext.RequestServices.GetRequiredService<ICompositeViewEngine>();
            var result = engine.GetView(null, viewName, false);
            if (!result.Success)
                result = engine.FindView(ControllerContext, viewName, false);
            if (!result.Success)
                throw new InvalidOperationException($"View {viewName} not found: {string.Join(", ", result.SearchedLocations)}");
            ViewData.Model = model;
            await using var writer = new StringWriter();
            await result.View.RenderAsync(new ViewContext(ControllerContext, result.View, ViewData, TempData, writer, new HtmlHelperOptions()));
            return writer.ToString();
        }
    }
}

namespace Nop.Web.Controllers
{
    public abstract class BasePublicController : Framework.Controllers.BaseController
    {
        protected virtual IActionResult InvokeHttp404() => NotFound();
    }
}

namespace Nop.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// The host's admin base also requires an admin login and applies further filters. This stub
    /// sets only the area and the antiforgery check.
    /// </summary>
    [Area(AreaNames.ADMIN)]
    [AutoValidateAntiforgeryToken]
    public abstract class BaseAdminController : Framework.Controllers.BaseController
    {
    }
}

namespace Nop.Web.Framework
{
    public static class AreaNames
    {
        public const string ADMIN = "Admin";
    }
}
