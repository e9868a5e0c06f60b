/*
 * End-to-end tests of the web admin that drive its real service registrations and Blazor
 * components against the TM server from the shared "TmServer" collection fixture. A single
 * WebApplicationFactory host is built lazily and shared by every test. Each test opens its own DI
 * scope, called a circuit, and signs in through that scope's IOikConnection. It then either calls
 * the connection's APIs directly or renders components with bUnit, whose missing services resolve
 * from the same scope. Dialog answers are given by subscribing to the scope's IEventBus and
 * filling in the dialog model. Tests that change server files, rights, passwords or settings put
 * the earlier value back afterwards, mostly in finally blocks.
 */
using System.Drawing;
using Bunit;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Native.Interfaces;
using Belbeno.Oik.Webadmin.Components;
using Belbeno.Oik.Webadmin.Components.LicenseProperties;
using Belbeno.Oik.Webadmin.Components.TmsMonitor;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Pages.Settings.CalcConfig;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Belbeno.Oik.Webadmin.Services;
using Belbeno.Oik.Webadmin.Utils;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Xunit;

namespace Belbeno.Oik.Tests;

/// <summary>
/// The web admin's jobs through the services and components its Program registers, against the TM server stand-in.
/// </summary>
[Collection("TmServer")]
public class WebadminTests(TmServerFixture server)
{
    /// <summary>The browser's side of a circuit: nothing stored in it.</summary>
    private sealed class NoBrowser : IJSRuntime
    {
        /// <summary>
        /// Every JavaScript call resolves at once to the default of the requested type, so code
        /// that reads a value from the browser gets null or zero instead of waiting for a
        /// connection.
        /// </summary>
        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object[] args) => ValueTask.FromResult<TValue>(default!);

