/*
 * Exercises install, uninstall and update of the plug-in through the admin Plugins page, and
 * checks both the database changes and the widget hooks. LoggedHost adds a logger provider that
 * keeps every formatted log line, so tests can count the CREATE TABLE, CREATE INDEX and DROP TABLE
 * statements the migrations log. PluginsAsync clears that log before each action. State sums up
 * everything install adds besides tables, and Count, EditAsync and Resource read or change single
 * repository rows. All tests share one fixture, so each test that uninstalls installs again before
 * it ends.
 */
using System.Net;
using System.Text.RegularExpressions;
using MelveVo.Plugin.Misc.CustomForms;
using MelveVo.Plugin.Misc.CustomForms.Domain;
using MelveVo.Plugin.Misc.CustomForms.Services;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Seo;
using Nop.Data;
using Nop.Web;

namespace CustomForms.Tests;

/// <summary>The host with its log kept, to see the schema migrations it runs.</summary>
public class LoggedHost : Host
{
    /// <summary>
    /// Request threads write to this list while tests read it, so every access locks the list
    /// itself.
    /// </summary>
    public readonly List<string> Log = [];
    protected override void ConfigureWebHost(IWebHostBuilder builder) => builder.ConfigureLogging(l => l.AddProvider(new Sink(Log)));

    /// <summary>
    /// One object serves as both provider and logger, so every category writes to the same list.
    /// Scopes are ignored and every level is enabled.
    /// </summary>
    class Sink(List<string> log) : ILoggerProvider, ILogger
    {
        public ILogger CreateLogger(string category) => this;
        public IDisposable BeginScope<T>(T state) => null;
        public bool IsEnabled(LogLevel level) => true;
        /// <summary>
        /// The message is formatted at once and only its text is kept. The lock is the same one the
        /// tests take.
        /// </summary>
        public void Log<T>(LogLevel level, EventId id, T state, Exception e, Func<T, Exception, string> format) { lock (log) log.Add(format(state, e)); }
        public void Dispose() { }
    }
}

public class PluginLifecycleTests(LoggedHost host) : IClassFixture<LoggedHost>
{
    async Task PluginsAsync(string act)
    {
        // Cleared so that Logged counts only the statements from this one action.
        lock (host.Log) host.Log.Clear();
        // The act field names the operation, and a redirect is the only reply accepted.
        var response = await Host.SubmitAsync(await host.SignInAsync(), "/Admin/Plugins", null, ("act", act));
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
    }

    /// <summary>
    /// Lines are counted by prefix, so a statement is counted only when it starts the log message.
    /// </summary>
    int Logged(string sql) { lock (host.Log) return host.Log.Count(line => line.StartsWith(sql)); }

    /// <summary>
    /// The predicate is a Func rather than an expression, so Count runs in memory over the whole
    /// table.
    /// </summary>
    int Count<T>(Func<T, bool> which) where T : BaseEntity => host.Use<IRepository<T>, int>(rows => rows.Table.Count(which));

    /// <summary>
    /// With no change, the first matching row is deleted; otherwise it is changed and then updated.
    /// First throws when nothing matches.
    /// </summary>
    Task EditAsync<T>(Func<T, bool> which, Action<T> change = null) where T : BaseEntity => host.UseAsync<IRepository<T>, T>(async rows =>
    {
        var row = rows.Table.First(which);
        if (change == null) await rows.DeleteAsync(row); else { change(row); await rows.UpdateAsync(row); }
        return row;
    });

    /// <summary>
    /// Returns null when no resource has that name, which is how a missing string shows up in the
    /// tests.
    /// </summary>
    string Resource(string name) => host.Use<IRepository<LocaleStringResource>, string>(rows => rows.Table.FirstOrDefault(r => r.ResourceName == name)?.ResourceValue);

    // the keys of the plug-in's strings data file
    HashSet<string> Names => File.ReadLines(Path.Combine(host.Services.GetRequiredService<PluginHost>().Folder, "Localization", "en.txt"))
        .Where(line => line.Contains('=')).Select(line => line.Split('=')[0].Trim()).ToHashSet();

