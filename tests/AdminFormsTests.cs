/*
 * Builds forms, fields, field values and placements through the admin CustomForm pages, posting
 * what a browser would via Host.SubmitAsync. It then checks the stored rows through the services,
 * the ids the admin grids return as JSON, and the activity log entries Host.LoggedAsync looks for.
 * The helpers stack: FieldAsync and ValuesAsync call PostAsync, which insists on a redirect and
 * reads the new id from it, and GridAsync pulls the id of every row out of a grid's data array.
 * Each test uses its own slug because the tests in the class share one Host.
 */
using System.Net;
using System.Text.Json;
using MelveVo.Plugin.Misc.CustomForms;
using MelveVo.Plugin.Misc.CustomForms.Domain;
using MelveVo.Plugin.Misc.CustomForms.Services;
using Nop.Services.Stores;
using Nop.Web.Framework.Infrastructure;

namespace CustomForms.Tests;

/// <summary>Issue 7: the admin builds forms, fields, field values and placements through its CustomForm pages.</summary>
public class AdminFormsTests(Host host) : IClassFixture<Host>
{
    const string A = "/Admin/CustomForm/";

    /// <summary>Posts a page's form; returns the id at the end of the redirect (0 for the list).</summary>
    static async Task<int> PostAsync(HttpClient admin, string page, string action, params (string, string)[] fields)
    {
        var response = await Host.SubmitAsync(admin, A + page, action == null ? null : A + action, fields);
        // Every successful admin save here ends in a redirect, so a redisplayed page with errors
        // fails this assertion.
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        // The id is the last path segment of the redirect: /Admin/CustomForm/FieldEdit/12 gives
        // 12, while a redirect to /Admin/CustomForm/List ends in List, fails to parse and gives 0.
        return int.TryParse(response.Headers.Location.OriginalString.Split('/')[^1], out var id) ? id : 0;
    }

    /// <summary>The ids a grid of the admin pages lists.</summary>
    static async Task<int[]> GridAsync(HttpClient admin, string page, string action, params (string, string)[] search) =>
        JsonDocument.Parse(await (await Host.SubmitAsync(admin, A + page, A + action, search)).Content.ReadAsStringAsync())
            .RootElement.GetProperty("data").EnumerateArray().Select(e => e.GetProperty("id").GetInt32()).ToArray();

    /// <summary>
    /// save-continue makes the create page redirect to the new field's edit page, which is where
    /// PostAsync finds the id.
    /// </summary>
    static Task<int> FieldAsync(HttpClient admin, int form, string name, CustomFormFieldControlType type) =>
        PostAsync(admin, $"FieldCreate?formId={form}", null, ("CustomFormId", $"{form}"), ("Name", name), ("ControlTypeId", $"{(int)type}"), ("save-continue", ""));

    static async Task<int[]> ValuesAsync(HttpClient admin, int field, params string[] names)
    {
        foreach (var name in names)
            await PostAsync(admin, $"FieldValueCreate?fieldId={field}", null, ("CustomFormFieldId", $"{field}"), ("Name", name));
        // Returns every value id the field's grid lists, not only the names just added, in the
        // grid's order.
        return await GridAsync(admin, $"FieldEdit/{field}", "FieldValueList", ("CustomFormFieldId", $"{field}"));
    }

