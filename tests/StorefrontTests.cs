/*
 * Tests the public side of custom forms: the form's own page, the widget submit route, file
 * uploads, conditional fields, the abuse guards, and the rules that decide where a placement
 * shows. FormAsync builds one test form per Host and caches the task, so every test on a host
 * shares the same ids. Submissions pile up across tests, so tests count before acting and look
 * only at the new rows. SendAsync and WidgetSendAsync read a page first and post its hidden
 * inputs, including the antiforgery token, with the given fields. Tests that change settings or
 * need an empty table run on a host of their own through OnOwnHostAsync.
 */
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.RegularExpressions;
using MelveVo.Plugin.Misc.CustomForms;
using MelveVo.Plugin.Misc.CustomForms.Domain;
using MelveVo.Plugin.Misc.CustomForms.Factories;
using MelveVo.Plugin.Misc.CustomForms.Models;
using MelveVo.Plugin.Misc.CustomForms.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Media;
using Nop.Services.Seo;
using static MelveVo.Plugin.Misc.CustomForms.Domain.CustomFormFieldControlType;

namespace CustomForms.Tests;

/// <summary>Issue 4: a form on its page and through the widget submit route, sent, with a condition, an upload and the abuse guards; the placement rules behind the licence check.
/// Seeded: products 1 Desktop PC (category 1 Computers), 2 Light notebook (category 2 Notebooks, under Computers), 4 Cotton T-shirt (Apparel).</summary>
public class StorefrontTests(Host host) : IClassFixture<Host>
{
    /// <summary>Ids of the test form: on page "t2-form" and in the product page bottom zone of "Computers" products (subcategories too).</summary>
    public record Form(int Id, int Placement, int Subject, int Kind, int Bug, int Idea, int IdeaText, int File, int Site, int When, int Tags, int Red, int Blue, int Colour, int Note);

    /// <summary>
    /// The weak table is keyed by host, so the cached form lives exactly as long as its host. It
    /// stores the task rather than the result, so concurrent first callers share one creation.
    /// </summary>
    static readonly ConditionalWeakTable<Host, Task<Form>> Forms = new();

