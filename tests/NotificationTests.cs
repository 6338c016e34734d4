/*
 * Checks what a sent form triggers besides the stored row: the queued e-mails to the store owner
 * and the customer, and the activity log entry. SendFromProductPageAsync posts through the widget
 * route with an e-mail and a subject filled in, and returns the new submission id from the JSON
 * reply. Emails reads the whole queue, so each test counts the queue before sending and looks only
 * past that count. The last test runs on a host of its own because it deletes every e-mail
 * account.
 */
using System.Net;
using MelveVo.Plugin.Misc.CustomForms;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.Messages;
using Nop.Data;
using static CustomForms.Tests.StorefrontTests;

namespace CustomForms.Tests;

/// <summary>Issue 5: the e-mails and the activity log entry of a sent form.</summary>
public class NotificationTests(Host host) : IClassFixture<Host>
{
    static List<QueuedEmail> Emails(Host h) => h.Use<IRepository<QueuedEmail>, List<QueuedEmail>>(r => r.Table.ToList());

    static async Task<int> SendFromProductPageAsync(HttpClient browser, Form f, params (string, string)[] more) =>
        (await JsonAsync(await WidgetSendAsync(browser, f, [("customform_email", "steve@example.com"), (F(f.Subject), "Need a quote"), .. more])))
        .GetProperty("submissionId").GetInt32();

    [Fact]
    public async Task SubmissionFromProductPageQueuesOwnerAndCustomerEmails()
    {
        var f = await FormAsync(host);
        var count = Emails(host).Count;
        var id = await SendFromProductPageAsync(await host.SignInAsync("steve@example.com"), f, (F(f.Kind), f.Bug.ToString()));
        // Skip(count) assumes new queue rows are read after the older ones. Exactly two are
        // expected, one for each recipient.
        var emails = Emails(host).Skip(count).ToList();
        Assert.Equal(2, emails.Count);
        foreach (var email in emails)
        {
            Assert.Equal("Ask us @ Demo store (Desktop PC)", email.Subject);
            // No %Token% pattern may be left in the body, which means every placeholder in the
            // template was replaced.
            Assert.DoesNotMatch("%[\\w.]+%", email.Body);
            Assert.Contains("Need a quote", email.Body);
            Assert.Contains("Bug", email.Body);
        }
        var owner = emails.Single(e => e.To == "store@example.com");
        Assert.Contains(Submissions(host, f.Id).Single(s => s.Id == id).PageUrl, owner.Body);
        Assert.Contains(">Desktop PC</a>", owner.Body);
        // The admin edit link is cut out of the owner mail's href and opened as the admin. The
        // absolute URL must therefore resolve to this submission.
        var link = new Uri(System.Text.RegularExpressions.Regex.Match(owner.Body, "href=\"([^\"]*/Admin/CustomFormSubmissionAdmin/Edit/" + id + ")\"").Groups[1].Value);
        Assert.Contains("Need a quote", await (await host.SignInAsync()).GetStringAsync(link.PathAndQuery));
        Assert.Contains("<b>Thanks, we reply soon</b>", emails.Single(e => e.To == "steve@example.com").Body);
    }

    [Fact]
    public async Task SubmitActivityIsStoredOnlyWhenItsTypeIsEnabled()
    {
        var f = await FormAsync(host);
        var browser = host.Browser();
        // Log rows are found by the form's page title, in quotes, inside the comment.
        int Logged() => host.Use<IRepository<ActivityLog>, int>(r => r.Table.Count(a => a.Comment.Contains("\"Ask us\"")));
        var count = Logged();
        await SendFromProductPageAsync(browser, f);
        // The submit activity type starts out disabled, so the first send adds no row.
        Assert.Equal(count, Logged());
        //the admin ticks "Submit a form" on the activity log page and saves, the other boxes as they were
        var admin = await host.SignInAsync();
        // The types form is posted with every already enabled type plus the submit type, so the
        // other types keep their state.
        var ticked = host.Use<IRepository<ActivityLogType>, (string, string)[]>(r =>
            r.Table.Where(t => t.Enabled || t.SystemKeyword == ActivityLogTypeCustom.Submit).AsEnumerable().Select(t => ("enabled", t.Id.ToString())).ToArray());
        Assert.Equal(HttpStatusCode.Redirect, (await Host.SubmitAsync(admin, "/Admin/ActivityLog/List", "/Admin/ActivityLog/Types", ticked)).StatusCode);
        await SendFromProductPageAsync(browser, f);
        Assert.Equal(count + 1, Logged());
    }

    [Fact]
    public Task WithoutEmailAccountNothingIsQueuedAndSubmissionIsStored() => OnOwnHostAsync(host, new Host(), async h =>
    {
        var f = await FormAsync(h);
        // With every e-mail account removed nothing can be queued, yet the submission must still
        // be stored and return a positive id.
        await h.UseAsync<IRepository<EmailAccount>, bool>(async r => { await r.DeleteAsync(r.Table.ToList()); return true; });
        Assert.True(await SendFromProductPageAsync(await h.SignInAsync("steve@example.com"), f) > 0);
        Assert.Single(Submissions(h, f.Id));
        Assert.Empty(Emails(h));
    });
}
