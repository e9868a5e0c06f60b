using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;
using Belbeno.Oik.Tm.Api;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Native.Interfaces;

namespace Belbeno.Oik.Tests;

/// <summary>
/// The web admin's jobs through the Tm library's CfsApi and DeltaApi against the TM server stand-in.
/// </summary>
[Collection("TmServer")]
public class WebadminCfsTests(TmServerFixture server)
{
    private static (int Cid, CfsApi Api) SignIn(string user, string password)
    {
        var cid = Tms.Connect(Tms.EncodeCredentials("127.0.0.1", user, password), "TMS", "<Oik-Webadmin>",
            Tms.EmptyTmCallbackDelegate, IntPtr.Zero, true);
        return (cid, cid == 0 ? null : new CfsApi(cid));
    }

    [Fact]
    public async Task SignIn_GivesTheUsersRolesAndRefusesAWrongPassword()
    {
        var (admin, adminApi) = SignIn("admin", "adm");
        var (op, opApi) = SignIn("operator", "op");
        try
        {
            Assert.Equal(0xFFu, (await adminApi.GetComputerInfo()).AccessMask);
            var roles = (MS_AccessRights)(await opApi.GetComputerInfo()).AccessMask;
            Assert.Equal(MS_AccessRights.ReadConfig | MS_AccessRights.ServersAccess | MS_AccessRights.Trace, roles);
            Assert.Equal(0, SignIn("operator", "wrong").Cid);
        }
        finally
        {
            Tms.Disconnect(admin);
            Tms.Disconnect(op);
        }
    }

    [Fact]
    public async Task ServersTree_ListsTheMasterServiceServersAndTheirUsers()
    {
        var (cid, api) = SignIn("operator", "op");
        try
        {
            var (root, error) = await api.LoadFullMSTree();
            Assert.Equal("", error);
            Assert.Equal("portcore", root.ProgName);
            Assert.Contains(root.Children, c => c.ProgName == "pcsrv" && ((ChildNodeProperties)c.Properties).PipeName == "TMS");

            var servers = await api.GetTmServers();
            var tms = Assert.Single(servers, s => s.Name == "TMS" && s.Comment == "(ТМ сервер)");
            Assert.Contains(tms.Users, u => u.Name == "operator" && u.Comment == "<Oik-Webadmin>");
            Assert.NotEmpty(await api.GetTmServersThreads());
        }
        finally
        {
            Tms.Disconnect(cid);
        }
    }

    [Fact]
    public async Task Settings_ConfigTreeIsSavedAndReadBack_OnlyWithWriteRights()
    {
        var (admin, adminApi) = SignIn("admin", "adm");
        var (op, opApi) = SignIn("operator", "op");
        try
        {
            var node = new CfTreeNode("script1")
            {
                CfProperties = new() { ["File"] = "s1.clc", ["Period"] = "5" }, Children = new() { new CfTreeNode("child") },
            };
            var handle = adminApi.CreateConfigurationTree(new List<CfTreeNode> { node });
            var (saved, _) = await adminApi.SaveConfigurationTree(handle, Path.Combine("TM_SERVER", "TMS", "calc.cfg"));
            Assert.True(saved);
            var (refused, error) = await opApi.SaveConfigurationTree(handle, Path.Combine("TM_SERVER", "TMS", "calc.cfg"));
            Assert.False(refused);
            Assert.Contains("Нет прав", error);
            adminApi.FreeConfigurationTreeHandle(handle);

            var (readHandle, _) = await opApi.OpenConfigurationTree(Path.Combine("TM_SERVER", "TMS", "calc.cfg"));
            var nodes = await opApi.GetCfTree(readHandle, null);
            opApi.FreeConfigurationTreeHandle(readHandle);
            var read = Assert.Single(nodes);
            Assert.Equal("5", read.CfProperties["Period"]);
            Assert.Equal("child", Assert.Single(read.Children).Name);
            Assert.Same(read, read.Children[0].Parent);

            var (missing, _) = await opApi.OpenConfigurationTree(Path.Combine("TM_SERVER", "TMS", "none.cfg"));
            Assert.Equal(IntPtr.Zero, missing);
        }
        finally
        {
            Tms.Disconnect(admin);
            Tms.Disconnect(op);
        }
    }