    // what install puts in the host besides the tables: settings, active widget, templates, activity types, strings, permission
    (bool, bool, int, int, int, int) State()
    {
        // Read once here, because Names reads the file again on every use.
        var names = Names;
        // The tuple is (settings exist, widget active, template count, activity type count, string
        // count, permission count). After install it should read true, true, 2, 15, one per line
        // of the strings file, and 1.
        return (Count<Setting>(s => s.Name.StartsWith("customformssettings.")) > 0,
            host.Use<WidgetSettings, bool>(w => w.ActiveWidgetSystemNames.Contains(CustomFormsDefaults.SystemName)),
            Count<MessageTemplate>(t => MessageTemplateCustom.SystemNames.Contains(t.Name)),
            Count<ActivityLogType>(t => t.SystemKeyword.StartsWith(CustomFormsDefaults.SystemName + ".")),
            Count<LocaleStringResource>(r => names.Contains(r.ResourceName)),
            Count<PermissionRecord>(p => p.SystemName == CustomFormsDefaults.PermissionSystemName));
    }

    [Fact]
    public async Task UninstallDropsTheTablesAndRemovesWhatInstallAdded()
    {
        // Sample data gives uninstall a form to remove. Two downloads are added, one carrying the
        // pending-upload marker and one not, plus a slug under the form's entity name.
        await Host.SubmitAsync(await host.SignInAsync(), "/admin/custom-form/settings", "/Admin/CustomFormSettings/CreateSampleData");
        await host.UseAsync<IServiceProvider, bool>(async services =>
        {
            await services.GetRequiredService<IRepository<Download>>().InsertAsync([new() { DownloadUrl = CustomFormsDefaults.GetPendingUploadMarker(1) }, new() { DownloadUrl = "host" }]);
            await services.GetRequiredService<IRepository<UrlRecord>>().InsertAsync(new UrlRecord { EntityName = nameof(CustomForm), Slug = "sample" });
            return true;
        });
        await PluginsAsync("uninstall");
        // Uninstall must drop the six plug-in tables.
        Assert.Equal(6, Logged("DROP TABLE \"MelveVo_"));
        // Forms and their slugs must be gone and the marked download removed. The unmarked
        // download must stay, so uninstall removes only downloads it marked.
        Assert.Equal((0, 0, 1), (Count<CustomForm>(_ => true) + Count<UrlRecord>(u => u.EntityName == nameof(CustomForm)),
            Count<Download>(d => d.DownloadUrl == CustomFormsDefaults.GetPendingUploadMarker(1)), Count<Download>(d => d.DownloadUrl == "host")));
        Assert.Equal((false, false, 0, 0, 0, 0), State());
        // Installed again so that later tests in the shared fixture have the plug-in back.
        await PluginsAsync("install");
    }

    [Fact]
    public async Task InstallCreatesTablesSettingsWidgetTemplatesActivityTypesAndStrings()
    {
        await PluginsAsync("uninstall");
        await PluginsAsync("install");
        // Install creates six tables and four indexes.
        Assert.Equal((6, 4), (Logged("CREATE TABLE \"MelveVo_"), Logged("CREATE INDEX")));
        Assert.Equal((true, true, 2, 15, Names.Count, 1), State());
        // Defaults written by install: enabled, picture size 120, 5 submissions and 10 uploads per
        // IP per hour, and settings version 100.
        Assert.Equal((true, 120, 5, 10, 100), host.Use<CustomFormsSettings, (bool, int, int, int, int)>(s =>
            (s.Enabled, s.ImageSquaresPictureSize, s.MaxSubmissionsPerIpPerHour, s.MaxUploadsPerIpPerHour, s.Version)));
    }