    [Fact]
    public async Task CreateFormRefusesMissingNameThenStoresSlugTitlesAndStore()
    {
        var admin = await host.SignInAsync();
        // Counts forms through the service rather than a grid, so the test can show that the
        // refused post stores nothing.
        Task<int> Count() => host.UseAsync<ICustomFormService, int>(async s => (await s.GetAllFormsAsync(true)).Count);
        var before = await Count();
        // Without Name the page comes back with a validation message instead of a redirect, so
        // SubmitAsync is used directly rather than PostAsync.
        var refused = await Host.SubmitAsync(admin, A + "Create", null, ("PageTitle", "Quote"), ("SendButtonCaption", "Send"), ("save", ""));
        Assert.Contains("Name is required", await refused.Content.ReadAsStringAsync());
        Assert.Equal(before, await Count());

        var id = await PostAsync(admin, "Create", null, ("Name", "Quote"), ("PageTitle", "Quote"), ("SendButtonCaption", "Send"), ("SeName", "quote-request"),
            ("Published", "true"), ("Locales[0].LanguageId", "1"), ("Locales[0].PageTitle", "Demande de devis"), ("SelectedStoreIds", "1"), ("save-continue", ""));
        // An anonymous visitor sees the language 1 page title at the SeName slug, which shows that
        // both the slug and the locale were saved.
        Assert.Contains("Demande de devis", await host.Browser().GetStringAsync("/quote-request"));
        var form = await host.UseAsync<ICustomFormService, CustomForm>(s => s.GetFormByIdAsync(id));
        // The store mapping must hold exactly store 1 from SelectedStoreIds.
        Assert.Equal(new[] { 1 }, await host.UseAsync<IStoreMappingService, int[]>(s => s.GetStoresIdsWithAccessAsync(form)));
        await Host.LoggedAsync(admin, ActivityLogTypeCustom.AddForm, $"CustomForm {id}");
    }

    [Fact]
    public async Task FieldWithValuesAndConditionIsStored()
    {
        var admin = await host.SignInAsync();
        var form = await Host.CreateFormAsync(admin, "cond-form");
        var topic = await FieldAsync(admin, form, "Topic", CustomFormFieldControlType.DropdownList);
        var values = await ValuesAsync(admin, topic, "Sales", "Support", "Other");
        Assert.Equal(3, values.Length);
        var details = await FieldAsync(admin, form, "Details", CustomFormFieldControlType.TextBox);
        // Enables a condition on Details whose controlling field is Topic, with the second listed
        // Topic value selected.
        await PostAsync(admin, $"FieldEdit/{details}", "FieldEdit", ("Id", $"{details}"), ("CustomFormId", $"{form}"), ("Name", "Details"), ("ControlTypeId", "4"),
            ("ConditionModel.EnableCondition", "true"), ("ConditionModel.SelectedFieldId", $"{topic}"), ("ConditionModel.ConditionFields[0].Id", $"{topic}"),
            ("ConditionModel.ConditionFields[0].SelectedValueId", $"{values[1]}"), ("save", ""));
        var condition = (await host.UseAsync<ICustomFormService, CustomFormField>(s => s.GetFieldByIdAsync(details))).ConditionAttributeXml;
        // The stored XML must name Topic in an ID attribute and hold that second value's id in a
        // later Value element.
        Assert.Matches($"ID=\"{topic}\".*<Value>{values[1]}</Value>", condition);
        // The field grid must list both fields in the order they were created.
        Assert.Equal(new[] { topic, details }, await GridAsync(admin, $"Edit/{form}", "FieldList", ("CustomFormId", $"{form}")));
        await Host.LoggedAsync(admin, ActivityLogTypeCustom.AddFieldValue, $"CustomFormFieldValue {values[2]}");
        await Host.LoggedAsync(admin, ActivityLogTypeCustom.EditField, $"CustomFormField {details}");
    }

    [Fact]
    public async Task PlacementWithItemsIsStoredAndListedOnTheForm()
    {
        var admin = await host.SignInAsync();
        var form = await Host.CreateFormAsync(admin, "placed-form");
        var placement = await PostAsync(admin, $"PlacementCreate?formId={form}", null, ("CustomFormId", $"{form}"), ("WidgetZone", "category_details_top"),
            ("Published", "true"), ("ApplyToCategoryPages", "true"), ("save-continue", ""));
        foreach (var (type, entity) in new[] { (CustomFormPlacementItemType.Category, 1), (CustomFormPlacementItemType.Product, 1) }) // seed: category 1 is /computers
            await PostAsync(admin, $"PlacementEdit/{placement}", "PlacementItemAdd", ("placementId", $"{placement}"), ("entityTypeId", $"{(int)type}"), ("entityId", $"{entity}"));

        Assert.Equal(2, (await host.UseAsync<ICustomFormService, IList<CustomFormPlacementItem>>(s => s.GetPlacementItemsAsync(placement))).Count);
        Assert.Equal(new[] { placement }, await GridAsync(admin, $"Edit/{form}", "PlacementList", ("CustomFormId", $"{form}")));
        // The form's edit page summarises its placements by widget zone.
        Assert.Contains("In widget zones: category_details_top", await admin.GetStringAsync($"{A}Edit/{form}"));
        await PostAsync(admin, $"PlacementEdit/{placement}", null, ("Id", $"{placement}"), ("CustomFormId", $"{form}"), // a zone the list offers is supported
            ("WidgetZone", PublicWidgetZones.LeftSideColumnAfterCategoryNavigation), ("Published", "true"), ("save-continue", ""));
        // After the edit, the summary shows the new zone instead.
        Assert.Contains($"In widget zones: {PublicWidgetZones.LeftSideColumnAfterCategoryNavigation}", await admin.GetStringAsync($"{A}Edit/{form}"));
        await Host.LoggedAsync(admin, ActivityLogTypeCustom.AddPlacement, $"CustomFormPlacement {placement}");
    }

