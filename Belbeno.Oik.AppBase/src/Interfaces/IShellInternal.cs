/*
 * Extends IShell for code inside the assembly, adding access to its SplitManager.
 */
using AppBaseNs.UiBlocks.ShellSplit;
using Caliburn.Micro;


namespace AppBaseNs.Interfaces
{
    internal interface IShellInternal : IShell
    {
        SplitManager SplitManager { get; }
    }
}