    /// <summary>Subject (required, query key "subject"), Kind (Bug/Idea), Idea text (required, shown when Kind = Idea), File (.txt, 1 KB), Site (URL),
    /// When (date), Tags (Red/Blue), Colour, Note (multiline); texts at least 3 characters.</summary>
    public static Task<Form> FormAsync(Host host) => Forms.GetValue(host, h => h.UseAsync<IServiceProvider, Form>(async sp =>
    {
        var s = sp.GetService<ICustomFormService>();
        // NotifyStoreOwner and NotifyCustomer make each send queue two e-mails. The thank-you
        // message holds HTML that tests look for verbatim.
        var form = new CustomForm { Name = "T2", PageTitle = "Ask us", ThankYouMessage = "<b>Thanks, we reply soon</b>", SendButtonCaption = "Send", NameEnabled = true,
            EmailEnabled = true, EmailRequired = true, NotifyStoreOwner = true, NotifyCustomer = true, Published = true, CreatedOnUtc = DateTime.UtcNow };
        await s.InsertFormAsync(form);
        // The slug is saved with language id 0, and tests reach the page as /t2-form.
        await sp.GetService<IUrlRecordService>().SaveSlugAsync(form, "t2-form", 0);
        // Inserts through the entity's own repository and returns the id that the insert filled
        // in.
        async Task<int> Add<T>(T e) where T : Nop.Core.BaseEntity { await sp.GetService<IRepository<T>>().InsertAsync(e); return e.Id; }
        // Every field gets a minimum length of 3, .txt as the only extension and a 1 KB file
        // limit. These settings matter only where the control type uses them. Only Subject has a
        // query key, and only Site is validated as a URL.
        Task<int> Field(string name, CustomFormFieldControlType type, bool required = false, string condition = null) =>
            Add(new CustomFormField { CustomFormId = form.Id, Name = name, ControlType = type, IsRequired = required, ConditionAttributeXml = condition, QueryStringKey = name == "Subject" ? "subject" : null,
                ValidationType = name == "Site" ? CustomFormFieldValidationType.Url : 0, ValidationMinLength = 3, ValidationFileAllowedExtensions = ".txt", ValidationFileMaximumSize = 1 });
        var subject = await Field("Subject", TextBox, true);
        var kind = await Field("Kind", DropdownList);
        var bug = await Add(new CustomFormFieldValue { CustomFormFieldId = kind, Name = "Bug" });
        var idea = await Add(new CustomFormFieldValue { CustomFormFieldId = kind, Name = "Idea" });
        // The condition XML makes Idea text depend on Kind having the Idea value. It is built from
        // ids inserted just above, so it must come after them.
        var ideaText = await Field("Idea text", TextBox, true, $"<Attributes><CustomFormField ID=\"{kind}\"><CustomFormFieldValue><Value>{idea}</Value></CustomFormFieldValue></CustomFormField></Attributes>");
        // The placement targets the product details bottom zone for products of Computers and its
        // subcategories. Light notebook, in Notebooks, matches; the T-shirt does not.
        var placement = await Add(new CustomFormPlacement { CustomFormId = form.Id, WidgetZone = "product_details_bottom", Published = true, ApplyToProductsOfCategories = true, IncludeSubcategories = true });
        await Add(new CustomFormPlacementItem { CustomFormPlacementId = placement, EntityType = CustomFormPlacementItemType.Category,
            EntityId = sp.GetService<IRepository<Nop.Core.Domain.Catalog.Category>>().Table.First(c => c.Name == "Computers").Id });
        // Tuple elements are evaluated left to right, so File, Site, When and Tags are inserted in
        // that order. Red and Blue follow Tags, and Colour and Note come last.
        var (file, site, when, tags) = (await Field("File", FileUpload), await Field("Site", TextBox), await Field("When", Datepicker), await Field("Tags", Checkboxes));
        return new Form(form.Id, placement, subject, kind, bug, idea, ideaText, file, site, when, tags, await Add(new CustomFormFieldValue { CustomFormFieldId = tags, Name = "Red" }),
            await Add(new CustomFormFieldValue { CustomFormFieldId = tags, Name = "Blue" }), await Field("Colour", ColorPicker), await Field("Note", MultilineTextbox));
    }));

    /// <summary>
    /// Reads straight from the repository rather than through the service, so it sees rows as they
    /// are stored.
    /// </summary>
    public static List<CustomFormSubmission> Submissions(Host host, int formId) =>
        host.Use<IRepository<CustomFormSubmission>, List<CustomFormSubmission>>(r => r.Table.Where(s => s.CustomFormId == formId).ToList());

    /// <summary>
    /// A field's input name is this prefix plus its id. The date field adds _day, _month or _year.
    /// </summary>
    public static string F(int fieldId) => "customform_field_" + fieldId;

    /// <summary>Opens a page and sends its custom form as a browser does: with the form's hidden inputs and the given values.</summary>
    public static async Task<HttpResponseMessage> SendAsync(HttpClient browser, string page, string action, params (string Name, string Value)[] fields)
    {
        // The page is fetched first, so the cookies and hidden inputs, including the antiforgery
        // token, match the post that follows.
        var html = await browser.GetStringAsync(page);
        // The lookahead finds hidden inputs whatever their attribute order, but name must come
        // before value. Values are HTML-decoded, and any hidden input the caller also passes is
        // dropped, so the caller's value wins.
        var hidden = Regex.Matches(html, "<input (?=[^>]*type=\"hidden\")[^>]*name=\"([^\"]+)\"[^>]*value=\"([^\"]*)\"")
            .Select(m => (m.Groups[1].Value, WebUtility.HtmlDecode(m.Groups[2].Value))).Where(h => fields.All(f => f.Name != h.Item1));
        // With no action given, the post goes back to the page itself, as the form page's own
        // button does.
        return await browser.PostAsync(action ?? page, Host.Fields(hidden.Concat(fields).ToArray()));
    }