    [Fact]
    public async Task Files_BackupIsMadeLocallyAndRestoresTheServersFiles()
    {
        var (cid, api) = SignIn("admin", "adm");
        var local = Path.Combine(Path.GetTempPath(), $"webadmin-backup-{Guid.NewGuid():N}");
        try
        {
            var source = Path.Combine(local, "src.txt");
            Directory.CreateDirectory(local);
            await File.WriteAllTextAsync(source, "настройка");
            Assert.True((await api.PutFile(source, "TM_SERVER/TMS/backup-test.txt")).Item1);

            var messages = new List<string>();
            TmNativeCallback callback = (size, buffer, _) =>
            {
                var bytes = new byte[size];
                Marshal.Copy(buffer, bytes, 0, size);
                lock (messages) messages.Add(Encoding.UTF8.GetString(bytes).TrimEnd('\0'));
            };
            await api.SaveMachineConfigEx(Path.Combine(local, "backups"), 2, callback, IntPtr.Zero);
            var file = Assert.Single(messages, m => m.StartsWith('F'))[1..];
            Assert.EndsWith(".cfim", file);
            var (names, _) = await api.EnumPackedFiles(file);
            Assert.Contains("TM_SERVER/TMS/backup-test.txt", names);
            Assert.Contains(names, n => n.StartsWith("msec.") && n.EndsWith(".pkf"));

            Assert.True(await api.DeleteFile("TM_SERVER/TMS/backup-test.txt"));
            Assert.False((await api.GetFile(Path.Combine(local, "gone.txt"), "TM_SERVER/TMS/backup-test.txt")).Item1);
            Assert.True((await api.RestoreMachineConfig(file)).Item1);
            Assert.True((await api.GetFile(Path.Combine(local, "back.txt"), "TM_SERVER/TMS/backup-test.txt")).Item1);
            Assert.Equal("настройка", await File.ReadAllTextAsync(Path.Combine(local, "back.txt")));
        }
        finally
        {
            Tms.Disconnect(cid);
            Directory.Delete(local, true);
        }
    }

    [Fact]
    public async Task Journals_KeepSignInsAndChanges_AndNeedTheirRights()
    {
        SignIn("operator", "no such password");
        var (admin, adminApi) = SignIn("admin", "adm");
        var (op, opApi) = SignIn("operator", "op");
        try
        {
            var security = await adminApi.GetSecurityLog(100, SLogReadDirection.Backward, int.MaxValue, null, null);
            Assert.Contains(security, r => r.Body.Contains("Отказ во входе пользователя operator"));
            await adminApi.SaveFullMSTree((await adminApi.LoadFullMSTree()).Item1);
            var admins = await adminApi.GetAdministratorLog(1, SLogReadDirection.Backward, int.MaxValue, null, null);
            Assert.Equal("Сохранено дерево главной службы", Assert.Single(admins).Body);

            await Assert.ThrowsAnyAsync<TmNativeException>(() =>
                opApi.GetSecurityLog(100, SLogReadDirection.Backward, int.MaxValue, null, null));
            Assert.NotEmpty(await opApi.GetTmServersLog(100, DateTime.Now.AddHours(-1), null));
            Assert.Empty(await opApi.GetTmServersLog(100, DateTime.Now.AddHours(1), null));
        }
        finally
        {
            Tms.Disconnect(admin);
            Tms.Disconnect(op);
        }
    }

