/*
 * Covers the plug-in's settings page: saving and clamping numbers, restoring default strings,
 * sample data, the log file, the serial number with the licence service's answers, and who may
 * open the admin pages. PostAsync posts to a settings controller action as if from the settings
 * page. The tests read results back from CustomFormsSettings, the page HTML or the log download.
 * Settings live in the shared fixture, so each test sets every value it relies on.
 */
using MelveVo.Plugin.Misc.CustomForms;
using MelveVo.Plugin.Misc.CustomForms.Services;
using Nop.Core.Domain.Localization;
using Nop.Data;

namespace CustomForms.Tests;

public class SettingsTests(Host host) : IClassFixture<Host>
{
    const string Page = "/admin/custom-form/settings", Actions = "/Admin/CustomFormSettings/";

    static Task<HttpResponseMessage> PostAsync(HttpClient admin, string action, params (string, string)[] fields) =>
        Host.SubmitAsync(admin, Page, Actions + action, fields);

    [Fact]
    public async Task SaveStoresNegativeLimitsAsZeroAndNoPictureSizeAsDefaultAndRefusesWhatIsNotANumber()
    {
        var admin = await host.SignInAsync();
        // Negative limits are saved as 0 and a picture size of 0 falls back to 120, which gives
        // (false, 120, 0, 0).
        await PostAsync(admin, "Configure", ("Enabled", "true"), ("HoneypotEnabled", "false"),
            ("ImageSquaresPictureSize", "0"), ("MaxSubmissionsPerIpPerHour", "-3"), ("MaxUploadsPerIpPerHour", "-1"));
        (bool, int, int, int) Saved() => host.Use<CustomFormsSettings, (bool, int, int, int)>(s =>
            (s.HoneypotEnabled, s.ImageSquaresPictureSize, s.MaxSubmissionsPerIpPerHour, s.MaxUploadsPerIpPerHour));
        Assert.Equal((false, 120, 0, 0), Saved());
        // A non-numeric size fails model binding, so the page comes back with the error and
        // nothing is saved. The earlier values therefore stay, even though 5 is posted for
        // submissions.
        var refused = await (await PostAsync(admin, "Configure", ("Enabled", "true"), ("ImageSquaresPictureSize", "abc"), ("MaxSubmissionsPerIpPerHour", "5"))).Content.ReadAsStringAsync();
        Assert.Contains("<li>The value &#x27;abc&#x27; is not valid for Image squares picture size.</li>", refused);
        Assert.Equal((false, 120, 0, 0), Saved());
    }

    [Fact]
    public async Task RestoreStringsPutsBackTheDefaults()
    {
        await host.UseAsync<IRepository<LocaleStringResource>, bool>(async rows =>
        {
            // The label is changed directly in the database and must show on the page before the
            // restore is run.
            var label = rows.Table.First(r => r.ResourceName == "Admin.MelveVo.Plugin.Misc.CustomForms.Settings.Enabled");
            label.ResourceValue = "Changed";
            await rows.UpdateAsync(label);
            return true;
        });
        var admin = await host.SignInAsync();
        Assert.Contains(">Changed</label>", await admin.GetStringAsync(Page));
        await PostAsync(admin, "RestoreDefaultResources");
        var html = await admin.GetStringAsync(Page);
        Assert.Contains(">Enabled</label>", html);
        Assert.Contains("notification Success", html);
    }

    [Fact]
    public async Task SampleDataIsAFormWithFieldsAndAPlacementAndWarnsTheSecondTime()
    {
        var admin = await host.SignInAsync();
        // The first call creates the sample form and reports success. The second finds it and only
        // warns. The notice appears on the page the redirect points to.
        foreach (var notification in new[] { "Success", "Warning" })
        {
            var list = (await PostAsync(admin, "CreateSampleData")).Headers.Location.ToString();
            Assert.Contains("notification " + notification, await admin.GetStringAsync(list));
        }
        // After two calls there is exactly one form, with six fields and one placement, so the
        // second call added nothing.
        Assert.Equal((6, 1), await host.UseAsync<ICustomFormService, (int, int)>(async s =>
        {
            var form = Assert.Single(await s.GetAllFormsAsync(true));
            return ((await s.GetFieldsByFormIdAsync(form.Id)).Count, (await s.GetPlacementsByFormIdAsync(form.Id)).Count);
        }));
    }