    /// <summary>Sends the form through the widget submit route, as its placement on the Desktop PC page would: with the form page's hidden inputs and antiforgery token.</summary>
    public static Task<HttpResponseMessage> WidgetSendAsync(HttpClient browser, Form f, params (string Name, string Value)[] fields) =>
        SendAsync(browser, "/t2-form", "/customforms/submit", [(CustomFormNames.PlacementId, $"{f.Placement}"), (CustomFormNames.ProductId, "1"), .. fields]);

    /// <summary>
    /// Sends a zero-filled file of the given size as the multipart field named file. The JSON reply
    /// carries success or message, and on success also downloadUrl and downloadGuid.
    /// </summary>
    static async Task<JsonElement> UploadAsync(HttpClient browser, int fieldId, string name, int size) =>
        await JsonAsync(await browser.PostAsync($"/customforms/upload/{fieldId}", new MultipartFormDataContent { { new ByteArrayContent(new byte[size]), "file", name } }));

    /// <summary>
    /// Posts the current field values and gets back which conditional fields turn on and which turn
    /// off.
    /// </summary>
    static async Task<JsonElement> FieldChangeAsync(HttpClient browser, Form f, params (string, string)[] fields) =>
        await JsonAsync(await browser.PostAsync($"/customforms/fieldchange?formId={f.Id}", Host.Fields(fields)));

    static IEnumerable<int> Ids(JsonElement json, string name) => json.GetProperty(name).EnumerateArray().Select(e => e.GetInt32());

    /// <summary>
    /// Throws if the reply is not JSON, so an HTML error page fails the test here.
    /// </summary>
    public static async Task<JsonElement> JsonAsync(HttpResponseMessage response) => JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;

    [Fact]
    public async Task FormPageBySlugRefusesEmptyAndStoresFilled()
    {
        var f = await FormAsync(host);
        var browser = host.Browser();
        var count = Submissions(host, f.Id).Count;
        var page = await browser.GetStringAsync("/t2-form");
        // The date field renders as three parts, so its year part is the name checked. The other
        // names appear just as rendered.
        foreach (var name in new[] { F(f.Subject), F(f.Kind), F(f.When) + "_year", F(f.Tags), F(f.Colour), F(f.Note), F(f.File) })
            Assert.Contains($"name=\"{name}\"", page);
        // send-form marks the post as a send. With nothing else filled in, the subject and e-mail
        // errors come back and no row is stored.
        var empty = await (await SendAsync(browser, "/t2-form", null, ("send-form", "1"))).Content.ReadAsStringAsync();
        Assert.Contains("Subject is required.", empty);
        Assert.Contains("E-mail is required.", empty);
        Assert.Equal(count, Submissions(host, f.Id).Count);
        // Both tag values are sent under one name, the way checked boxes are.
        var sent = await (await SendAsync(browser, "/t2-form", null, ("send-form", "1"), ("customform_email", "ann@example.com"), (F(f.Subject), "Hello there"), (F(f.Kind), $"{f.Bug}"),
            (F(f.When) + "_day", "15"), (F(f.When) + "_month", "3"), (F(f.When) + "_year", "2026"), (F(f.Tags), $"{f.Red}"), (F(f.Tags), $"{f.Blue}"), (F(f.Colour), "#00FF00"),
            (F(f.Note), "Line one\nLine two"))).Content.ReadAsStringAsync();
        Assert.Contains("<b>Thanks, we reply soon</b>", sent);
        var s = Assert.Single(Submissions(host, f.Id).Skip(count));
        Assert.Equal(("ann@example.com", CustomFormSourceType.Page), (s.CustomerEmail, s.SourceType));
        // The details keep the field order. The date is written month/day/year and the colour in
        // lower case: day 15, month 3, year 2026 becomes 03/15/2026, and #00FF00 becomes #00ff00.
        Assert.Matches("Subject.*Hello there.*Kind.*Bug.*When.*03/15/2026.*Tags.*Red.*Tags.*Blue.*Colour.*#00ff00.*Note.*Line one.*Line two", s.DetailsHtml);
    }

