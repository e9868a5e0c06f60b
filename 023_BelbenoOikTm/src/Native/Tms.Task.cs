using System.Text.Json.Nodes;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Native.Interfaces;

namespace Belbeno.Oik.Tm.Helpers;

public static partial class Tms
{
    /// <summary>
    /// The TM arguments of this process's command line.
    /// </summary>
    public static TmCommandLineConfiguration ParseTmCommandLineArguments()
        => ParseTmCommandLineArguments(Environment.GetCommandLineArgs().Skip(1).ToArray());

    private static TmCommandLineConfiguration ParseTmCommandLineArguments(string[] args)
    {
        var configuration = new TmCommandLineConfiguration();
        for (var i = 0; i + 1 < args.Length; i++)
        {
            var value = args[i + 1];
            switch (args[i])
            {
                case "--host": configuration.Host = value; break;
                case "--server": configuration.TmServer = value; break;
                case "--user": configuration.User = value; break;
                case "--password": configuration.Password = value; break;
                case "--config": configuration.ConfigPath = value; break;
                case "--config-index": configuration.ConfigIndex = int.TryParse(value, out var index) ? index : 0; break;
                default: continue;
            }
            i++;
        }
        return configuration;
    }

    /// <summary>
    /// Starts a task: the native library, its registration with the stop event, its connection.
    /// Returns the connection id and the stop event.
    /// </summary>
    public static (int, IntPtr) InitializeAsTaskSimple(TmOikTaskOptions taskOptions, TmInitializeOptions options)
    {
        InitNativeLibrary();
        var (_, stopEventHandle) = RegisterOikTaskProcess();
        SetUserCredentials(options.User, options.Password);
        var cid = Connect(options.Host, options.TmServer, options.ApplicationName,
            options.TmCallback ?? EmptyTmCallbackDelegate, options.TmCallbackParameters);
        return (cid, stopEventHandle);
    }

    /// <summary>
    /// The user of the connection with the permissions the server grants; null without a link.
    /// </summary>
    public static TmUserInfo GetUserInfo(int cid, string tmServer)
    {
        if (!IsConnected(cid)) return null;
        var result = NativeImpl.Call(cid, "userinfo", new JsonObject { ["server"] = tmServer });
        var rights = (TmAccessRights)result["rights"]!.GetValue<uint>();
        var admin = rights.HasFlag(TmAccessRights.Admin);
        var permissions = new char[Enum.GetValues<TmUserPermissions>().Max(p => (int)p) + 1];
        for (var i = 0; i < permissions.Length; i++)
        {
            var granted = admin || (TmUserPermissions)i switch
            {
                TmUserPermissions.Telecontrol or TmUserPermissions.GroupTelecontrol => rights.HasFlag(TmAccessRights.Telecontrol),
                TmUserPermissions.Ack => rights.HasFlag(TmAccessRights.Acknowledge),
                TmUserPermissions.SimulateStatusChanges or TmUserPermissions.SimulateGroupStatusChanges => rights.HasFlag(TmAccessRights.SetStatus),
                TmUserPermissions.SetAnalogManually or TmUserPermissions.SetGroupAnalogManually => rights.HasFlag(TmAccessRights.SetAnalog),
                TmUserPermissions.BlockManually => rights.HasFlag(TmAccessRights.ChangeFlags),
                _ => false,
            };
            permissions[i] = granted ? '1' : '0';
        }
        return new TmUserInfo(result["id"]!.GetValue<int>(), result["name"]!.GetValue<string>(),
            result["group"]!.GetValue<string>(), 0, new string(permissions));
    }

    /// <summary>
    /// Whether the user of the connection must change the password.
    /// </summary>
    public static TmPasswordNeedsChangeResult CheckIfPasswordNeedsChange(int cid)
    {
        try
        {
            return NativeImpl.Call(cid, "passwordstate")["mustChange"]!.GetValue<bool>()
                ? TmPasswordNeedsChangeResult.Yes
                : TmPasswordNeedsChangeResult.No;
        }
        catch (TmNativeException e)
        {
            PrintError(e.Message);
            return TmPasswordNeedsChangeResult.Failed;
        }
    }
}
