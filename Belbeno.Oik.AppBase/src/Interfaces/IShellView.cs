/*
 * View contract behind the shell: the top and tab grids, a load hook that receives the internal
 * shell, tab header ordering, and split layout redraws.
 */
using System.Windows.Controls;


namespace AppBaseNs.Interfaces
{
    internal interface IShellView
    {
        Grid TopGrid { get; }

        Grid TabGrid { get; }

        void OnModelLoadedHook1(IShellInternal viewModel);

        void OrderCheckTabHeaders();

        void RedrawSplitLayout();
    }
}