        /// <summary>
        /// The overload with a cancellation token behaves the same way and ignores the token.
        /// </summary>
        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object[] args) =>
            ValueTask.FromResult<TValue>(default!);
    }

    /// <summary>The web admin as its Program builds it (the TM stand-in's port from TMSERVER_PORT), no browser.</summary>
    private sealed class WebadminHost : WebApplicationFactory<Belbeno.Oik.Webadmin.App>
    {
        /// <summary>
        /// Adds a scoped NoBrowser after the program's own registrations. With Microsoft DI the
        /// last registration wins for a single resolve, so every IJSRuntime taken from a circuit
        /// scope is this one.
        /// </summary>
        protected override void ConfigureWebHost(IWebHostBuilder builder) =>
            builder.ConfigureServices(services => services.AddScoped<IJSRuntime, NoBrowser>());
    }

    /// <summary>
    /// Static and lazy because xUnit makes a new class instance for each test. The host is built on
    /// first use and then reused by every test in this class, with each test getting its own scope
    /// from it.
    /// </summary>
    private static readonly Lazy<WebadminHost> Host = new(() => new WebadminHost());

    /// <summary>One user's circuit: the scoped services of the program.</summary>
    private static AsyncServiceScope Circuit() => Host.Value.Services.CreateAsyncScope();

    /// <summary>The browser's side of a circuit: its components render over the circuit's services.</summary>
    private static BunitContext Browser(AsyncServiceScope circuit)
    {
        // A new bUnit context is created for each call, so each test renders into its own browser
        // with no components left over from another test.
        var browser = new BunitContext();
        // Loose mode makes JS interop calls that no test has set up return defaults instead of
        // throwing, so components that call the browser still render.
        browser.JSInterop.Mode = JSRuntimeMode.Loose;
        // Any service not registered in bUnit resolves from the circuit's provider. Components
        // therefore share the same signed-in IOikConnection, event bus and auth provider that the
        // test already used.
        browser.Services.AddFallbackServiceProvider(circuit.ServiceProvider);
        return browser;
    }

    /// <summary>The security page's users list of a signed-in circuit, once it has read the users.</summary>
    private static async Task<IRenderedComponent<UsersList>> OpenUsers(AsyncServiceScope circuit, BunitContext browser)
    {
        // The cast relies on the program registering OikAuthenticationService as the
        // AuthenticationStateProvider. It throws InvalidCastException if another type is
        // registered.
        var auth = (OikAuthenticationService)circuit.ServiceProvider.GetRequiredService<AuthenticationStateProvider>();
        // The state is fetched before rendering, as in every test here that hands this provider to
        // a component as the "AuthService" cascading value.
        await auth.GetAuthenticationStateAsync();
        // The cascading value is matched by name, so the component must declare a cascading
        // parameter called "AuthService".
        var users = browser.Render<UsersList>(p => p.AddCascadingValue("AuthService", auth));
        // Waits until the tree's text contains "viewer", which shows the user list has been read
        // from the server. The wait fails after 10 seconds.
        users.WaitForAssertion(() => Assert.Contains("viewer", users.Find(".if-tree").TextContent), TimeSpan.FromSeconds(10));
        return users;
    }

    /// <summary>
    /// First throws while no element matching both the selector and the text exists yet.
    /// WaitForAssertion keeps retrying on that exception until the element appears and is clicked,
    /// or 10 seconds pass. The text match is a substring match, so the first element containing it
    /// is the one clicked.
    /// </summary>
    private static void Click(IRenderedComponent<UsersList> users, string selector, string text) =>
        users.WaitForAssertion(() => users.FindAll(selector).First(e => e.TextContent.Contains(text)).Click(), TimeSpan.FromSeconds(10));

    [Fact]
    public async Task SignIn_GivesTheUsersRoles_AndAWrongPasswordIsRefused()
    {
        await using var circuit = Circuit();
        var connection = circuit.ServiceProvider.GetRequiredService<IOikConnection>();
        var auth = circuit.ServiceProvider.GetRequiredService<AuthenticationStateProvider>();

        // A refused login returns -1 together with a non-empty error text rather than throwing.
        var (code, error) = await connection.DoLoginAsync("127.0.0.1", "operator", "wrong");
        Assert.Equal(-1, code);
        Assert.NotEmpty(error);
        // The refused attempt must leave the provider with an unauthenticated principal.
        Assert.False((await auth.GetAuthenticationStateAsync()).User.Identity!.IsAuthenticated);

        // The same tuple's first item is named ResultCode, and 0 means success.
        Assert.Equal(0, (await connection.DoLoginAsync("127.0.0.1", "operator", "op")).ResultCode);
        var user = (await auth.GetAuthenticationStateAsync()).User;
        Assert.Equal("operator", user.Identity!.Name);
        // Roles come from the signed-in user's rights. The operator has server access and config
        // reading.
        Assert.True(user.IsInRole("ServersAccess"));
        Assert.True(user.IsInRole("ReadConfig"));
        // the security and files pages are hidden from the operator
        Assert.False(user.IsInRole("EditSecurity"));
        Assert.False(user.IsInRole("DirectoryAccess"));

        // After logout the provider again reports an anonymous user, so the connection and the
        // provider share sign-in state within the scope.
        await connection.DoLogoutAsync();
        Assert.False((await auth.GetAuthenticationStateAsync()).User.Identity!.IsAuthenticated);
    }

    [Fact]
    public async Task Main_ShowsTheServersAndTheirUsers_AndNoLicence()
    {
        await using var circuit = Circuit();
        var connection = circuit.ServiceProvider.GetRequiredService<IOikConnection>();
        await connection.DoLoginAsync("127.0.0.1", "admin", "adm");

        // Compares the admin's whole access mask with 0xFF instead of checking single bits.
        Assert.Equal(0xFFu, connection.ComputerInfo.AccessMask);
        Assert.True(connection.MasterServiceIsRunning);
        // Assert.Single with a predicate also fails if two servers carry this comment, and it
        // returns the one that matched.
        var tms = Assert.Single(connection.TmServers, s => s.Comment == "(ТМ сервер)");
        Assert.Contains(tms.Users, u => u.Name == "admin");
        // The thread list is read from the config server API, which is separate from the cached
        // TmServers list.
        Assert.NotEmpty(await connection.CfsApi.GetTmServersThreads());
        // the licence stand-in refuses: no licence data, the reason instead
        Assert.Empty(connection.LicenseInfo.LicenseDataItems);
        // With no licence, the connection still fills LicenseInfo: no items and a non-empty Error.
        Assert.False(connection.LicenseInfo.Error.IsEmpty);
    }

    [Fact]
    public async Task Files_ServerBackupIsSavedAndRestored()
    {
        await using var circuit = Circuit();
        var connection = circuit.ServiceProvider.GetRequiredService<IOikConnection>();
        await connection.DoLoginAsync("127.0.0.1", "admin", "adm");
        // Backups of the TMS server land in BackupsPath, then the computer's software key ID, then
        // "TMS". That folder is searched for the new file.
        var folder = Path.Combine(OikConnection.BackupsPath, connection.ComputerInfo.SoftwareKeyID, "TMS");
        // A GUID in the name keeps parallel or repeated runs from sharing a temp file.
        var local = Path.Combine(Path.GetTempPath(), $"webadmin-files-{Guid.NewGuid():N}.cfg");
        await File.WriteAllTextAsync(local, "[]");
        try
        {
            // Item1 of the result is the success flag, and the file is placed in the TMS server's
            // folder so the backup has something to contain.
            Assert.True((await connection.CfsApi.PutFile(local, "TM_SERVER/TMS/files-test.cfg")).Item1);
            // Only starts the backup. The job is added to BackupRestoreJobs, and the next line
            // awaits it.
            connection.InitiateBackup("pcsrv", "TMS", false);
            await Task.WhenAll(connection.BackupRestoreJobs);
            // Takes the newest matching file by creation time, so older backups left in the folder
            // are skipped. First throws if none exists.
            var backup = new DirectoryInfo(folder).GetFiles("tms_TMS_*.pkf").OrderByDescending(f => f.CreationTime).First();
            Assert.Equal(BackupFileType.TmBackup, new BackupFilePresentation(backup.Name).Type);
            // Progress reads 100 once the awaited job has finished.
            Assert.Equal(100, connection.BackupRestoreProgress);

            // The file is deleted before restoring, so reading it back afterwards proves the
            // restore brought it back.
            Assert.True(await connection.CfsApi.DeleteFile("TM_SERVER/TMS/files-test.cfg"));
            connection.InitiateBackupRestoration("pcsrv", "TMS", backup.FullName);
            await Task.WhenAll(connection.BackupRestoreJobs);
            // GetFile overwrites the local temp file. Success alone is the check here.
            Assert.True((await connection.CfsApi.GetFile(local, "TM_SERVER/TMS/files-test.cfg")).Item1);
        }
        finally
        {
            // Deleted in finally so the temp file is removed even when an assertion fails.
            File.Delete(local);
        }
    }

    [Fact]
    public async Task CalcConfig_ScriptAddedAndSavedIsListedAfterReload()
    {
        await using var circuit = Circuit();
        var connection = circuit.ServiceProvider.GetRequiredService<IOikConnection>();
        await connection.DoLoginAsync("127.0.0.1", "admin", "adm");
        var auth = (OikAuthenticationService)circuit.ServiceProvider.GetRequiredService<AuthenticationStateProvider>();
        await auth.GetAuthenticationStateAsync();
        // A GUID in "N" format is 32 hex digits, and the slice keeps the first 16 characters. That
        // gives "script" plus 10 hex digits, unique per run and short.
        var name = $"script{Guid.NewGuid():N}"[..16];
        // the user's answer to the page's name prompt
        circuit.ServiceProvider.GetRequiredService<IEventBus>().Subscribe<PromptDialogModel>(m => { m.Value = name; m.IsConfirmed = true; });
        // Where the server's current calc.cfg is saved, so it can be written back in finally.
        var calcCfg = Path.Combine(Path.GetTempPath(), $"webadmin-{Guid.NewGuid():N}-calc.cfg");
        // Records whether calc.cfg existed at all. Cleanup either puts the saved copy back or
        // deletes the file the test created.
        var hadCfg = (await connection.CfsApi.GetFile(calcCfg, "TM_SERVER/TMS/calc.cfg")).Item1;
        await using var browser = Browser(circuit);
        // A local function, so each call renders a fresh CalcConfig for the "TMS" pipe that reads
        // the configuration again.
        IRenderedComponent<CalcConfig> Open() =>
            browser.Render<CalcConfig>(p => p.Add(c => c.PipeName, "TMS").AddCascadingValue("AuthService", auth));
        try
        {
            var page = Open();
            // The first row's button opens its context menu. The row only exists once the page has
            // loaded the config, hence the 10-second wait.
            page.WaitForAssertion(() => page.Find(".if-tree tbody tr button").Click(), TimeSpan.FromSeconds(10));
            // Single fails if the menu shows no item, or more than one item, with exactly this
            // text. Choosing it triggers the name prompt answered by the subscription above.
            page.WaitForAssertion(() => page.FindAll(".k-context-menu .k-link").Single(li => li.TextContent == L.CalcConfig__ContextMenu_AddScript).Click());
            page.WaitForAssertion(() => Assert.Contains(name, page.Find(".if-tree").TextContent));
            // The save button. It becomes disabled once nothing is left unsaved, which is what the
            // next wait checks.
            page.Find(".group > button").Click();
            page.WaitForAssertion(() => Assert.True(page.Find(".group > button").HasAttribute("disabled")), TimeSpan.FromSeconds(10));

            // A second, fresh render proves the script was written to the server, not just kept in
            // the first page's state.
            var reloaded = Open();
            reloaded.WaitForAssertion(() => Assert.Contains(name, reloaded.Find(".if-tree").TextContent), TimeSpan.FromSeconds(10));
        }
        finally
        {
            // Restores calc.cfg if it existed before, or deletes the one the test created.
            if (hadCfg) await connection.CfsApi.PutFile(calcCfg, "TM_SERVER/TMS/calc.cfg");
            else await connection.CfsApi.DeleteFile("TM_SERVER/TMS/calc.cfg");
            File.Delete(calcCfg);
        }
    }

    [Fact]
    public async Task Journals_ListTheRecordsTheTestCaused()
    {
        await using var circuit = Circuit();
        var connection = circuit.ServiceProvider.GetRequiredService<IOikConnection>();
        // A deliberately wrong password for viewer produces the security journal's refused-login
        // record checked below. The admin login after it is the one the rest of the test uses.
        await connection.DoLoginAsync("127.0.0.1", "viewer", "nope");
        await connection.DoLoginAsync("127.0.0.1", "admin", "adm");
        // Same slicing as the script names: "journal" plus 9 hex digits, used to pick this run's
        // records out of the journals.
        var mark = $"journal{Guid.NewGuid():N}"[..16];
        // Connects to the TM server directly with the mark as the third argument, then
        // disconnects. The master service journal is expected to show the mark with the user name.
        Belbeno.Oik.Tm.Helpers.Tms.Disconnect(server.Connect("viewer", "v", mark));
        var local = Path.Combine(Path.GetTempPath(), $"{mark}.cfg");
        await File.WriteAllTextAsync(local, "[]");
        // Writing a file through the config server is what produces the admin audit record
        // "Записан файл" with this path.
        await connection.CfsApi.PutFile(local, $"TM_SERVER/TMS/{mark}.cfg");
        await using var browser = Browser(circuit);
        try
        {
            // Waits until some table row contains the text. It is generic so the same check works
            // for both journal components.
            static void Lists<T>(IRenderedComponent<T> log, string text) where T : IComponent =>
                log.WaitForAssertion(() => Assert.Contains(log.FindAll("tr"), r => r.TextContent.Contains(text)), TimeSpan.FromSeconds(10));
            Lists(browser.Render<MasterServiceLog>(), $"Подключение {mark} (viewer)");
            // The same AuditLog component shows the admin or the security journal depending on
            // LogType.
            Lists(browser.Render<AuditLog>(p => p.Add(l => l.LogType, AuditLog.AuditTypes.Admin)), $"Записан файл TM_SERVER/TMS/{mark}.cfg");
            Lists(browser.Render<AuditLog>(p => p.Add(l => l.LogType, AuditLog.AuditTypes.Security)), "Отказ во входе пользователя viewer");
        }
        finally
        {
            // The uploaded marker file is removed from the server and from the temp folder even if
            // a check failed.
            await connection.CfsApi.DeleteFile($"TM_SERVER/TMS/{mark}.cfg");
            File.Delete(local);
        }
    }

    [Fact]
    public async Task Settings_MasterServiceTreeIsReadChangedAndSaved()
    {
        await using var circuit = Circuit();
        var connection = circuit.ServiceProvider.GetRequiredService<IOikConnection>();
        await connection.DoLoginAsync("127.0.0.1", "admin", "adm");

        // Converts the cached master service tree into the editable presentation the settings page
        // uses.
        var tree = connection.MS_Root.ToPresentation();
        // Exactly one child of type Tm is expected. Its properties are cast and edited in place in
        // the next statements.
        var tms = tree.Children!.Single(c => c.Type == MsNodeType.Tm);
        Assert.Equal("TMS", tms.Comment);
        ((MsTreeNodePropertyPresentation)tms.Properties).NoStart = true;
        // CreateTreeNode receives the root as parent, and Add appends the node, so it is the last
        // child. The cleanup later relies on that position.
        tree.Children!.Add(MsTreeNodePresentation.CreateTreeNode(MsNodeType.TmCalc, tree));
        // Saves the whole tree, converted back to the model form.
        await connection.CfsApi.SaveFullMSTree(tree.ToModel());
        // Only the config monitors are reloaded, which refreshes MS_Root. Computer and licence
        // info are left as they were.
        await connection.ReloadInfo(computer: false, reloadConfigMonitors: true, license: false);

        // The Tm node appears as "pcsrv" in the model, and the NoStart flag set through the
        // presentation has made the round trip.
        Assert.True(connection.MS_Root.Children.Single(c => c.ProgName == "pcsrv").Properties.NoStart);
        // The new calc node comes back as "tmcalc_pc" with the calc-specific property type.
        Assert.IsType<TmCalcNodeProperties>(connection.MS_Root.Children.Single(c => c.ProgName == "tmcalc_pc").Properties);

        ((MsTreeNodePropertyPresentation)tms.Properties).NoStart = false;
        // Removes the node added earlier, which is the last child, and the next save writes the
        // tree back with NoStart cleared.
        tree.Children!.RemoveAt(tree.Children.Count - 1);
        await connection.CfsApi.SaveFullMSTree(tree.ToModel());

        // a node's properties with a text the server sends as null: its rows are shown, that text empty
        var auth = (OikAuthenticationService)circuit.ServiceProvider.GetRequiredService<AuthenticationStateProvider>();
        await auth.GetAuthenticationStateAsync();
        await using var browser = Browser(circuit);
        // A node is built straight from JSON whose taskArguments is null. The null parent argument
        // makes it a detached node.
        var task = Belbeno.Oik.Tm.Api.MsTreeSerializer.ToNode(System.Text.Json.Nodes.JsonNode.Parse(
            "{\"prog\":\"_ext_pc\",\"properties\":{\"taskPath\":\"/opt/task\",\"taskArguments\":null}}")!.AsObject(), null!);
        // The grid receives the node's presentation properties and renders with the same
        // AuthService value as the pages.
        var grid = browser.Render<ModelPropertyGrid>(p => p.AddCascadingValue("AuthService", auth).Add(g => g.Model, task.ToPresentation().Properties));
        // Rendering must finish and show the non-null text, so a null text does not stop the grid.
        grid.WaitForAssertion(() => Assert.Contains("/opt/task", grid.Markup));
    }

    [Fact]
    public async Task Settings_TmServerConfigIsReadChangedAndSaved()
    {
        await using var circuit = Circuit();
        var connection = circuit.ServiceProvider.GetRequiredService<IOikConnection>();
        await connection.DoLoginAsync("127.0.0.1", "admin", "adm");

        // the TM server tab's schema: its tags, the server's properties among them
        var local = Path.Combine(Path.GetTempPath(), $"webadmin-{Guid.NewGuid():N}-tms_hlp.ini");
        // tms_hlp.ini is fetched from the server's base path into a unique temp file. Item1 is the
        // success flag.
        Assert.True((await connection.CfsApi.GetFile(local, Path.Combine(await connection.CfsApi.GetBasePath(), "tms_hlp.ini"))).Item1);
        // The using block disposes the INI reader before the temp file is deleted below.
        using (var schema = new IniManager(local))
        {
            // In the SERVER section, key "A" lists backtick-separated property names, and the TM
            // server tab reads its fields from there.
            Assert.Contains(schema.GetPrivateSection("SERVER"), p => p is { Key: "A", Value: "ServerName`ServerPort" });
        }
        File.Delete(local);

        // the tab's tree under its TM_SERVER root, a port changed and saved, then read back
        var root = new CfTreeNode("TM_SERVER", null);
        // Opening returns a handle that must be freed with FreeConfigurationTreeHandle. The second
        // tuple item is ignored.
        var (handle, _) = await connection.CfsApi.OpenConfigurationTree("TM_SERVER/TMS/tms.cfg");
        // The tree is read under the given root node, and exactly one server node is expected.
        var server = Assert.Single(await connection.CfsApi.GetCfTree(handle, root));
        // The handle is freed once the nodes are read. The nodes stay usable afterwards, since
        // they are changed and saved below.
        connection.CfsApi.FreeConfigurationTreeHandle(handle);
        // GetCfTree attaches the nodes it reads to the root passed in.
        Assert.Same(root, server.Parent);
        Assert.Equal("TMS", server.CfProperties["ServerName"]);
        // The original port is kept so it can be written back at the end.
        var port = server.CfProperties["ServerPort"];
        server.CfProperties["ServerPort"] = "17721";
        // A new tree handle is built from the changed node alone and saved to the same path.
        handle = connection.CfsApi.CreateConfigurationTree([server]);
        Assert.True((await connection.CfsApi.SaveConfigurationTree(handle, "TM_SERVER/TMS/tms.cfg")).Item1);
        connection.CfsApi.FreeConfigurationTreeHandle(handle);

        (handle, _) = await connection.CfsApi.OpenConfigurationTree("TM_SERVER/TMS/tms.cfg");
        // Reading the file again through a new handle shows the saved port, "17721".
        var saved = Assert.Single(await connection.CfsApi.GetCfTree(handle, root));
        Assert.Equal("17721", saved.CfProperties["ServerPort"]);
        // The port is put back through the reading handle and saved, and that handle is then
        // freed.
        saved.CfProperties["ServerPort"] = port;
        await connection.CfsApi.SaveConfigurationTree(handle, "TM_SERVER/TMS/tms.cfg");
        connection.CfsApi.FreeConfigurationTreeHandle(handle);
    }

    [Fact]
    public async Task Settings_ComplexSettingsAreWrittenToTheDatabaseAndReadBack()
    {
        await using var circuit = Circuit();
        var connection = circuit.ServiceProvider.GetRequiredService<IOikConnection>();
        var db = circuit.ServiceProvider.GetRequiredService<IDbService>();
        await connection.DoLoginAsync("127.0.0.1", "admin", "adm");

        // The settings are read for the "RBS" database, and one flag is flipped.
        var settings = await db.GetComplexSettings("RBS");
        var before = settings.IsSoundSuspensionDisabled;
        settings.IsSoundSuspensionDisabled = !before;
        await db.SetComplexSettings("RBS", settings);
        // A fresh read after the write must show the flipped value, so the write reached the
        // database.
        Assert.Equal(!before, (await db.GetComplexSettings("RBS")).IsSoundSuspensionDisabled);
        // Exists takes the text after SELECT, starting at FROM, plus an anonymous object that
        // supplies @Id.
        Assert.True(await db.Exists("RBS", "FROM oik_itembynumid WHERE id=@Id", new { Id = 100 }));

        settings.IsSoundSuspensionDisabled = before;
        // Writes the original flag back.
        await db.SetComplexSettings("RBS", settings);
    }

    [Fact]
    public async Task Security_RightsOnTheMasterServiceBecomeTheUsersRoles()
    {
        await using var admin = Circuit();
        var adminConnection = admin.ServiceProvider.GetRequiredService<IOikConnection>();
        await adminConnection.DoLoginAsync("127.0.0.1", "admin", "adm");
        // The access descriptor for "portcore" lists the masks that can be given on it.
        var descriptor = adminConnection.GetSecurityAccessDescriptors("portcore");
        // Single fails unless exactly one listed mask equals the EditSecurity bit.
        var editSecurity = descriptor.AccessMasks.Single(m => m.Mask == (uint)MS_AccessRights.EditSecurity);
        // Each mask carries descriptions keyed by language, and the Russian one must be filled.
        Assert.NotEmpty(editSecurity.Description["ru"]);

        // The descriptor's name prefix is the security object name used by the get and set calls.
        var objectName = descriptor.NamePrefix;
        // Accounts are named with a leading "*" in these calls. The current mask is kept for the
        // finally block.
        var old = await adminConnection.CfsApi.SecGetAccessMask("*viewer", objectName);
        // Gives viewer only ReadConfig and EditSecurity.
        await adminConnection.CfsApi.SecSetAccessMask("*viewer", objectName, (uint)(MS_AccessRights.ReadConfig | MS_AccessRights.EditSecurity));
        try
        {
            // A second scope is a separate circuit with its own connection, so viewer signs in
            // without touching the admin's session.
            await using var viewer = Circuit();
            var viewerConnection = viewer.ServiceProvider.GetRequiredService<IOikConnection>();
            await viewerConnection.DoLoginAsync("127.0.0.1", "viewer", "v");
            var user = (await viewer.ServiceProvider.GetRequiredService<AuthenticationStateProvider>().GetAuthenticationStateAsync()).User;
            // Roles are built from the master service mask at login. EditSecurity is in the new
            // mask, ServersAccess is not.
            Assert.True(user.IsInRole("EditSecurity"));
            Assert.False(user.IsInRole("ServersAccess"));
        }
        finally
        {
            // Viewer's earlier mask is restored whatever the outcome.
            await adminConnection.CfsApi.SecSetAccessMask("*viewer", objectName, old);
        }
    }

    [Fact]
    public async Task Security_OwnUsersAreListedAsOikUsers()
    {
        await using var circuit = Circuit();
        await circuit.ServiceProvider.GetRequiredService<IOikConnection>().DoLoginAsync("127.0.0.1", "admin", "adm");
        await using var browser = Browser(circuit);
        var users = await OpenUsers(circuit, browser);
        // a category's users follow it in the tree
        var rows = users.FindAll(".if-tree tbody tr").Select(r => r.TextContent.Trim()).ToList();
        // Index of the category row whose text ends with the name. Returns -1 if there is none,
        // which would make the range below wrong.
        int Category(string name) => rows.FindIndex(r => r.EndsWith(name));
        // The slice runs from the row after the OIK users category up to, but not including, the
        // OS users category. The expected list fixes both which users appear and their order.
        Assert.Equal(["operator (operator)", "viewer (viewer)", "admin (admin)"],
            rows[(Category(L.UsersList__UserCategory_OikUsers) + 1)..Category(L.UsersList__UserCategory_OsUsers)]);
    }

    [Fact]
    public async Task Security_AUsersPolicyIsSavedAndReadBack()
    {
        await using var circuit = Circuit();
        var connection = circuit.ServiceProvider.GetRequiredService<IOikConnection>();
        await connection.DoLoginAsync("127.0.0.1", "admin", "adm");
        await using var browser = Browser(circuit);
        // Operator's current policy is saved, so it can be written back in finally.
        var before = await connection.CfsApi.SecGetUserPolicy("*operator");
        try
        {
            // the operator's policy row "must change password", its box ticked and saved
            static AngleSharp.Dom.IElement MustChange(IRenderedComponent<UsersList> users) =>
                users.FindAll("tr").Last(r => r.TextContent.Contains(nameof(UserPolicyPresentation.MustChangePassword))).QuerySelector("input")!;
            // The list is rendered and has read its users before any row is clicked.
            var users = await OpenUsers(circuit, browser);
            // A function, not a stored element, because rendering replaces elements. The save
            // button is found again each time it is used.
            var save = () => users.FindAll("div.group").First(d => d.TextContent.Trim() == L.Button__Save).QuerySelector("button")!;
            // Selecting the operator row shows that user's policy rows.
            Click(users, ".if-tree tbody tr", "operator");
            // Ticks the last row naming MustChangePassword, inside a retry until the row has
            // rendered.
            users.WaitForAssertion(() => MustChange(users).Click());
            save().Click();
            // The button turning disabled shows the save has finished and nothing is pending.
            users.WaitForAssertion(() => Assert.True(save().HasAttribute("disabled")));

            // A second render reads the policy from the server again, so a checked box there
            // proves the save took effect.
            var reloaded = await OpenUsers(circuit, browser);
            Click(reloaded, ".if-tree tbody tr", "operator");
            reloaded.WaitForAssertion(() => Assert.True(MustChange(reloaded).HasAttribute("checked")));
        }
        finally
        {
            // Operator's earlier policy is written back.
            await connection.CfsApi.SecSetUserPolicy("*operator", before);
        }
    }

    [Fact]
    public async Task Security_APasswordSetIsTheUsersNewOne()
    {
        await using var circuit = Circuit();
        var connection = circuit.ServiceProvider.GetRequiredService<IOikConnection>();
        await connection.DoLoginAsync("127.0.0.1", "admin", "adm");
        var bus = circuit.ServiceProvider.GetRequiredService<IEventBus>();
        // the admin's answer to the password dialog, and the toasts the page shows
        bus.Subscribe<SetPasswordDialogModel>(m => { m.Value = "v-new"; m.IsConfirmed = true; });
        // The list is locked on every access because toasts may be raised on a different thread
        // from the one asserting.
        var toasts = new List<string>();
        bus.Subscribe<ToastEvent>(t => { lock (toasts) toasts.Add(t.Text); });
        await using var browser = Browser(circuit);
        var users = await OpenUsers(circuit, browser);
        try
        {
            // Selects viewer, then presses Change password. The dialog is answered by the
            // subscription with "v-new".
            Click(users, ".if-tree tbody tr", "viewer");
            Click(users, "button", L.Button__ChangePassword);
            // Exactly one toast is expected, and it is the formatted password-set message for
            // viewer.
            users.WaitForAssertion(() => { lock (toasts) Assert.Equal(string.Format(L.UsersList__Message_PasswordSet, "viewer"), Assert.Single(toasts)); });

            // A new circuit signs in as viewer: the old password is now refused with -1, and the
            // new one succeeds.
            await using var viewer = Circuit();
            var viewerConnection = viewer.ServiceProvider.GetRequiredService<IOikConnection>();
            Assert.Equal(-1, (await viewerConnection.DoLoginAsync("127.0.0.1", "viewer", "v")).ResultCode);
            Assert.Equal(0, (await viewerConnection.DoLoginAsync("127.0.0.1", "viewer", "v-new")).ResultCode);
        }
        finally
        {
            // The admin's connection sets viewer's password back to "v" for the other tests.
            await connection.CfsApi.SecChangeUserPassword("*viewer", "v");
        }
    }

    [Fact]
    public async Task Licence_KeyUploadIsRefused()
    {
        await using var circuit = Circuit();
        await circuit.ServiceProvider.GetRequiredService<IOikConnection>().DoLoginAsync("127.0.0.1", "admin", "adm");
        // Alert dialogs are recorded instead of shown, and the list is locked against concurrent
        // additions.
        var alerts = new List<string>();
        circuit.ServiceProvider.GetRequiredService<IEventBus>().Subscribe<AlertDialogModel>(m => { lock (alerts) alerts.Add(m.Content); });
        await using var browser = Browser(circuit);
        var keys = browser.Render<LicenseKeyUpload>();

        // Uploads a file named "webadmin.id" with the text "key" through the component's
        // InputFile.
        keys.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("key", "webadmin.id"));
        // The chosen file's name appears in the markup before OK is pressed.
        keys.WaitForAssertion(() => Assert.Contains("webadmin.id", keys.Markup));
        keys.FindAll("button").First(b => b.TextContent.Contains(L.Button__Ok)).Click();
        // the server's refusal is shown and no key is installed
        keys.WaitForAssertion(() => { lock (alerts) Assert.Equal("Лицензия отсутствует", Assert.Single(alerts)); }, TimeSpan.FromSeconds(10));
        // After the refusal the file name is gone from the component, so nothing is kept as
        // installed.
        keys.WaitForAssertion(() => Assert.DoesNotContain("webadmin.id", keys.Markup));
    }

    [Fact]
    public async Task Monitors_AnalogTabListsTheRtusAnalogsWithLiveValues()
    {
        await using var circuit = Circuit();
        await circuit.ServiceProvider.GetRequiredService<IOikConnection>().DoLoginAsync("127.0.0.1", "admin", "adm");
        // A separate API object with its own connection reads the value directly, to compare with
        // what the grid shows.
        var reader = new Belbeno.Oik.Tm.Api.TmsApi();
        reader.SetCid(server.Connect("viewer", "v"));
        // The value is cast to int and turned into a string, and the grid row must contain that
        // string.
        var value = ((int)await reader.GetAnalog(1, 2, 4)).ToString();
        await using var browser = Browser(circuit);

        // The monitor renders for the "TMS" pipe and builds its tree asynchronously.
        var monitor = browser.Render<TmsMonitor>(p => p.Add(m => m.PipeName, "TMS"));
        // the structure tree opened down to the RTU, then the RTU's analog tab (the grid refreshes every second)
        void Click(string selector, Func<AngleSharp.Dom.IElement, bool> which) =>
            monitor.WaitForAssertion(() => monitor.FindAll(selector).First(which).Click(), TimeSpan.FromSeconds(10));
        // Each step retries until its element exists. The structure category is expanded first,
        // then the substation, then the RTU row is selected.
        Click("tr .k-treelist-toggle", t => t.ParentElement!.TextContent.Contains(L.TmsTreeItems__StructureTreeCategoryTitle));
        Click("tr .k-treelist-toggle", t => t.ParentElement!.TextContent.Contains("ПС Тестовая"));
        Click("tr", r => r.TextContent.Contains("КП 2"));
        // The tab is matched by its exact text, not a substring.
        Click("div.cursor-pointer", t => t.TextContent == L.Tm__Types_Analog);
        // The grid refreshes on its own, so the wait covers the time until a row with "Ia" shows
        // the value read above.
        monitor.WaitForAssertion(() => Assert.Contains(monitor.FindAll("tr"), r => r.TextContent.Contains("Ia") && r.TextContent.Contains(value)),
            TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task Monitors_TraceAndRetroOfATag_AndTheTmEventLog()
    {
        await using var circuit = Circuit();
        var connection = circuit.ServiceProvider.GetRequiredService<IOikConnection>();
        var traces = new List<TmsTraceMessage>();
        // Subscribes before signing in so no trace message raised afterwards is missed. Every
        // message of every event is collected under the lock.
        circuit.ServiceProvider.GetRequiredService<IEventBus>().Subscribe<TmsTraceMessageEvent>(e => { lock (traces) traces.AddRange(e.Messages); });
        await connection.DoLoginAsync("127.0.0.1", "admin", "adm");
        // Adds a TMS connection to the circuit's connection and then fetches it by pipe name.
        await connection.AddTmsConnection("TMS");
        var tms = connection.GetTmsConnection("TMS");
        // Traces both sending and receiving for status 1, 2, 3.
        await tms.StartTrace(1, 2, 3, TmType.Status, TmTraceTypes.TelSend | TmTraceTypes.TelReceive);
        // The window starts a second earlier, so records stamped just before this moment still
        // fall inside it.
        var start = DateTime.Now.AddSeconds(-1);

        // A direct operator connection makes the change, so the trace sees traffic from another
        // client.
        var writer = server.Connect("operator", "op");
        try
        {
            var api = new Belbeno.Oik.Tm.Api.TmsApi();
            api.SetCid(writer);
            var before = await api.GetStatus(1, 2, 3);
            // For a status of 0 or 1, one minus it flips the value: 0 becomes 1, and 1 becomes 0.
            await api.SetStatus(1, 2, 3, 1 - before);
            // Polls up to 50 times, 100 ms apart, about 5 seconds in all, until a trace message
            // arrives.
            for (var i = 0; i < 50 && traces.Count == 0; i++) await Task.Delay(100);
            lock (traces) Assert.NotEmpty(traces);
            // The retro archive holds at least one record for the status inside the window, which
            // ends a second from now.
            Assert.NotEmpty(await tms.TmsApi.GetStatusRetroEx(new TmStatus(1, 2, 3), new TmStatusRetroFilter(start, DateTime.Now.AddSeconds(1))));
            var events = await tms.TmsApi.GetEventsArchive(new TmEventFilter(start, DateTime.Now.AddSeconds(1)));
            // The event archive for the same window contains the change, named by the switch's
            // text.
            Assert.Contains(events, e => e.Text.Contains("Выключатель В-1"));
            // Puts the original status back.
            await api.SetStatus(1, 2, 3, before);
        }
        finally
        {
            // The trace is stopped and the direct connection closed even if an assertion failed.
            await tms.StopTrace(1, 2, 3, TmType.Status);
            Belbeno.Oik.Tm.Helpers.Tms.Disconnect(writer);
        }
    }

    [Fact]
    public async Task Files_TabIsGatedByTheDirectoryAccessRole()
    {
        // Admin should see the Files tab content, and operator should not. Each pair gets its own
        // circuit and browser.
        foreach (var (user, password, shown) in new[] { ("admin", "adm", true), ("operator", "op", false) })
        {
            await using var circuit = Circuit();
            await circuit.ServiceProvider.GetRequiredService<IOikConnection>().DoLoginAsync("127.0.0.1", user, password);
            await using var browser = Browser(circuit);
            // The authentication, authorization and policy services are registered in bUnit
            // directly as the circuit's instances. The page's authorization checks then use the
            // circuit's signed-in user.
            browser.Services.AddSingleton(circuit.ServiceProvider.GetRequiredService<AuthenticationStateProvider>());
            browser.Services.AddSingleton(circuit.ServiceProvider.GetRequiredService<Microsoft.AspNetCore.Authorization.IAuthorizationService>());
            browser.Services.AddSingleton(circuit.ServiceProvider.GetRequiredService<Microsoft.AspNetCore.Authorization.IAuthorizationPolicyProvider>());
            // CascadingAuthenticationState supplies the authentication state to the Files page
            // rendered as its child.
            var page = browser.Render<CascadingAuthenticationState>(p => p.AddChildContent<Belbeno.Oik.Webadmin.Pages.Files>());
            // Content in the tab strip counts as shown. Empty content counts as hidden.
            page.WaitForAssertion(() => Assert.Equal(shown, page.FindAll(".k-tabstrip-content *").Count > 0), TimeSpan.FromSeconds(10));
        }
    }

    [Fact]
    public async Task ServersTree_TracesTheLogOfAServer()
    {
        await using var circuit = Circuit();
        var connection = circuit.ServiceProvider.GetRequiredService<IOikConnection>();
        await connection.DoLoginAsync("127.0.0.1", "admin", "adm");
        var tms = connection.TmServers.Single(s => s.Comment == "(ТМ сервер)");
        // The tracer is registered by the server's name, process ID and thread ID.
        await connection.CfsApi.RegisterTmServerTracer(new TraceDto { Name = tms.Name, ProcessId = tms.ProcessId, ThreadId = tms.ThreadId });
        // A short connection marked "Трассируемый" makes a log record on the traced server.
        Belbeno.Oik.Tm.Helpers.Tms.Disconnect(server.Connect("viewer", "v", "Трассируемый"));
        // The traced records are read once with no wait, and one must carry the mark.
        Assert.Contains(await connection.CfsApi.TraceTmServerLogRecords(), r => r.Message.Contains("Трассируемый"));
    }

    [Fact]
    public async Task ServersTreeTracer_OpensWithTheRootServersExpanded()
    {
        await using var circuit = Circuit();
        await circuit.ServiceProvider.GetRequiredService<IOikConnection>().DoLoginAsync("127.0.0.1", "admin", "adm");
        await using var browser = Browser(circuit);
        // The tracer tree renders with no clicks made.
        var tree = browser.Render<ServersTreeTracer>();
        // the TM server's users are listed under it without a click
        tree.WaitForAssertion(() => Assert.Contains(tree.FindAll(".if-tree tbody tr"), r => r.TextContent.Contains("admin")), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task Delta_MonitorTracesTheChangesOfAComponent()
    {
        await using var circuit = Circuit();
        var connection = circuit.ServiceProvider.GetRequiredService<IOikConnection>();
        var traces = new List<DeltaTraceMessage>();
        // Every delta trace message is gathered under a lock, and the subscription is made before
        // signing in.
        circuit.ServiceProvider.GetRequiredService<IEventBus>().Subscribe<DeltaTraceMessageEvent>(e => { lock (traces) traces.AddRange(e.Messages); });
        await connection.DoLoginAsync("127.0.0.1", "admin", "adm");
        // Adds the delta connection for "TMS" and fetches it by pipe name.
        await connection.AddDeltaConnection("TMS");
        var delta = connection.GetDeltaConnection("TMS");
        // Exactly one delta component is expected.
        var component = Assert.Single(await delta.DeltaApi.GetComponents());
        // only a registered tracer traces a component
        await Assert.ThrowsAnyAsync<TmNativeException>(() => delta.DeltaApi.TraceComponent(component, DeltaTraceTypes.Logical));
        // Tracing goes through the connection's StartTraceComponent. The raw API call above throws
        // TmNativeException instead.
        await delta.StartTraceComponent(component, DeltaTraceTypes.Logical);
        var writer = server.Connect("operator", "op");
        try
        {
            var api = new Belbeno.Oik.Tm.Api.TmsApi();
            api.SetCid(writer);
            // Raises analog 1, 2, 4 by one through a separate operator connection, which makes a
            // change for the trace to report.
            await api.SetAnalog(1, 2, 4, await api.GetAnalog(1, 2, 4) + 1);
            // Polls about 5 seconds for the first message.
            for (var i = 0; i < 50 && traces.Count == 0; i++) await Task.Delay(100);
            lock (traces) Assert.Contains(traces, m => m.Message.Contains("Канал 1 КП 2"));
            // Stops the trace on the success path. The direct connection is closed in finally.
            await delta.StopTrace();
        }
        finally
        {
            Belbeno.Oik.Tm.Helpers.Tms.Disconnect(writer);
        }
    }

    [Fact]
    public async Task DateTimePicker_OkReportsThePickedDayWithTheEnteredTime()
    {
        await using var circuit = Circuit();
        await using var browser = Browser(circuit);
        DateTime? reported = null;
        // The picker starts with a day and a time of 10:30. Each value it reports is captured in
        // reported.
        var picker = browser.Render<PropertyGridDateTimePicker>(p => p
            .Add(c => c.Value, new DateTime(2024, 5, 1, 10, 30, 0))
            .Add(c => c.ValueChanged, v => reported = v));

        // The time input inside the picker is set to 11:00 through its callback on the renderer's
        // dispatcher.
        var time = picker.FindComponent<DatepickerTimeInput>();
        await picker.InvokeAsync(() => time.Instance.TimeChanged.InvokeAsync(new TimeSpan(11, 0, 0)));
        picker.FindAll("button").First(b => b.TextContent.Contains(L.Button__Ok)).Click();

        // OK reports the starting day unchanged with the hour set to 11 and minutes to 0. The date
        // part comes from Value, and the time part from the input.
        Assert.Equal(new DateTime(2024, 5, 1, 11, 0, 0), reported);
    }

    [Fact]
    public async Task SetPasswordDialog_ClosedByItsCrossAnswersNotConfirmed()
    {
        await using var circuit = Circuit();
        await using var browser = Browser(circuit);
        // The dialog component is rendered first, so it is on the page when the popup service asks
        // for a password.
        var dialog = browser.Render<DialogSetPassword>();
        var popups = circuit.ServiceProvider.GetRequiredService<IPopupService>();

        // The request is started inside InvokeAsync so it runs on the renderer's dispatcher. Its
        // unfinished task is kept and awaited after the close.
        Task<(bool Confirmed, string Password)> answer = null!;
        await dialog.InvokeAsync(() => { answer = popups.SetPasswordAsync(new SetPasswordDialogModel("user", "viewer")); });
        // The close cross is found by its localized title and retried until the dialog has opened.
        dialog.WaitForAssertion(() => dialog.Find($"button[title='{L.Button__Close}']").Click());

        // Waits at most 5 seconds. If no answer has come by then, WaitAsync throws
        // TimeoutException.
        var (confirmed, _) = await answer.WaitAsync(TimeSpan.FromSeconds(5));
        Assert.False(confirmed);
    }

    [Fact]
    public async Task CalcConfig_DeletingTheFirstScriptClosesItsEditor()
    {
        await using var circuit = Circuit();
        var connection = circuit.ServiceProvider.GetRequiredService<IOikConnection>();
        await connection.DoLoginAsync("127.0.0.1", "admin", "adm");
        var auth = (OikAuthenticationService)circuit.ServiceProvider.GetRequiredService<AuthenticationStateProvider>();
        await auth.GetAuthenticationStateAsync();
        // A per-run name, so the script can be told apart from existing ones.
        var name = $"script{Guid.NewGuid():N}"[..16];
        // the user's answers: the new script's name, then yes to deleting it
        var bus = circuit.ServiceProvider.GetRequiredService<IEventBus>();
        bus.Subscribe<PromptDialogModel>(m => { m.Value = name; m.IsConfirmed = true; });
        bus.Subscribe<ConfirmDialogModel>(m => m.IsConfirmed = true);
        await using var browser = Browser(circuit);
        // The page is rendered once and used for both adding and deleting.
        var page = browser.Render<CalcConfig>(p => p.Add(c => c.PipeName, "TMS").AddCascadingValue("AuthService", auth));
        // Opens a row's context menu and picks a menu item, retrying each step until the element
        // exists.
        void Menu(string row, string item)
        {
            page.WaitForAssertion(() => page.FindAll(".if-tree tbody tr").First(r => r.TextContent.Contains(row)).QuerySelector("button")!.Click(), TimeSpan.FromSeconds(10));
            page.WaitForAssertion(() => page.FindAll(".k-context-menu .k-link").Single(li => li.TextContent == item).Click());
        }

        // Every row's text contains the empty string, so this uses the first row to add a script.
        Menu("", L.CalcConfig__ContextMenu_AddScript);
        // Clicking the new script's row opens its editor, and the wait on the textarea confirms it
        // is open.
        page.WaitForAssertion(() => page.FindAll(".if-tree tbody tr").First(r => r.TextContent.Contains(name)).Click());
        page.WaitForAssertion(() => page.Find("textarea"));
        // Deleting is confirmed by the ConfirmDialogModel subscription.
        Menu(name, L.CalcConfig__ContextMenu_DeleteScript);

        page.WaitForAssertion(() => Assert.DoesNotContain(name, page.Find(".if-tree").TextContent));
        // With the script gone, no editor is left open.
        Assert.Empty(page.FindAll("textarea"));
    }

    [Fact]
    public async Task Monitors_ACounterIsNotSetByAUserWithoutTheSetRight()
    {
        await using var circuit = Circuit();
        var connection = circuit.ServiceProvider.GetRequiredService<IOikConnection>();
        // The viewer lacks the right to set values.
        await connection.DoLoginAsync("127.0.0.1", "viewer", "v");
        await connection.AddTmsConnection("TMS");
        var bus = circuit.ServiceProvider.GetRequiredService<IEventBus>();
        var prompts = new List<string>();
        // Records each prompt's title and would answer "1300", so a prompt shown by mistake would
        // still go through.
        bus.Subscribe<PromptDialogModel>(m => { lock (prompts) prompts.Add(m.Title); m.Value = "1300"; m.IsConfirmed = true; });
        var toasts = new List<string>();
        bus.Subscribe<ToastEvent>(t => { lock (toasts) toasts.Add(t.Text); });

        // The service is called directly, not through a component, for the accumulator 1, 2, 5 on
        // "TMS".
        await circuit.ServiceProvider.GetRequiredService<ITmService>().SetAccum(new TmAccum(1, 2, 5), "TMS");
        // the viewer is told it lacks the right and is not asked for a value
        Assert.Empty(prompts);
        // The single toast reuses the SetAnalog "not enough rights" text.
        Assert.Equal(L.TmService__SetAnalog_Error_NotEnoughRights, Assert.Single(toasts));
    }

    [Fact]
    public async Task Security_RightsEditedAfterAPasswordChangeAreSaved()
    {
        await using var circuit = Circuit();
        var connection = circuit.ServiceProvider.GetRequiredService<IOikConnection>();
        await connection.DoLoginAsync("127.0.0.1", "admin", "adm");
        // The object name comes from the "portcore" descriptor, and viewer's current mask is kept
        // for restoring.
        var objectName = connection.GetSecurityAccessDescriptors("portcore").NamePrefix;
        var old = await connection.CfsApi.SecGetAccessMask("*viewer", objectName);
        var bus = circuit.ServiceProvider.GetRequiredService<IEventBus>();
        bus.Subscribe<SetPasswordDialogModel>(m => { m.Value = "v-new"; m.IsConfirmed = true; });
        var toasts = new List<string>();
        bus.Subscribe<ToastEvent>(t => { lock (toasts) toasts.Add(t.Text); });
        await using var browser = Browser(circuit);
        // The list is open and has read its users before viewer is selected.
        var users = await OpenUsers(circuit, browser);
        try
        {
            Click(users, ".if-tree tbody tr", "viewer");
            // the click ends once the password is set and the user's data and rights are read again
            await users.FindAll("button").First(b => b.TextContent.Contains(L.Button__ChangePassword)).ClickAsync(new());
            // The awaited click has finished, so exactly one toast must already be there with no
            // wait.
            lock (toasts) Assert.Single(toasts);
            // the master service's rights ticked as a whole, then saved
            users.WaitForAssertion(() => users.Find(".if-rights-tree input[type=checkbox]").Click());
            // Found again on each use because rendering replaces elements.
            var save = () => users.FindAll("div.group").First(d => d.TextContent.Trim() == L.Button__Save).QuerySelector("button")!;
            save().Click();
            // Disabled save means the save finished. The mask read straight from the server must
            // then differ from the saved one.
            users.WaitForAssertion(() => Assert.True(save().HasAttribute("disabled")));
            Assert.NotEqual(old, await connection.CfsApi.SecGetAccessMask("*viewer", objectName));
        }
        finally
        {
            // Restores viewer's mask first, then the password.
            await connection.CfsApi.SecSetAccessMask("*viewer", objectName, old);
            await connection.CfsApi.SecChangeUserPassword("*viewer", "v");
        }
    }

    [Fact]
    public async Task CalcConfig_EditsSavedOnAPipeSwitchGoToThePipeTheyWereMadeFor()
    {
        await using var circuit = Circuit();
        var connection = circuit.ServiceProvider.GetRequiredService<IOikConnection>();
        await connection.DoLoginAsync("127.0.0.1", "admin", "adm");
        var auth = (OikAuthenticationService)circuit.ServiceProvider.GetRequiredService<AuthenticationStateProvider>();
        await auth.GetAuthenticationStateAsync();
        // A per-run name, so the script can be found inside calc.cfg.
        var name = $"script{Guid.NewGuid():N}"[..16];
        // the user names the new script, then agrees to save it when switching to another pipe
        var bus = circuit.ServiceProvider.GetRequiredService<IEventBus>();
        bus.Subscribe<PromptDialogModel>(m => { m.Value = name; m.IsConfirmed = true; });
        bus.Subscribe<ConfirmDialogModel>(m => m.IsConfirmed = true);
        var calcCfg = Path.Combine(Path.GetTempPath(), $"webadmin-{Guid.NewGuid():N}-calc.cfg");
        // Records whether TMS had a calc.cfg, for restoring in finally.
        var hadCfg = (await connection.CfsApi.GetFile(calcCfg, "TM_SERVER/TMS/calc.cfg")).Item1;
        // A separate temp file for reading calc.cfg back, kept apart from the saved copy.
        var read = Path.Combine(Path.GetTempPath(), $"webadmin-{Guid.NewGuid():N}-read.cfg");
        await using var browser = Browser(circuit);
        try
        {
            var page = browser.Render<CalcConfig>(p => p.Add(c => c.PipeName, "TMS").AddCascadingValue("AuthService", auth));
            page.WaitForAssertion(() => page.Find(".if-tree tbody tr button").Click(), TimeSpan.FromSeconds(10));
            page.WaitForAssertion(() => page.FindAll(".k-context-menu .k-link").Single(li => li.TextContent == L.CalcConfig__ContextMenu_AddScript).Click());
            page.WaitForAssertion(() => Assert.Contains(name, page.Find(".if-tree").TextContent));

            // Rendering again with PipeName "TMS2" switches the page. The confirm subscription
            // agrees to save the unsaved script.
            page.Render(p => p.Add(c => c.PipeName, "TMS2"));
            var saved = false;
            // Polls up to 50 times, waiting 100 ms after each failed check, until TMS's calc.cfg
            // can be read and contains the name.
            for (var i = 0; i < 50 && !saved; i++, await Task.Delay(100))
                saved = (await connection.CfsApi.GetFile(read, "TM_SERVER/TMS/calc.cfg")).Item1 && File.ReadAllText(read).Contains(name);
            // The edit reached the pipe it was made for.
            Assert.True(saved);
            // TMS2 got no calc.cfg, so the edit was not saved to the pipe switched to.
            Assert.False((await connection.CfsApi.GetFile(read, "TM_SERVER/TMS2/calc.cfg")).Item1);
        }
        finally
        {
            // Puts back TMS's calc.cfg or deletes it, removes any TMS2 file, then both temp files.
            if (hadCfg) await connection.CfsApi.PutFile(calcCfg, "TM_SERVER/TMS/calc.cfg");
            else await connection.CfsApi.DeleteFile("TM_SERVER/TMS/calc.cfg");
            await connection.CfsApi.DeleteFile("TM_SERVER/TMS2/calc.cfg");
            File.Delete(calcCfg);
            File.Delete(read);
        }
    }
}
