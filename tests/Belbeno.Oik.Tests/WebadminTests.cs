using System.Security.Claims;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Services;
using Belbeno.Oik.Webadmin.Utils;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Xunit;

namespace Belbeno.Oik.Tests;

/// <summary>
/// The web admin's jobs through its own services as its start registers them, against the TM server stand-in.
/// </summary>
[Collection("TmServer")]
public class WebadminTests(TmServerFixture server)
{
    /// <summary>The browser's side of a circuit: nothing stored in it.</summary>
    private sealed class NoBrowser : IJSRuntime
    {
        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object[] args) => ValueTask.FromResult<TValue>(default!);

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object[] args) =>
            ValueTask.FromResult<TValue>(default!);
    }

    /// <summary>One user's circuit: the services the start registers for it.</summary>
    private static AsyncServiceScope Circuit()
    {
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddDataProtection();
        services.AddScoped<IJSRuntime, NoBrowser>();
        services.AddScoped<ProtectedLocalStorage>();
        services.AddScoped<ProtectedSessionStorage>();
        services.AddScoped<IEventBus, EventBus>();
        services.AddScoped<IPopupService, PopupService>();
        services.AddScoped<IOikConnection, OikConnection>();
        services.AddScoped<IUserContext, UserContext>();
        services.AddScoped<IDbService, DbService>();
        services.AddScoped<OikAuthenticationService>();
        services.AddScoped<AuthenticationStateProvider>(sp => sp.GetRequiredService<OikAuthenticationService>());
        return services.BuildServiceProvider().CreateAsyncScope();
    }

    [Fact]
    public async Task SignIn_GivesTheUsersRoles_AndAWrongPasswordIsRefused()
    {
        await using var circuit = Circuit();
        var connection = circuit.ServiceProvider.GetRequiredService<IOikConnection>();
        var auth = circuit.ServiceProvider.GetRequiredService<AuthenticationStateProvider>();

        var (code, error) = await connection.DoLoginAsync("127.0.0.1", "operator", "wrong");
        Assert.Equal(-1, code);
        Assert.NotEmpty(error);
        Assert.False((await auth.GetAuthenticationStateAsync()).User.Identity!.IsAuthenticated);

        Assert.Equal(0, (await connection.DoLoginAsync("127.0.0.1", "operator", "op")).ResultCode);
        var user = (await auth.GetAuthenticationStateAsync()).User;
        Assert.Equal("operator", user.Identity!.Name);
        Assert.True(user.IsInRole("ServersAccess"));
        Assert.True(user.IsInRole("ReadConfig"));
        // the security and files pages are hidden from the operator
        Assert.False(user.IsInRole("EditSecurity"));
        Assert.False(user.IsInRole("DirectoryAccess"));

        await connection.DoLogoutAsync();
        Assert.False((await auth.GetAuthenticationStateAsync()).User.Identity!.IsAuthenticated);
    }

    [Fact]
    public async Task Main_ShowsTheServersAndTheirUsers_AndNoLicence()
    {
        await using var circuit = Circuit();
        var connection = circuit.ServiceProvider.GetRequiredService<IOikConnection>();
        await connection.DoLoginAsync("127.0.0.1", "admin", "adm");

        Assert.Equal(0xFFu, connection.ComputerInfo.AccessMask);
        Assert.True(connection.MasterServiceIsRunning);
        var tms = Assert.Single(connection.TmServers, s => s.Comment == "(ТМ сервер)");
        Assert.Contains(tms.Users, u => u.Name == "admin");
        Assert.NotEmpty(await connection.CfsApi.GetTmServersThreads());
        // the licence stand-in refuses: no licence data, the reason instead
        Assert.Empty(connection.LicenseInfo.LicenseDataItems);
        Assert.False(connection.LicenseInfo.Error.IsEmpty);
    }

    [Fact]
    public async Task Files_ServerBackupIsSavedAndRestored()
    {
        await using var circuit = Circuit();
        var connection = circuit.ServiceProvider.GetRequiredService<IOikConnection>();
        await connection.DoLoginAsync("127.0.0.1", "admin", "adm");
        var folder = Path.Combine(OikConnection.BackupsPath, connection.ComputerInfo.SoftwareKeyID, "TMS");
        var local = Path.Combine(Path.GetTempPath(), $"webadmin-files-{Guid.NewGuid():N}.cfg");
        await File.WriteAllTextAsync(local, "[]");
        try
        {
            Assert.True((await connection.CfsApi.PutFile(local, "TM_SERVER/TMS/files-test.cfg")).Item1);
            connection.InitiateBackup("pcsrv", "TMS", false);
            await Task.WhenAll(connection.BackupRestoreJobs);
            var backup = new DirectoryInfo(folder).GetFiles("tms_TMS_*.pkf").OrderByDescending(f => f.CreationTime).First();
            Assert.Equal(BackupFileType.TmBackup, new BackupFilePresentation(backup.Name).Type);
            Assert.Equal(100, connection.BackupRestoreProgress);

            Assert.True(await connection.CfsApi.DeleteFile("TM_SERVER/TMS/files-test.cfg"));
            connection.InitiateBackupRestoration("pcsrv", "TMS", backup.FullName);
            await Task.WhenAll(connection.BackupRestoreJobs);
            Assert.True((await connection.CfsApi.GetFile(local, "TM_SERVER/TMS/files-test.cfg")).Item1);
        }
        finally
        {
            File.Delete(local);
        }
    }

    [Fact]
    public async Task Journals_ShowTheSignInsOfTheSecurityLog()
    {
        await using var circuit = Circuit();
        var connection = circuit.ServiceProvider.GetRequiredService<IOikConnection>();
        await connection.DoLoginAsync("127.0.0.1", "viewer", "nope");
        await connection.DoLoginAsync("127.0.0.1", "admin", "adm");

        var log = await connection.CfsApi.GetSecurityLog(50, SLogReadDirection.Backward, int.MaxValue, null, null);
        Assert.Contains(log, r => r.Body.Contains("Отказ во входе пользователя viewer"));
        Assert.Contains(await connection.CfsApi.GetTmServersLog(100, null, null), r => r.Message.Contains("<Oik-Webadmin>"));
    }

    [Fact]
    public async Task Settings_MasterServiceTreeIsReadChangedAndSaved()
    {
        await using var circuit = Circuit();
        var connection = circuit.ServiceProvider.GetRequiredService<IOikConnection>();
        await connection.DoLoginAsync("127.0.0.1", "admin", "adm");

        var tree = connection.MS_Root.ToPresentation();
        var tms = tree.Children!.Single(c => c.Type == MsNodeType.Tm);
        Assert.Equal("TMS", tms.Comment);
        ((MsTreeNodePropertyPresentation)tms.Properties).NoStart = true;
        tree.Children!.Add(MsTreeNodePresentation.CreateTreeNode(MsNodeType.TmCalc, tree));
        await connection.CfsApi.SaveFullMSTree(tree.ToModel());
        await connection.ReloadInfo(computer: false, reloadConfigMonitors: true, license: false);

        Assert.True(connection.MS_Root.Children.Single(c => c.ProgName == "pcsrv").Properties.NoStart);
        Assert.IsType<TmCalcNodeProperties>(connection.MS_Root.Children.Single(c => c.ProgName == "tmcalc_pc").Properties);

        ((MsTreeNodePropertyPresentation)tms.Properties).NoStart = false;
        tree.Children!.RemoveAt(tree.Children.Count - 1);
        await connection.CfsApi.SaveFullMSTree(tree.ToModel());
    }

    [Fact]
    public async Task Settings_TmServerConfigIsReadChangedAndSaved()
    {
        await using var circuit = Circuit();
        var connection = circuit.ServiceProvider.GetRequiredService<IOikConnection>();
        await connection.DoLoginAsync("127.0.0.1", "admin", "adm");

        // the TM server tab's schema: its tags, the server's properties among them
        var local = Path.Combine(Path.GetTempPath(), $"webadmin-{Guid.NewGuid():N}-tms_hlp.ini");
        Assert.True((await connection.CfsApi.GetFile(local, Path.Combine(await connection.CfsApi.GetBasePath(), "tms_hlp.ini"))).Item1);
        using (var schema = new IniManager(local))
        {
            Assert.Contains(schema.GetPrivateSection("SERVER"), p => p is { Key: "A", Value: "ServerName`ServerPort" });
        }
        File.Delete(local);

        // the tab's tree under its TM_SERVER root, a port changed and saved, then read back
        var root = new CfTreeNode("TM_SERVER", null);
        var (handle, _) = await connection.CfsApi.OpenConfigurationTree("TM_SERVER/TMS/tms.cfg");
        var server = Assert.Single(await connection.CfsApi.GetCfTree(handle, root));
        connection.CfsApi.FreeConfigurationTreeHandle(handle);
        Assert.Same(root, server.Parent);
        Assert.Equal("TMS", server.CfProperties["ServerName"]);
        var port = server.CfProperties["ServerPort"];
        server.CfProperties["ServerPort"] = "17721";
        handle = connection.CfsApi.CreateConfigurationTree([server]);
        Assert.True((await connection.CfsApi.SaveConfigurationTree(handle, "TM_SERVER/TMS/tms.cfg")).Item1);
        connection.CfsApi.FreeConfigurationTreeHandle(handle);

        (handle, _) = await connection.CfsApi.OpenConfigurationTree("TM_SERVER/TMS/tms.cfg");
        var saved = Assert.Single(await connection.CfsApi.GetCfTree(handle, root));
        Assert.Equal("17721", saved.CfProperties["ServerPort"]);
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

        var settings = await db.GetComplexSettings("RBS");
        var before = settings.IsSoundSuspensionDisabled;
        settings.IsSoundSuspensionDisabled = !before;
        await db.SetComplexSettings("RBS", settings);
        Assert.Equal(!before, (await db.GetComplexSettings("RBS")).IsSoundSuspensionDisabled);
        Assert.True(await db.Exists("RBS", "FROM oik_itembynumid WHERE id=@Id", new { Id = 100 }));

        settings.IsSoundSuspensionDisabled = before;
        await db.SetComplexSettings("RBS", settings);
    }

    [Fact]
    public async Task Security_RightsOnTheMasterServiceBecomeTheUsersRoles()
    {
        await using var admin = Circuit();
        var adminConnection = admin.ServiceProvider.GetRequiredService<IOikConnection>();
        await adminConnection.DoLoginAsync("127.0.0.1", "admin", "adm");
        var descriptor = adminConnection.GetSecurityAccessDescriptors("portcore");
        var editSecurity = descriptor.AccessMasks.Single(m => m.Mask == (uint)MS_AccessRights.EditSecurity);
        Assert.NotEmpty(editSecurity.Description["ru"]);

        var objectName = descriptor.NamePrefix;
        var old = await adminConnection.CfsApi.SecGetAccessMask("viewer", objectName);
        await adminConnection.CfsApi.SecSetAccessMask("viewer", objectName, (uint)(MS_AccessRights.ReadConfig | MS_AccessRights.EditSecurity));
        try
        {
            await using var viewer = Circuit();
            var viewerConnection = viewer.ServiceProvider.GetRequiredService<IOikConnection>();
            await viewerConnection.DoLoginAsync("127.0.0.1", "viewer", "v");
            var user = (await viewer.ServiceProvider.GetRequiredService<AuthenticationStateProvider>().GetAuthenticationStateAsync()).User;
            Assert.True(user.IsInRole("EditSecurity"));
            Assert.False(user.IsInRole("ServersAccess"));
        }
        finally
        {
            await adminConnection.CfsApi.SecSetAccessMask("viewer", objectName, old);
        }
    }

    [Fact]
    public async Task Licence_KeyUploadIsRefused()
    {
        await using var circuit = Circuit();
        var connection = circuit.ServiceProvider.GetRequiredService<IOikConnection>();
        await connection.DoLoginAsync("127.0.0.1", "admin", "adm");
        var key = Path.Combine(Path.GetTempPath(), $"webadmin-{Guid.NewGuid():N}.key");
        await File.WriteAllTextAsync(key, "key");
        try
        {
            await Assert.ThrowsAnyAsync<Belbeno.Oik.Tm.Native.Interfaces.TmNativeException>(() => connection.CfsApi.PutLicenseKeyFile(key));
            Assert.Empty(await connection.CfsApi.GetInstalledLicenseKeyFiles());
        }
        finally
        {
            File.Delete(key);
        }
    }
}
