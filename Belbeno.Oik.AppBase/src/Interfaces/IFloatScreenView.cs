/*
 * The view side of a FloatScreen, which receives its model and exposes the dialog element.
 */
using System.Windows;
using AppBaseNs.UiServices;

namespace AppBaseNs.Interfaces
{
    internal interface IFloatScreenView
    {
        void OnModelLoaded(FloatScreen viewModel);
        FrameworkElement DialogElement { get; }
    }
}
