/*
 * View that receives a loaded LightSideScreen model and exposes its dialog element.
 */
using System.Windows;
using AppBaseNs.UiServices;

namespace AppBaseNs.Interfaces;

internal interface ILightSideScreenView
{
    void OnModelLoaded(LightSideScreen viewModel);
    FrameworkElement DialogElement { get; }
}
