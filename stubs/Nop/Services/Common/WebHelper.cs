// Stand-in for the host's web helper: URLs and address of the current request.
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Nop.Services.Helpers;

namespace Nop.Services.Common;

public class WebHelper(IHttpContextAccessor accessor) : IWebHelper
{
    HttpRequest Request => accessor.HttpContext?.Request;

    /// <summary>
    /// Without a request this gives "/", where the host's web helper falls back to the current
    /// store's saved URL.
    /// </summary>
    public string GetStoreLocation() =>
        Request == null ? "/" : $"{Request.Scheme}://{Request.Host}{Request.PathBase}".TrimEnd('/') + "/";

    public string GetThisPageUrl(bool includeQueryString) =>
        Request == null ? "" : includeQueryString ? Request.GetEncodedUrl() : UriHelper.BuildAbsolute(Request.Scheme, Request.Host, Request.PathBase, Request.Path);

    public string GetCurrentIpAddress() => accessor.HttpContext?.Connection.RemoteIpAddress?.ToString() ?? "";

    public string GetCurrentRequestProtocol() => Request?.IsHttps == true ? "https" : "http";
}
