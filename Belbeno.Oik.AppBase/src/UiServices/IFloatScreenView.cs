/*
 * Internal view contract given its FloatScreen model and exposing the WPF element that hosts the
 * dialog.
 */
using System.Windows;

namespace AppBaseNs.UiServices;

interface IFloatScreenView
{
    void OnModelLoaded(FloatScreen viewModel);
    FrameworkElement DialogElement { get; }
}
