/*
 * Runs the OPC UA client as a console process. It builds the infrastructure from the TM
 * command-line arguments and hands it to a worker, which is run only if Init succeeds and is
 * terminated in either case. The Ctrl-C, process-exit and domain-unload handlers all go through
 * StopHandler to signal the worker's stop event.
 */
#region

using Belbeno.Oik.OpcUaCli.Worker;
using Belbeno.Oik.Tm.Helpers;
using Opc.Ua;
using Opc.Ua.Configuration;

#endregion

namespace Belbeno.Oik.OpcUaClient;

public class Program
{
    /// <summary>
    /// Native stop-event handle, zero until Init succeeds; StopHandler signals nothing while it is
    /// zero.
    /// </summary>
    private static nint StopEventHandle;

    public static void Main(string[] args)
    {
        var tm = Tms.ParseTmCommandLineArguments();
        var infra = new Infrastructure
        {
            MachineName = tm.Host,
            PipeName = tm.TmServer,
            UserName = tm.User,
            Password = tm.Password,
            ConfigPath = tm.ConfigPath,
            ConfigIndex = tm.ConfigIndex,
            Application = new ApplicationInstance
            {
                ApplicationName = Infrastructure.ApplicationName,
                ApplicationType = ApplicationType.Client,
                ConfigSectionName = Infrastructure.ApplicationName,
            },
        };
        Console.CancelKeyPress += Console_CancelKeyPress;
        AppDomain.CurrentDomain.ProcessExit += DefaultAD_ProcessExit;
        AppDomain.CurrentDomain.DomainUnload += DefaultAD_DomainUnload;

        var worker = new OpcUaCliWorker(infra);
        if (worker.Init())
        {
            // Stored only after a successful Init, so a stop request arriving earlier is ignored.
            StopEventHandle = infra.StopEventHandle;
            worker.Run();
        }
        // Reached whether Init failed or Run returned.
        worker.Terminate();
    }

    private static void StopHandler()
    {
        // A zero handle means no stop event exists yet, so nothing is signalled.
        if (StopEventHandle.ToInt64() != 0) Tms.Native.PlatformSetEvent(StopEventHandle);
    }

    private static void Console_CancelKeyPress(object? sender, ConsoleCancelEventArgs e) // ctrl-c
    {
        Console.WriteLine(e.SpecialKey);
        // Ctrl-Break is only printed; its Cancel stays false, so the default termination proceeds.
        if (e.SpecialKey == ConsoleSpecialKey.ControlC)
        {
            StopHandler();
            // Cancelling keeps the process alive so the signalled event can drive an orderly stop
            // instead of an abrupt termination.
            e.Cancel = true;
        }
    }

    public static void DefaultAD_DomainUnload(object? sender, EventArgs e)
    {
        Console.WriteLine("DomainUnload\n");
        StopHandler();
    }

    private static void DefaultAD_ProcessExit(object? sender, EventArgs e)
    {
        Console.WriteLine("ProcessExit\n");
        StopHandler();
    }
}
