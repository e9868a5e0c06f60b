/*
 * Declares the routed command used to close an overlay.
 */
using System.Windows.Input;

namespace AppBaseNs.ShellServices;

public static class MyCommands
{
    public static RoutedUICommand CloseOverlay = new("Close Overlay", "CloseOverlay", typeof(MyCommands));
}
