/*
 * Internal view contract given its LightSideScreen model and exposing the WPF element that hosts
 * the dialog.
 */
using System.Windows;

namespace AppBaseNs.UiServices;

interface ILightSideScreenView
{
    void OnModelLoaded(LightSideScreen viewModel);
    FrameworkElement DialogElement { get; }
}
