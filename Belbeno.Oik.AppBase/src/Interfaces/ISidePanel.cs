/*
 * Read-only state of one side panel: WPF alignment and margin, visibility, the hosted document,
 * and the commands that toggle its size and close it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AppBaseNs.Interfaces;
using Caliburn.Micro;

namespace AppBaseNs.Interfaces
{
    public interface ISidePanel
    {
        HorizontalAlignment HorizontalAlignment { get; }

        VerticalAlignment VerticalAlignment { get; }

        Thickness Margin { get; }

        bool Visible { get; }

        IDocumentBase Document { get; }

        ICommand SizeToggleCommand { get; }

        ICommand CloseCommand { get; }
    }
}