    [Fact]
    public async Task LogIsWrittenWithDebugOnDownloadedAndClearedAndNotWrittenWithDebugOff()
    {
        var admin = await host.SignInAsync();
        // the second round also finds the first round's log cleared
        foreach (var debug in new[] { true, false })
        {
            // Each round clears the log, sets debug, then calls ExtendTrial. A line mentioning
            // trial is expected in the download only when debug is on.
            await PostAsync(admin, "ClearLogFile");
            await PostAsync(admin, "Configure", ("Enabled", "true"), ("showDebugInfo", debug.ToString()));
            await admin.GetAsync(Actions + "ExtendTrial");
            var log = await admin.GetAsync(Actions + "GetLogFile");
            // A failed download counts the same as a log without the line, so with debug off
            // either outcome passes.
            Assert.Equal(debug, log.IsSuccessStatusCode && (await log.Content.ReadAsStringAsync()).Contains("trial"));
        }
    }

    [Fact]
    public async Task SerialNumberIsStoredTrimmedAndTheServersRefusalsAreShown()
    {
        var admin = await host.SignInAsync();
        // Spaces around the serial number are trimmed before it is saved.
        var html = await (await PostAsync(admin, "Configure", ("Enabled", "true"), ("SerialNumber", " ABC-123 "))).Content.ReadAsStringAsync();
        Assert.Equal("ABC-123", host.Use<CustomFormsSettings, string>(s => s.SerialNumber));
        // what the licence server answered, as the plug-in's licence service reports it
        Task<string> RefusalAsync(Func<TestDataPlugin, Task> ask) => host.UseAsync<TestDataPlugin, string>(async p => { await ask(p); return System.Net.WebUtility.HtmlEncode(Assert.Single(p.GetErrors())); });
        // RefusalAsync asks TestDataPlugin the same question the page asked. Its single error,
        // HTML-encoded, must appear on the page, and the Registered status must not.
        Assert.DoesNotContain("<b>Registered</b>", html);
        Assert.Contains(await RefusalAsync(p => p.RefreshRegisterAsync()), html);
        // ExtendTrial redirects back. The refusal to renew the trial is then shown on the settings
        // page.
        Assert.Equal(System.Net.HttpStatusCode.Redirect, (await admin.GetAsync(Actions + "ExtendTrial")).StatusCode);
        Assert.Contains(await RefusalAsync(p => p.RenewTrialPeriodAsync()), await admin.GetStringAsync(Page));
    }

    [Fact]
    public async Task LicenceCheckKeepsPlacedFormsOutOfWidgetZones()
    {
        // With debug on, the product page must not contain the placed form's data-cf marker. The
        // log and the settings page give the reason as licence status TrialExpired.
        var f = await StorefrontTests.FormAsync(host);
        var admin = await host.SignInAsync();
        await PostAsync(admin, "ClearLogFile");
        await PostAsync(admin, "Configure", ("Enabled", "true"), ("showDebugInfo", "true"));
        Assert.DoesNotContain($"data-cf=\"{f.Id}\"", await host.Browser().GetStringAsync("/desktop-pc"));
        Assert.Contains("CustomFormsWidget: License status: TrialExpired", await admin.GetStringAsync(Actions + "GetLogFile"));
        Assert.Contains("<b>TrialExpired</b>", await admin.GetStringAsync(Page));
    }

    [Fact]
    public async Task AdminMenuLeadsToThePluginPagesThatTheCustomerCannotOpen()
    {
        var admin = await host.SignInAsync();
        var customer = await host.SignInAsync("steve@example.com");
        var menu = await admin.GetStringAsync("/Admin");
        // The admin menu must list the three pages in this order under the plug-in's group.
        Assert.Matches("MelveVo.*Custom forms.*/admin/custom-form-submission/list.*/admin/custom-form/list.*" + Page, menu);
        foreach (var url in new[] { "/admin/custom-form-submission/list", "/admin/custom-form/list", Page })
        {
            Assert.True((await admin.GetAsync(url)).IsSuccessStatusCode, url);
            // The customer gets a non-success answer for every page, and the home page links to
            // none of them.
            Assert.False((await customer.GetAsync(url)).IsSuccessStatusCode, url);
        }
        Assert.DoesNotContain("custom-form", await customer.GetStringAsync("/"));
    }
}
