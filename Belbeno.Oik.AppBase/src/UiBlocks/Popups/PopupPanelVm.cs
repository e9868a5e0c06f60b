/*
 * View model for a shell popup panel, built around a manager that supplies the Popup, the panel
 * view and the grids used for sizing. OnShow takes an item and copies its document, caption and
 * flags. It then places and opens the popup against the top grid and finally calls Refresh. OnHide
 * closes the popup and then clears the document through OnClear.
 */
using System;
using System.Windows.Input;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Serilog.Events;

using Tin.Core;
using Tin.Core.Commands;

namespace AppBaseNs.UiBlocks.Popups;

public class PopupPanelVm : SyncScreen, IPopupPanel
{
    private const double DefaultPopupWidth= 400;
    private const double LinuxPixelTheft = 1;

    private IDocumentBase _document;
    private double _popupWidth;
    private double _popupMaxHeight;
    private string _caption;
    private bool _usesHeader;
    private bool _usesCloseButton;



    public ICommand CloseCommand { get; }


    public PopupManager Manager { get; }
    public IDocumentBase Document
    {
        get => _document;
        private set => this.SetPropertyValue(ref _document, value);
    }
    public double PopupWidth => _popupWidth;
    public double PopupMaxHeight => _popupMaxHeight;
    public string Caption => _caption;
    public bool UsesHeader => _usesHeader;
    public bool UsesCloseButton => _usesCloseButton;
    /// <summary>
    /// True only when a close button is wanted and no header is used.
    /// </summary>
    public bool UsesCloseButtonInPlace => _usesCloseButton && !_usesHeader;



    public PopupPanelVm(PopupManager manager)
    {
        Manager = manager;

        CloseCommand = new RelayCommand(o =>
        {
            Manager.HidePanel();
        }, null);
    }



    internal void OnShow(PopupManagerItem item)
    {
        JoLog.Write(LogEventLevel.Information, 11, 10, () => "PopupPanelVm OnShow(" + item?.ItemId + ")", null, false);

        // A null item is logged above and then ignored, leaving the current popup untouched.
        if (item == null)
        {
            return;
        }

        var popup = Manager.Popup;

        Manager.Shell.SidePanelManager.HideInstantPanel();

        // The finally block makes sure EndInit pairs with this call even if setup throws.
        Manager.PanelView.BeginInit();

        try
        {
            Document = item.Document;

            var grid = Manager.ShellTopGrid;

            _popupWidth = DefaultPopupWidth;
            _caption = item.Caption;
            _usesHeader = item.UsesHeader;
            _usesCloseButton = item.UsesCloseButton;

            var statusBarVisibleRemoved = Math.Min(grid.ActualHeight, CoreVars.BarCellLength); // КОСТЫЛЬ !!!
            // Example: with a top grid 1200 wide and the default width of 400, the popup's left
            // edge lands at 1200 − 400 − 1 = 799. Its right edge therefore sits 1 unit inside the
            // grid's right edge.
            var widthDifference = grid.ActualWidth - PopupWidth - LinuxPixelTheft;

            // Max height is the tab grid's height plus the top grid's height, minus the same
            // amount that is used as the vertical offset below.
            _popupMaxHeight = Manager.ShellTabGrid.ActualHeight + grid.ActualHeight - statusBarVisibleRemoved;

            popup.PlacementTarget = grid;
            popup.PlacementRectangle = System.Windows.Rect.Empty;
            // Together with the empty rectangle, RelativePoint places the popup's top-left corner
            // at the given offsets from the target grid's top-left corner.
            popup.Placement = System.Windows.Controls.Primitives.PlacementMode.RelativePoint;
            popup.VerticalOffset = statusBarVisibleRemoved;
            popup.HorizontalOffset = widthDifference;
            // With StaysOpen false, WPF closes the popup when the user clicks outside it.
            popup.StaysOpen = false;

            popup.IsOpen = true;
        }
        finally
        {
            Manager.PanelView.EndInit();
        }

        // The field-backed properties have no setters that notify, so the view only rereads them
        // through this call, made after every field is set.
        Refresh();
    }

    internal void OnHide()
    {
        JoLog.Write(LogEventLevel.Information, 11, 10, () => "PopupPanelVm OnHide()", null, false);

        Manager.Popup.IsOpen = false;

        // The document is dropped after closing, so the panel no longer holds the item's document.
        OnClear();
    }

    internal void OnClear()
    {
        Document = null;
    }


}
