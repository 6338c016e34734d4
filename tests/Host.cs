using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Customers;
using Nop.Data;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CustomForms.Tests;

/// <summary>
/// The host stand-in with the plug-in installed on its seeded demo store, driven through its pages as a browser would.
/// </summary>
public class Host : WebApplicationFactory<Program>
{
    public HttpClient Browser() => CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false, HandleCookies = true });

    /// <summary>A browser signed in through the host's sign-in page as the seeded customer with this e-mail.</summary>
    public async Task<HttpClient> SignInAsync(string email = "admin@example.com")
    {
        var browser = Browser();
        var id = Use<IRepository<Customer>, int>(customers => customers.Table.First(c => c.Email == email).Id);
        await browser.PostAsync("/login", Fields(("customerId", id.ToString())));
        return browser;
    }

    /// <summary>Reads the host's state through one of its services.</summary>
    public TResult Use<TService, TResult>(Func<TService, TResult> read)
    {
        using var scope = Services.CreateScope();
        return read(scope.ServiceProvider.GetRequiredService<TService>());
    }

    public async Task<TResult> UseAsync<TService, TResult>(Func<TService, Task<TResult>> read)
    {
        await using var scope = Services.CreateAsyncScope();
        return await read(scope.ServiceProvider.GetRequiredService<TService>());
    }

    public static FormUrlEncodedContent Fields(params (string Name, string Value)[] fields) =>
        new(fields.Select(f => new KeyValuePair<string, string>(f.Name, f.Value)));

    /// <summary>Opens a page and posts its form back with the given values and the page's antiforgery token.</summary>
    public static async Task<HttpResponseMessage> SubmitAsync(HttpClient browser, string page, string action, params (string Name, string Value)[] fields)
    {
        var html = await browser.GetStringAsync(page);
        var token = Regex.Match(html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"|value=\"([^\"]+)\"[^>]*name=\"__RequestVerificationToken\"");
        var all = fields.Append(("__RequestVerificationToken", WebUtility.HtmlDecode(token.Groups[1].Success ? token.Groups[1].Value : token.Groups[2].Value)));
        return await browser.PostAsync(action ?? page, Fields(all.ToArray()));
    }

    /// <summary>Creates a form through the admin with this slug (and name); returns its id.</summary>
    public static async Task<int> CreateFormAsync(HttpClient admin, string slug, params (string, string)[] more) =>
        int.Parse((await SubmitAsync(admin, "/Admin/CustomForm/Create", null, [("Name", slug), ("PageTitle", slug + " title"), ("SendButtonCaption", "Send"),
            ("SeName", slug), .. more, ("save-continue", "")])).Headers.Location.OriginalString.Split('/')[^1]);

    /// <summary>Checks that the host's activity log page lists an entry of this type for this entity.</summary>
    public static async Task LoggedAsync(HttpClient admin, string keyword, string entity) =>
        Assert.Matches($@"{keyword}</td>\s*<td>\d+</td>\s*<td>{entity}</td>", await admin.GetStringAsync("/Admin/ActivityLog/List"));
}