    [Fact]
    public async Task WidgetSubmitRefusesEmptyAndAnswersJsonWithTheThankYou()
    {
        var f = await FormAsync(host);
        var browser = host.Browser();
        // The widget route answers with JSON: success false, and errors keyed by input name.
        var empty = await JsonAsync(await WidgetSendAsync(browser, f));
        Assert.False(empty.GetProperty("success").GetBoolean());
        Assert.Contains(empty.GetProperty("errors").EnumerateArray(), e => e.GetProperty("key").GetString() == F(f.Subject));
        var sent = await JsonAsync(await WidgetSendAsync(browser, f, ("customform_email", "bob@example.com"), (F(f.Subject), "From widget")));
        Assert.Contains("Thanks, we reply soon", sent.GetProperty("html").GetString());
        var s = Submissions(host, f.Id).Single(s => s.Id == sent.GetProperty("submissionId").GetInt32());
        // The stored row takes placement, zone and product from the posted hidden fields and is
        // marked as coming from a widget.
        Assert.Equal((f.Placement, "product_details_bottom", 1, CustomFormSourceType.Widget), (s.PlacementId, s.WidgetZone, s.ProductId, s.SourceType));
        Assert.Contains("From widget", s.ValuesXml);
    }

    [Fact]
    public async Task FileFieldRefusesWrongTypeAndTooLargeAndSendsRightOne()
    {
        var f = await FormAsync(host);
        var browser = host.Browser();
        // The message lists the allowed extension without its dot. 1025 bytes is one over the 1 KB
        // limit, while 1024 passes.
        Assert.Equal("Allowed file extensions: txt", (await UploadAsync(browser, f.File, "a.exe", 10)).GetProperty("message").GetString());
        Assert.Equal("The file is larger than 1 KB.", (await UploadAsync(browser, f.File, "big.txt", 1025)).GetProperty("message").GetString());
        var uploaded = await UploadAsync(browser, f.File, "note.txt", 1024);
        // The file can be downloaded straight away, before any submission uses it.
        Assert.Equal(1024, (await browser.GetByteArrayAsync(uploaded.GetProperty("downloadUrl").GetString())).Length);
        var guid = uploaded.GetProperty("downloadGuid").GetString();
        var sent = await JsonAsync(await WidgetSendAsync(browser, f, ("customform_email", "c@example.com"), (F(f.Subject), "With file"), (F(f.File), guid)));
        var s = Submissions(host, f.Id).Single(s => s.Id == sent.GetProperty("submissionId").GetInt32());
        Assert.Contains(guid, s.ValuesXml);
        Assert.Contains("note.txt", s.DetailsHtml);
        // Sending the form re-marks the download's URL with the submission id, which ties the file
        // to that submission.
        Assert.Equal(CustomFormsDefaults.GetSubmissionUploadMarker(s.Id), (await host.UseAsync<IDownloadService, Nop.Core.Domain.Media.Download>(d => d.GetDownloadByGuidAsync(Guid.Parse(guid)))).DownloadUrl);
    }

    /// <summary>The host as reached from this machine (127.0.0.1), so that limits per IP apply.</summary>
    class LoopbackHost : Host, IStartupFilter
    {
        /// <summary>
        /// Registered as a startup filter so that its middleware runs ahead of the rest of the
        /// pipeline.
        /// </summary>
        protected override void ConfigureWebHost(IWebHostBuilder builder) => builder.ConfigureServices(s => s.AddSingleton<IStartupFilter>(this));
        public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
        {
            // Every request's client address is set to loopback, so the per-IP counters all count
            // one address.
            app.Use((context, then) => { context.Connection.RemoteIpAddress = IPAddress.Loopback; return then(context); });
            next(app);
        };
    }

