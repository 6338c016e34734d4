/*
 * Checks, over HTTP clients from the shared Host fixture, a customer's own submission list and
 * pages, which forms reach the sitemaps, that deleting a guest customer for good removes their
 * submissions and uploads but not another customer's, and that the admin home shows the licence
 * message. Stored state is read straight from the services through host.UseAsync. Each test uses
 * its own form slugs because the tests in the class share one Host.
 */
using System.Net;
using System.Text.RegularExpressions;
using MelveVo.Plugin.Misc.CustomForms;
using MelveVo.Plugin.Misc.CustomForms.Services;

namespace CustomForms.Tests;

/// <summary>Issue 6: the customer's own submissions, account menu, sitemap, deleting a customer for good, licence warning.</summary>
public class AccountTests(Host host) : IClassFixture<Host>
{
    const string History = "/customforms/history";

    /// <summary>Sends the form on its page; returns the new submission's number.</summary>
    static async Task<string> SendAsync(HttpClient browser, string slug, params (string, string)[] fields) =>
        Regex.Match(await (await Host.SubmitAsync(browser, "/" + slug, null, [.. fields, ("send-form", "1")])).Content.ReadAsStringAsync(), "data-submission=\"(\\d+)\"").Groups[1].Value;

    [Fact]
    public async Task RegisteredCustomerListsAndOpensOwnSubmissionsOnly()
    {
        var steve = await host.SignInAsync("steve@example.com");
        // The history link must be missing before Steve has sent anything and present once he has
        // two submissions.
        Assert.DoesNotContain(History, await steve.GetStringAsync("/customer/info"));
        await Host.CreateFormAsync(await host.SignInAsync(), "acc-form", ("Published", "true"));
        var sent = new[] { await SendAsync(steve, "acc-form"), await SendAsync(steve, "acc-form") };
        Assert.Contains($"href=\"{History}\"", await steve.GetStringAsync("/customer/info"));

        var list = await steve.GetStringAsync(History);
        var links = Regex.Matches(list, "/customforms/submission/(\\d+)").Select(m => m.Groups[1].Value);
        // Equality over the whole sequence means the list holds exactly Steve's two links, newest
        // first: sends numbered 41 then 42 must appear as 42, 41, and any other customer's
        // submission in the list would break it.
        Assert.Equal(sent.Reverse(), links);
        Assert.Contains("acc-form title</a>", list);
        foreach (var id in links)
            Assert.Contains($"#{id} acc-form title", await steve.GetStringAsync("/customforms/submission/" + id));

        // Reading Location only works because the client does not follow redirects; an anonymous
        // visitor is sent to the login page.
        Assert.StartsWith("/login", (await host.Browser().GetAsync(History)).Headers.Location.PathAndQuery);
        // A different signed-in customer who opens Steve's older submission is also redirected to
        // login.
        var other = await (await host.SignInAsync()).GetAsync("/customforms/submission/" + sent[0]);
        Assert.StartsWith("/login", other.Headers.Location.PathAndQuery);
    }

    [Fact]
    public async Task SitemapListsOnlyPublishedCurrentFormsMarkedForIt()
    {
        var admin = await host.SignInAsync();
        (string, string) on = ("Published", "true"), map = ("IncludeInSitemap", "true");
        await Host.CreateFormAsync(admin, "sm-in", on, map);
        await Host.CreateFormAsync(admin, "sm-nomap", on);
        await Host.CreateFormAsync(admin, "sm-hidden", map);
        await Host.CreateFormAsync(admin, "sm-future", on, map, ("StartDateUtc", "2099-01-01"));
        await Host.CreateFormAsync(admin, "sm-ended", on, map, ("EndDateUtc", "2001-01-01"));
        foreach (var page in new[] { await host.Browser().GetStringAsync("/sitemap"), await host.Browser().GetStringAsync("/sitemap.xml") })
        {
            // The slug must end at a quote or at a tag's opening bracket, which fits both the HTML
            // link and the XML loc element, so a longer slug cannot pass for it.
            Assert.Matches("/sm-in[\"<]", page);
            Assert.DoesNotMatch("sm-(nomap|hidden|future|ended)", page);
        }
    }

    [Fact]
    public async Task DeletingCustomerForGoodDeletesTheirSubmissionsAndUploads()
    {
        var admin = await host.SignInAsync();
        var form = await Host.CreateFormAsync(admin, "del-form", ("Published", "true"));
        var field = (await Host.SubmitAsync(admin, $"/Admin/CustomForm/FieldCreate?formId={form}", null, ("CustomFormId", $"{form}"), ("Name", "File"),
            ("ControlTypeId", "30"), ("save-continue", ""))).Headers.Location.OriginalString.Split('/')[^1];
        var sent = new List<(int Customer, string File)>();
        // One anonymous guest and the admin each upload a file and send it in the form, so only
        // the guest's records should go.
        foreach (var browser in new[] { host.Browser(), admin })
        {
            var upload = await browser.PostAsync("/customforms/upload/" + field, new MultipartFormDataContent { { new ByteArrayContent("hi"u8.ToArray()), "file", "a.txt" } });
            var guid = Regex.Match(await upload.Content.ReadAsStringAsync(), "downloadGuid\":\"([^\"]+)").Groups[1].Value;
            var id = int.Parse(await SendAsync(browser, "del-form", ("customform_field_" + field, guid)));
            sent.Add((await host.UseAsync<ICustomFormService, int>(async s => (await s.GetSubmissionByIdAsync(id)).CustomerId), "/download/getfileupload/" + guid));
        }
        Task<int> Count(int customerId) => host.UseAsync<ICustomFormService, int>(async s => (await s.SearchSubmissionsAsync(customerId: customerId)).Count);
        // other is the admin customer's submission count before the delete, kept so it can be
        // compared afterwards.
        var (guest, other) = (sent[0].Customer, await Count(sent[1].Customer));
        Assert.Equal(1, await Count(guest));

        var delete = await Host.SubmitAsync(admin, "/Admin/Customer/List", $"/Admin/Customer/Delete/{guest}");
        Assert.Equal(HttpStatusCode.Redirect, delete.StatusCode);
        Assert.Equal((0, other), (await Count(guest), await Count(sent[1].Customer)));
        // The guest's uploaded file must stop being served while the admin's stays.
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync(sent[0].File)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync(sent[1].File)).StatusCode);
    }

    [Fact]
    public async Task AdminSystemWarningsShowTheLicenceMessage()
    {
        var message = await host.UseAsync<TestDataPlugin, string>(p => p.GetMessageAboutLicenceAsync());
        Assert.NotEmpty(message);
        // The message must be non-empty for the Contains check on the admin page to mean anything.
        Assert.Contains(message, await (await host.SignInAsync()).GetStringAsync("/Admin"));
    }
}
