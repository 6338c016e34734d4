/*
 * Drives the admin handling of stored form submissions over HTTP. AddAsync writes a submission
 * straight through ICustomFormService, so each test starts from a known row. The tests then act as
 * a signed-in admin or customer against the list, edit and delete actions. ListAsync posts the
 * grid's search fields and keeps only the ids from the JSON data array, so filter tests can
 * compare both membership and order. All tests share one Host fixture and its database, so each
 * test uses its own form numbers and e-mail addresses and looks only at the rows it created.
 */
using System.Net;
using System.Text.Json;
using MelveVo.Plugin.Misc.CustomForms;
using MelveVo.Plugin.Misc.CustomForms.Domain;
using MelveVo.Plugin.Misc.CustomForms.Infrastructure;
using MelveVo.Plugin.Misc.CustomForms.Services;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Security;
using Nop.Data;

namespace CustomForms.Tests;

/// <summary>Issue 8: the admin lists, searches, opens, edits and deletes submissions.</summary>
public class AdminSubmissionsTests(Host host) : IClassFixture<Host>
{
    /// <summary>
    /// A is the controller's route prefix, and action URLs are built by appending an action name,
    /// plus an id for Edit and Delete. ListPage is the menu route the grid is opened from.
    /// </summary>
    const string ListPage = "/admin/custom-form-submission/list", A = "/Admin/CustomFormSubmissionAdmin/";

    /// <summary>Stores a submission as the storefront would; returns its number.</summary>
    static Task<int> AddAsync(Host h, int form, int status, string email, int daysAgo, int store = 1) => h.UseAsync<ICustomFormService, int>(async s =>
    {
        // StoreId defaults to 1. CreatedOnUtc is moved back by daysAgo so date searches have rows
        // on known days: daysAgo 20 falls before a start date 12 days back, while 10 falls inside
        // it.
        var submission = new CustomFormSubmission { CustomFormId = form, FormName = $"Form {form}", StatusId = status, CustomerEmail = email, StoreId = store,
            CreatedOnUtc = DateTime.UtcNow.AddDays(-daysAgo) };
        await s.InsertSubmissionAsync(submission);
        // The id is read after the insert, so this relies on the service filling in the key of the
        // entity it was given.
        return submission.Id;
    });

    /// <summary>The numbers the list grid shows for this search.</summary>
    static async Task<int[]> ListAsync(HttpClient admin, params (string, string)[] search) =>
        JsonDocument.Parse(await (await Host.SubmitAsync(admin, ListPage, A + "List", [("Length", "100"), .. search])).Content.ReadAsStringAsync())
            .RootElement.GetProperty("data").EnumerateArray().Select(e => e.GetProperty("id").GetInt32()).ToArray();

    /// <summary>
    /// Returns the redirect target exactly as sent, so relative paths compare equal to URLs built
    /// from A. A response without a Location header throws here.
    /// </summary>
    static string Location(HttpResponseMessage response) => response.Headers.Location.OriginalString;

    [Fact]
    public async Task GoToNumberOpensTheSubmissionOrWarnsAndStays()
    {
        var id = await AddAsync(host, 83, 10, "go@list.test", 0);
        var admin = await host.SignInAsync();
        // Posting the go-to button field together with the number selects the jump rather than a
        // grid read. An existing id redirects to its edit page.
        var found = await Host.SubmitAsync(admin, ListPage, A + "List", ("GoDirectlyToNumber", $"{id}"), ("go-to-submission-by-number", ""));
        Assert.Equal($"{A}Edit/{id}", Location(found));
        Assert.Contains($"<h1>#{id} Form 83</h1>", await admin.GetStringAsync(Location(found)));
        // 99999 is an id no test creates. The action then redirects back to the list and leaves a
        // warning notification for the next page view.
        var missing = await Host.SubmitAsync(admin, ListPage, A + "List", ("GoDirectlyToNumber", "99999"), ("go-to-submission-by-number", ""));
        Assert.Equal(A + "List", Location(missing));
        Assert.Contains("notification Warning", await admin.GetStringAsync(Location(missing)));
    }

    [Fact]
    public async Task EditSavesStatusAndNoteWithContinueThenSave()
    {
        var id = await AddAsync(host, 84, 10, "edit@list.test", 0);
        var admin = await host.SignInAsync();
        var page = $"{A}Edit/{id}";
        // save-continue keeps the admin on the edit page. On reload, status 20 must be the
        // selected option and the note must be in the textarea, which proves both were written.
        var response = await Host.SubmitAsync(admin, page, A + "Edit", ("Id", $"{id}"), ("StatusId", "20"), ("AdminNote", "Called back"), ("save-continue", ""));
        Assert.Equal(page, Location(response));
        var html = await admin.GetStringAsync(page);
        Assert.Contains("<option selected=\"selected\" value=\"20\">", html);
        Assert.Contains("Called back</textarea>", html);

        // The second post uses save, which returns to the list instead.
        response = await Host.SubmitAsync(admin, page, A + "Edit", ("Id", $"{id}"), ("StatusId", "30"), ("AdminNote", "Done"), ("save", ""));
        Assert.Equal(A + "List", Location(response));
        var saved = await host.UseAsync<ICustomFormService, CustomFormSubmission>(s => s.GetSubmissionByIdAsync(id));
        // StatusId 30 reads back as CustomFormSubmissionStatus.Completed, so this also checks how
        // the number maps to the enum.
        Assert.Equal((CustomFormSubmissionStatus.Completed, "Done"), (saved.Status, saved.AdminNote));
        // The edit must be in the activity log, with a comment that names the entity and its id.
        await Host.LoggedAsync(admin, ActivityLogTypeCustom.EditSubmission, $"CustomFormSubmission {id}");
    }