    /// <summary>Runs a test on a host of its own, then points the engine (one per process) back at the class host.</summary>
    internal static async Task OnOwnHostAsync(Host main, Host own, Func<Host, Task> test)
    {
        // using disposes the own host before the engine is pointed back at the class host.
        using (own)
            await test(own);
        Nop.Core.Infrastructure.EngineContext.Current.ServiceProvider = main.Services;
    }

    [Fact]
    public Task PerIpUploadAndSubmissionLimitsRefuse() => OnOwnHostAsync(host, new LoopbackHost(), async h =>
    {
        var f = await FormAsync(h);
        // With limits of 1, the second upload and the second send are the first to be refused. The
        // other settings take whatever a new CustomFormsSettings holds.
        await h.UseAsync<ISettingService, bool>(async s => { await s.SaveSettingAsync(new CustomFormsSettings { MaxUploadsPerIpPerHour = 1, MaxSubmissionsPerIpPerHour = 1 }); return true; });
        var browser = h.Browser();
        Assert.True((await UploadAsync(browser, f.File, "a.txt", 1)).GetProperty("success").GetBoolean());
        Assert.Equal("Too many files uploaded. Please try again later.", (await UploadAsync(browser, f.File, "b.txt", 1)).GetProperty("message").GetString());
        (string, string)[] fields = [("customform_email", "d@example.com"), (F(f.Subject), "Again and again")];
        Assert.True((await JsonAsync(await WidgetSendAsync(browser, f, fields))).GetProperty("success").GetBoolean());
        var refused = await JsonAsync(await WidgetSendAsync(browser, f, fields));
        // The refusal is the first error in the JSON reply, and only the first send is stored.
        Assert.Equal("Too many forms sent from your address. Please try again later.", refused.GetProperty("errors")[0].GetProperty("message").GetString());
        Assert.Single(Submissions(h, f.Id));
    });

    [Fact]
    public async Task FilledHoneypotIsRefused()
    {
        var f = await FormAsync(host);
        var browser = host.Browser();
        var count = Submissions(host, f.Id).Count;
        (string, string)[] fields = [("customform_email", "e@example.com"), (F(f.Subject), "I am a bot"), ("hpinput", "filled"), ("send-form", "1")];
        // The page route answers a trapped send with a redirect rather than an error page, and
        // nothing is stored.
        Assert.Equal(HttpStatusCode.Redirect, (await SendAsync(browser, "/t2-form", null, fields)).StatusCode);
        Assert.False((await JsonAsync(await WidgetSendAsync(browser, f, fields))).GetProperty("success").GetBoolean());
        Assert.Equal(count, Submissions(host, f.Id).Count);
    }

    [Fact]
    public Task CaptchaOfFormWithDisplayCaptchaRefusesEmptyAndSendsFilled() => OnOwnHostAsync(host, new Host(), async h =>
    {
        var f = await FormAsync(h);
        var browser = h.Browser();
        Assert.DoesNotContain("g-recaptcha-response", await browser.GetStringAsync("/t2-form"));
        // DisplayCaptcha is switched on only for this host's form, so the class fixture's form
        // stays without a captcha.
        await h.UseAsync<ICustomFormService, bool>(async s => { var form = await s.GetFormByIdAsync(f.Id); form.DisplayCaptcha = true; await s.UpdateFormAsync(form); return true; });
        Assert.Contains("name=\"g-recaptcha-response\"", await browser.GetStringAsync("/t2-form"));
        (string, string)[] fields = [("send-form", "1"), ("customform_email", "h@example.com"), (F(f.Subject), "Am I human")];
        // An empty reCAPTCHA response is refused with the page's error and nothing is stored. On
        // this host the value "token" is then accepted.
        Assert.Contains("The CAPTCHA answer is not valid.", await (await SendAsync(browser, "/t2-form", null, [.. fields, ("g-recaptcha-response", "")])).Content.ReadAsStringAsync());
        Assert.Empty(Submissions(h, f.Id));
        Assert.Contains("<b>Thanks, we reply soon</b>", await (await SendAsync(browser, "/t2-form", null, [.. fields, ("g-recaptcha-response", "token")])).Content.ReadAsStringAsync());
        Assert.Single(Submissions(h, f.Id));
    });

