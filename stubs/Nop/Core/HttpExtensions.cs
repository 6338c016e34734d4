// Stand-in for the host's HTTP defaults and request helpers.
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;

namespace Nop.Core.Http
{
    public static class NopHttpDefaults { public const string GenericRouteInternalRedirect = nameof(GenericRouteInternalRedirect); }
}

namespace Nop.Core.Http.Extensions
{
    public static class HttpRequestExtensions
    {
        public static async Task<IFormFile> GetFirstOrDefaultFileAsync(this HttpRequest request) =>
            request.HasFormContentType ? (await request.ReadFormAsync()).Files.FirstOrDefault() : null;

        public static async Task<(bool, StringValues)> TryGetFormValueAsync(this HttpRequest request, string name)
        {
            if (!request.HasFormContentType) return (false, default);
            var form = await request.ReadFormAsync();
            return (form.TryGetValue(name, out var v), v);
        }
    }
}
