#region

using Belbeno.Oik.Tm.Helpers;

#endregion

namespace Belbeno.Oik.OpcUaClient;

public class Program
{
    private static nint StopEventHandle;

    private static void StopHandler()
    {
        // A zero handle means no stop event exists yet, so nothing is signalled.
        if (StopEventHandle.ToInt64() != 0) Tms.Native.PlatformSetEvent(StopEventHandle);
    }

    private static void Console_CancelKeyPress(object? sender, ConsoleCancelEventArgs e) // ctrl-c
    {
        Console.WriteLine(e.SpecialKey);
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