    [Fact]
    public async Task UpdateAddsWhatIsMissingAndKeepsChangedStrings()
    {
        // One string is deleted and another changed, to see that update restores missing defaults
        // without overwriting edits. An activity type and a message template are deleted too, and
        // both must come back.
        const string missing = "Admin.MelveVo.Plugin.Misc.CustomForms.Settings.Enabled", changed = "MelveVo.Plugin.Misc.CustomForms.Updated";
        await EditAsync<LocaleStringResource>(r => r.ResourceName == missing);
        await EditAsync<LocaleStringResource>(r => r.ResourceName == changed, r => r.ResourceValue = "Mine");
        await EditAsync<ActivityLogType>(t => t.SystemKeyword == ActivityLogTypeCustom.Submit);
        await EditAsync<MessageTemplate>(t => t.Name == MessageTemplateCustom.SystemNameCustomer);
        await PluginsAsync("update");
        Assert.Equal(("Enabled", "Mine"), (Resource(missing), Resource(changed)));
        Assert.Equal((true, true, 2, 15, Names.Count, 1), State());
    }

    [Fact]
    public async Task ConfigureLinkOpensTheSettingsPage()
    {
        var admin = await host.SignInAsync();
        // The link just before the Configure text on the plugins list is followed. The page it
        // opens must post to the settings Configure action.
        var url = Regex.Match(await admin.GetStringAsync("/Admin/Plugins"), "href=\"([^\"]+)\">Configure").Groups[1].Value;
        Assert.Contains("action=\"/Admin/CustomFormSettings/Configure\"", await admin.GetStringAsync(url));
    }

    [Fact]
    public async Task PlacementZoneBecomesAWidgetZoneWithoutRestart()
    {
        const string Zone = "test_zone";
        // as the host asks the active widget plug-in within a request
        Task<IList<string>> ZonesAsync() => host.UseAsync<IServiceProvider, IList<string>>(async services =>
        {
            // The widget is resolved inside a request, so a fake HttpContext carrying this scope's
            // services is set first.
            services.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext { RequestServices = services };
            // Zones are read from the active widget on every call, so a change made through the
            // service must show up without restarting the host.
            return await (await services.GetRequiredService<PluginHost>().ActiveWidgetAsync(services)).GetWidgetZonesAsync();
        });
        Task ChangeAsync(Func<ICustomFormService, Task> change) => host.UseAsync<ICustomFormService, bool>(async s => { await change(s); return true; });

        Assert.DoesNotContain(Zone, await ZonesAsync());
        var form = new CustomForm { Name = "Zoned", Published = true };
        var placement = new CustomFormPlacement { WidgetZone = Zone, Published = true };
        // The placement needs the form id, which exists only after the form insert, so both
        // inserts run in that order in one scope.
        await ChangeAsync(async s => { await s.InsertFormAsync(form); placement.CustomFormId = form.Id; await s.InsertPlacementAsync(placement); });
        Assert.Contains(Zone, await ZonesAsync());
        await ChangeAsync(s => s.DeletePlacementAsync(placement));
        Assert.DoesNotContain(Zone, await ZonesAsync());
    }

    [Fact]
    public async Task FieldsAreCachedPerFormAndRefreshedOnChange()
    {
        await host.UseAsync<ICustomFormService, bool>(async s =>
        {
            CustomForm a = new() { Name = "A" }, b = new() { Name = "B" };
            await s.InsertFormAsync(a);
            await s.InsertFormAsync(b);
            await s.InsertFieldAsync(new CustomFormField { CustomFormId = a.Id, Name = "a1" });
            Assert.Equal("a1", Assert.Single(await s.GetFieldsByFormIdAsync(a.Id)).Name);
            // Reading b while it has no fields could leave an empty cached entry. The read after
            // inserting b1 shows the insert dropped that entry, and that a's entry was never
            // shared with b.
            Assert.Empty(await s.GetFieldsByFormIdAsync(b.Id));
            await s.InsertFieldAsync(new CustomFormField { CustomFormId = b.Id, Name = "b1" });
            Assert.Equal("b1", Assert.Single(await s.GetFieldsByFormIdAsync(b.Id)).Name);
            return true;
        });
    }
}