    [Fact]
    public async Task DeleteRemovesTheSubmission()
    {
        var id = await AddAsync(host, 85, 10, "delete@list.test", 0);
        var admin = await host.SignInAsync();
        // Delete is posted from the edit page and redirects to the list. The row must then be gone
        // from the service, not merely hidden from the grid.
        Assert.Equal(A + "List", Location(await Host.SubmitAsync(admin, $"{A}Edit/{id}", $"{A}Delete/{id}")));
        Assert.Null(await host.UseAsync<ICustomFormService, CustomFormSubmission>(s => s.GetSubmissionByIdAsync(id)));
        await Host.LoggedAsync(admin, ActivityLogTypeCustom.DeleteSubmission, $"CustomFormSubmission {id}");
    }

    [Fact]
    public async Task RegisteredCustomerNeedsThePluginPermission()
    {
        var id = await AddAsync(host, 86, 10, "perm@list.test", 0);
        // A registered customer without admin rights gets 403 on the list and on an edit page
        // alike.
        var steve = await host.SignInAsync("steve@example.com");
        Assert.Equal(HttpStatusCode.Forbidden, (await steve.GetAsync(ListPage)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await steve.GetAsync($"{A}Edit/{id}")).StatusCode);

        //any one of the listed permissions lets the customer in: the plug-in's own one, granted to the registered role
        var permission = host.Use<IRepository<PermissionRecord>, int>(r => r.Table.First(p => p.SystemName == CustomFormsPermissionConfigManager.MANAGE_SUBMISSIONS).Id);
        var role = host.Use<IRepository<CustomerRole>, int>(r => r.Table.First(c => c.SystemName == NopCustomerDefaults.RegisteredRoleName).Id);
        await host.UseAsync<IRepository<PermissionRecordCustomerRoleMapping>, bool>(async m =>
        {
            // The mapping grants the submissions permission to every registered customer in the
            // shared database. Later tests on this fixture therefore see the customer with that
            // right.
            await m.InsertAsync(new PermissionRecordCustomerRoleMapping { PermissionRecordId = permission, CustomerRoleId = role });
            return true;
        });
        Assert.Equal(HttpStatusCode.OK, (await steve.GetAsync($"{A}Edit/{id}")).StatusCode);
        // The forms list stays forbidden, so this permission does not open the form editor.
        Assert.Equal(HttpStatusCode.Forbidden, (await steve.GetAsync("/admin/custom-form/list")).StatusCode);
    }

    [Fact]
    public async Task EachSearchFilterNarrowsTheList()
    {
        var admin = await host.SignInAsync();
        // Three rows: a is form 91, status 10, store 1, 20 days old; b is form 91, status 20, 10
        // days old; c is form 92, status 10, store 2, created today. The two t3 mail domains
        // separate them for the e-mail substring search.
        int a = await AddAsync(host, 91, 10, "ann@t3shop.test", 20), b = await AddAsync(host, 91, 20, "bob@t3mail.test", 10),
            c = await AddAsync(host, 92, 10, "cy@t3mail.test", 0, store: 2);
        // Dates are local yyyy-MM-dd strings, in the form the search box sends them.
        static string Day(int days) => DateTime.Now.AddDays(days).ToString("yyyy-MM-dd");
        // Only a, b and c are kept from the grid, in the grid's own order, so rows from other
        // tests don't matter. The expected arrays show newest first.
        async Task Shows(int[] expected, params (string, string)[] search) =>
            Assert.Equal(expected, (await ListAsync(admin, search)).Where(new[] { a, b, c }.Contains));

        await Shows([b, a], ("SearchFormId", "91"));
        await Shows([b], ("SearchStatusIds", "20"));
        // Repeated SearchStatusIds values are combined with OR. None of the three rows has status
        // 40, so the result is the status-10 pair c and a.
        await Shows([c, a], ("SearchStatusIds", "10"), ("SearchStatusIds", "40"));
        // Status 0 acts as no status filter and returns all three.
        await Shows([c, b, a], ("SearchStatusIds", "0"));
        await Shows([c, b], ("SearchCustomerEmail", "@t3mail."));
        // The range from 12 to 5 days back holds only b, at 10 days. a, at 20 days, is before it
        // and c, at 0 days, after it. Moving the end to today adds c.
        await Shows([b], ("SearchStartDate", Day(-12)), ("SearchEndDate", Day(-5)));
        await Shows([c, b], ("SearchStartDate", Day(-12)), ("SearchEndDate", Day(0)));
        await Shows([c], ("SearchStoreId", "2"));
        // Store 1 is AddAsync's default, so a and b match it and c, in store 2, does not.
        await Shows([b, a], ("SearchStoreId", "1"));
    }
}
