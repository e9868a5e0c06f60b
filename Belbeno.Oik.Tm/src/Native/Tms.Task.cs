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
        var permissions = TmUserPermissions.None;
        if (rights.HasFlag(TmAccessRights.Telecontrol))
            permissions |= TmUserPermissions.Telecontrol | TmUserPermissions.GroupTelecontrol;
        if (rights.HasFlag(TmAccessRights.Acknowledge))
            permissions |= TmUserPermissions.Ack;
        if (rights.HasFlag(TmAccessRights.SetStatus))
            permissions |= TmUserPermissions.SimulateStatusChanges | TmUserPermissions.SimulateGroupStatusChanges;
        if (rights.HasFlag(TmAccessRights.SetAnalog))
            permissions |= TmUserPermissions.SetAnalogManually | TmUserPermissions.SetGroupAnalogManually;
        if (rights.HasFlag(TmAccessRights.ChangeFlags))
            permissions |= TmUserPermissions.BlockManually;
        if (rights.HasFlag(TmAccessRights.Admin))
            permissions = (TmUserPermissions)Enum.GetValues<TmUserPermissions>().Aggregate(0u, (all, p) => all | (uint)p);
        return new TmUserInfo(result["id"]!.GetValue<int>(), result["name"]!.GetValue<string>(),
            result["group"]!.GetValue<string>(), 0, permissions);
    }

    /// <summary>
    /// Whether the server's licence lets this client work on this platform; a refusal or a failure is a no.
    /// </summary>
    public static bool IsClientLicensed(int cid)
    {
        try
        {
            var platform = OperatingSystem.IsWindows() ? "windows" : "linux";
            var result = NativeImpl.Call(cid, "cfs.licence", new JsonObject { ["action"] = "client", ["platform"] = platform });
            return result["granted"]?.GetValue<bool>() == true;
        }
        catch (Exception)
        {
            return false;
        }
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
            return TmPasswordNeedsChangeResult.Error;
        }
    }
}