    [Fact]
    public async Task QueryStringPrefillsFields()
    {
        var f = await FormAsync(host);
        // subject is the Subject field's query key. Kind has no key, so its input name is used,
        // and the lower-case idea still selects the Idea value.
        var page = await host.Browser().GetStringAsync($"/t2-form?subject=Prefilled&{F(f.Kind)}=idea");
        Assert.Contains($"name=\"{F(f.Subject)}\" value=\"Prefilled\"", page);
        Assert.Contains($"<option value=\"{f.Idea}\" selected=\"selected\"", page);
        // With Idea preselected, the Idea text block renders with no display:none style.
        Assert.Contains($"data-cf-field=\"{f.IdeaText}\">", page);
    }

    [Fact]
    public async Task ValidationRefusesShortTextBadEmailAndBadUrl()
    {
        var f = await FormAsync(host);
        var count = Submissions(host, f.Id).Count;
        // Hi is one character short of the 3-character minimum.
        var page = await (await SendAsync(host.Browser(), "/t2-form", null, ("send-form", "1"), ("customform_email", "not-an-email"), (F(f.Subject), "Hi"), (F(f.Site), "not a url")))
            .Content.ReadAsStringAsync();
        foreach (var error in new[] { "Subject must be at least 3 characters long.", "The e-mail address is not valid.", "Site is not a valid URL." })
            Assert.Contains(error, page);
        Assert.Equal(count, Submissions(host, f.Id).Count);
    }

    [Fact]
    public async Task ConditionMetValidatesFieldUnmetDropsItNoneLeavesFieldAlone()
    {
        var f = await FormAsync(host);
        var browser = host.Browser();
        // With no Kind chosen, Idea text starts hidden.
        Assert.Contains($"data-cf-field=\"{f.IdeaText}\" style=\"display:none\"", await browser.GetStringAsync("/t2-form"));
        // Choosing Idea lists Idea text as enabled. A post with no values lists it as disabled and
        // lists nothing as enabled.
        Assert.Equal(f.IdeaText, Assert.Single(Ids(await FieldChangeAsync(browser, f, (F(f.Kind), f.Idea.ToString())), "enabledfieldids")));
        var unchosen = await FieldChangeAsync(browser, f);
        Assert.Equal(f.IdeaText, Assert.Single(Ids(unchosen, "disabledfieldids")));
        Assert.Empty(Ids(unchosen, "enabledfieldids"));
        (string, string)[] fields = [("send-form", "1"), ("customform_email", "g@example.com"), (F(f.Subject), "Conditions"), (F(f.IdeaText), "")];
        var met = await (await SendAsync(browser, "/t2-form", null, [.. fields, (F(f.Kind), f.Idea.ToString())])).Content.ReadAsStringAsync();
        Assert.Contains("Idea text is required.", met);
        var count = Submissions(host, f.Id).Count;
        fields[3] = (F(f.IdeaText), "stray text");
        // With Kind set to Bug the condition is unmet, so the required rule is skipped and the
        // stray value is left out of the stored values.
        var unmet = await (await SendAsync(browser, "/t2-form", null, [.. fields, (F(f.Kind), f.Bug.ToString())])).Content.ReadAsStringAsync();
        Assert.DoesNotContain("Idea text is required.", unmet);
        Assert.DoesNotContain("stray text", Submissions(host, f.Id).Skip(count).Single().ValuesXml);
    }