    [Fact]
    public async Task Security_RightsAndPasswordsAreSetByTheSecurityAdministratorOnly()
    {
        var (admin, adminApi) = SignIn("admin", "adm");
        var (op, opApi) = SignIn("operator", "op");
        try
        {
            Assert.Contains("viewer", await adminApi.GetOikUsersStrings());
            Assert.Equal(1u, (await opApi.SecSetAccessMask("operator", "MS", 0xFF)).Item1);

            var rights = (uint)(MS_AccessRights.ReadConfig | MS_AccessRights.ReadAdminLog);
            Assert.Equal(0u, (await adminApi.SecSetAccessMask("viewer", "MS", rights)).Item1);
            Assert.Equal(rights, await adminApi.SecGetAccessMask("viewer", "MS"));
            var (viewer, viewerApi) = SignIn("viewer", "v");
            Assert.Equal(rights, (await viewerApi.GetComputerInfo()).AccessMask);
            Tms.Disconnect(viewer);

            Assert.Equal(1u, (await opApi.SecChangeUserPassword("admin", "x")).Item1);
            Assert.Equal(0u, (await adminApi.SecChangeUserPassword("viewer", "v2")).Item1);
            Assert.Equal(0, SignIn("viewer", "v").Cid);
            var (again, _) = SignIn("viewer", "v2");
            Assert.NotEqual(0, again);
            Tms.Disconnect(again);
            Assert.Equal(0u, (await adminApi.SecChangeUserPassword("viewer", "v")).Item1);
            Assert.Equal(1u, (await adminApi.SecChangeUserPassword("viewer", "")).Item1);

            var policy = await adminApi.SecGetUserPolicy("viewer");
            policy.MustChangePassword = true;
            Assert.Equal(0u, (await adminApi.SecSetUserPolicy("viewer", policy)).Item1);
            Assert.True((await adminApi.SecGetUserPolicy("viewer")).MustChangePassword);
            policy.MustChangePassword = false;
            await adminApi.SecSetUserPolicy("viewer", policy);
        }
        finally
        {
            Tms.Disconnect(admin);
            Tms.Disconnect(op);
        }
    }

    [Fact]
    public async Task Licence_KeyUploadAndInfoAreRefused()
    {
        var (cid, api) = SignIn("admin", "adm");
        var key = Path.Combine(Path.GetTempPath(), $"key-{Guid.NewGuid():N}.lic");
        await File.WriteAllTextAsync(key, "key");
        try
        {
            await Assert.ThrowsAnyAsync<TmNativeException>(() => api.PutLicenseKeyFile(key));
            await Assert.ThrowsAnyAsync<TmNativeException>(() => api.GetLicenseInfo());
            await Assert.ThrowsAnyAsync<TmNativeException>(() => api.SetLicenseKeyCom(new TmLicenseKey(LicenseKeyType.Soft, 0)));
        }
        finally
        {
            Tms.Disconnect(cid);
            File.Delete(key);
        }
    }

    [Fact]
    public async Task Delta_TracesTheChangesOfAComponent()
    {
        var received = new List<string>();
        TmNativeCallback callback = (size, buffer, _) =>
        {
            var bytes = new byte[size];
            Marshal.Copy(buffer, bytes, 0, size);
            lock (received) received.Add(Encoding.UTF8.GetString(bytes));
        };
        var delta = Tms.DeltaConnect(Tms.EncodeCredentials("127.0.0.1", "admin", "adm"), "dnt$TMS", "<Oik-Webadmin>", callback, IntPtr.Zero);
        var api = new DeltaApi();
        api.SetCid(delta);
        var writer = server.Connect("operator", "op");
        try
        {
            var component = Assert.Single(await api.GetComponents());
            await Assert.ThrowsAnyAsync<TmNativeException>(() => api.TraceComponent(component, DeltaTraceTypes.Logical));
            await api.RegisterTracer();
            await api.TraceComponent(component, DeltaTraceTypes.Logical);
            var tms = new TmsApi();
            tms.SetCid(writer);
            var value = await tms.GetAnalog(1, 2, 4);
            await tms.SetAnalog(1, 2, 4, value + 1);
            for (var i = 0; i < 50 && received.Count == 0; i++) await Task.Delay(100);
            lock (received) Assert.Contains(received, m => m.StartsWith("TR4;") && m.Contains("Delta::Канал 1 КП 2"));
            await api.StopTrace();
            await api.UnRegisterTracer();
            // the change leaves the time window of the other tests' event checks
            await Task.Delay(1100);
        }
        finally
        {
            Tms.Disconnect(writer);
            Tms.Disconnect(delta);
        }
    }
}
