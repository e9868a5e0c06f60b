/*
 * Document combining widget, cell, overlay, tile and command contracts, plus toasts.
 */
using System.Windows.Input;

namespace AppBaseNs.Interfaces;

public interface ILightDocument : IWidget, ICellDocument, IOverlayDocument, ICommand, ITileDocument
{
    void ShowToast       (string content);
    void ShowToastError  (string content);
}