    [Fact]
    public async Task PlacementMatchesZonePageTypeCategoryTreeDatesAndPublishedStateAndGivesTheWidgetModel()
    {
        var f = await FormAsync(host);
        // A second placement in its own zone, for category pages and for products of listed
        // categories, without subcategories. It lists category 1 and product 4.
        var other = new CustomFormPlacement { CustomFormId = f.Id, WidgetZone = "t2_zone", Published = true, ApplyToCategoryPages = true, ApplyToProductsOfCategories = true };
        await host.UseAsync<IServiceProvider, int>(async sp =>
        {
            await sp.GetService<ICustomFormService>().InsertPlacementAsync(other);
            foreach (var (type, id) in new[] { (CustomFormPlacementItemType.Category, 1), (CustomFormPlacementItemType.Product, 4) })
                await sp.GetService<ICustomFormService>().InsertPlacementItemAsync(new CustomFormPlacementItem { CustomFormPlacementId = other.Id, EntityType = type, EntityId = id });
            return 0;
        });
        // Returns the matching placement ids joined by commas. CategoryId is always set to id, but
        // ProductId only on product pages.
        async Task<string> Shown(string zone, CustomFormPageType type, int id) => string.Join(",", (await host.UseAsync<ICustomFormPlacementService, IList<CustomFormPlacementRule>>(s =>
            s.GetMatchingRulesAsync(zone, new CustomFormPageContext { PageType = type, ProductId = type == CustomFormPageType.Product ? id : 0, CategoryId = id }))).Select(r => r.PlacementId));
        // Product 2 is in Notebooks under Computers and matches through IncludeSubcategories.
        Assert.Equal($"{f.Placement}", await Shown("product_details_bottom", CustomFormPageType.Product, 2));
        var model = await host.UseAsync<IServiceProvider, PublicCustomFormModel>(async sp =>
        {
            var context = new CustomFormPageContext { PageType = CustomFormPageType.Product, ProductId = 2, PageUrl = "/light-notebook" };
            var rule = Assert.Single(await sp.GetService<ICustomFormPlacementService>().GetMatchingRulesAsync("product_details_bottom", context));
            // The factory turns the matched rule and the page context into the widget model,
            // carrying placement, zone, product and page URL into it.
            return await sp.GetService<ICustomFormPublicModelFactory>().PrepareCustomFormModelAsync(null, await sp.GetService<ICustomFormService>().GetFormByIdAsync(f.Id), true, rule, context);
        });
        Assert.Equal((f.Placement, "product_details_bottom", 2, "/light-notebook"), (model.PlacementId, model.WidgetZone, model.SourceProductId, model.SourcePageUrl));
        Assert.Contains(model.Fields, field => field.Id == f.Subject);
        // The first placement applies only to products, so a category page in its zone gets
        // nothing.
        Assert.Equal("", await Shown("product_details_bottom", CustomFormPageType.Category, 1));
        Assert.Equal($"{other.Id}", await Shown("t2_zone", CustomFormPageType.Category, 1));
        // Category 2 is not listed and subcategories are off, so the second placement skips it,
        // and product 2 as well. Product 4 matches because it is listed directly.
        Assert.Equal("", await Shown("t2_zone", CustomFormPageType.Category, 2));
        Assert.Equal("", await Shown("t2_zone", CustomFormPageType.Product, 2));
        Assert.Equal($"{other.Id}", await Shown("t2_zone", CustomFormPageType.Product, 4));
        // A home page matches neither placement.
        Assert.Equal("", await Shown("t2_zone", CustomFormPageType.Home, 0));
        // an ended placement, then an unpublished one
        foreach (var change in new Action[] { () => other.EndDateUtc = DateTime.UtcNow.AddDays(-1), () => (other.EndDateUtc, other.Published) = (null, false) })
        {
            // First an end date in the past, then unpublished with no end date: after each update
            // the placement no longer matches.
            change();
            await host.UseAsync<ICustomFormService, int>(async s => { await s.UpdatePlacementAsync(other); return 0; });
            Assert.Equal("", await Shown("t2_zone", CustomFormPageType.Product, 4));
        }
    }
}