    [Fact]
    public async Task DeletingValueFieldPlacementAndFormRemovesTheirChildren()
    {
        var admin = await host.SignInAsync();
        var form = await Host.CreateFormAsync(admin, "gone-form", ("Published", "true"));
        var topic = await FieldAsync(admin, form, "Topic", CustomFormFieldControlType.DropdownList);
        var values = await ValuesAsync(admin, topic, "Sales", "Support");
        var note = await FieldAsync(admin, form, "Note", CustomFormFieldControlType.TextBox);
        var placement = await PostAsync(admin, $"PlacementCreate?formId={form}", null, ("CustomFormId", $"{form}"), ("WidgetZone", "homepage_top"),
            ("ShowOnHomePage", "true"), ("save-continue", ""));
        await PostAsync(admin, $"PlacementEdit/{placement}", "PlacementItemAdd", ("placementId", $"{placement}"), ("entityTypeId", "2"), ("entityId", "1"));
        Task<T> Use<T>(Func<ICustomFormService, Task<T>> read) => host.UseAsync(read);

        // Each delete is posted from the entity's edit page to its delete action, and each grid
        // check after it shows that only the deleted row went.
        await PostAsync(admin, $"FieldValueEdit/{values[0]}", $"FieldValueDelete/{values[0]}");
        Assert.Equal(new[] { values[1] }, await GridAsync(admin, $"FieldEdit/{topic}", "FieldValueList", ("CustomFormFieldId", $"{topic}")));
        await PostAsync(admin, $"FieldEdit/{note}", $"FieldDelete/{note}");
        Assert.Equal(new[] { topic }, await GridAsync(admin, $"Edit/{form}", "FieldList", ("CustomFormId", $"{form}")));
        await PostAsync(admin, $"PlacementEdit/{placement}", $"PlacementDelete/{placement}");
        // Deleting the placement removes its item rows as well as the placement.
        Assert.Empty(await Use(s => s.GetPlacementsByFormIdAsync(form)));
        Assert.Empty(await Use(s => s.GetPlacementItemsAsync(placement)));

        // Deleting the form takes its remaining field and that field's value with it, and its
        // storefront slug then answers 404.
        await PostAsync(admin, $"Edit/{form}", $"Delete/{form}");
        Assert.Null(await Use(s => s.GetFormByIdAsync(form)));
        Assert.Null(await Use(s => s.GetFieldByIdAsync(topic)));
        Assert.Null(await Use(s => s.GetFieldValueByIdAsync(values[1])));
        Assert.Equal(HttpStatusCode.NotFound, (await host.Browser().GetAsync("/gone-form")).StatusCode);
        // Every delete must leave an activity log entry naming the entity type and id, as in
        // CustomFormField 57.
        foreach (var (keyword, entity) in new[] { (ActivityLogTypeCustom.DeleteFieldValue, $"CustomFormFieldValue {values[0]}"), (ActivityLogTypeCustom.DeleteField, $"CustomFormField {note}"),
            (ActivityLogTypeCustom.DeletePlacement, $"CustomFormPlacement {placement}"), (ActivityLogTypeCustom.DeleteForm, $"CustomForm {form}") })
            await Host.LoggedAsync(admin, keyword, entity);
    }
}
