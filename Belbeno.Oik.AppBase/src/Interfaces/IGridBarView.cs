/*
 * A grid bar view that exposes its control panel and resources and receives the loaded model.
 */
using System.Windows;
using AppBaseNs.UiBlocks.GridBarNs;

namespace AppBaseNs.Interfaces
{
    internal interface IGridBarView
    {
        GridBarControlPanel Grid { get; }
        void OnModelLoaded(IGridBar viewModel);
        ResourceDictionary Resources { get; }
    }
}
