/*
 * Drives the single popup panel owned by a PopupManager. OnShow copies a PopupManagerItem's
 * document and header settings, sizes and positions the popup in absolute screen coordinates from
 * the shell's top and tab grids, and opens it inside a BeginInit/EndInit batch on the panel view.
 * Refresh then publishes the plain-field properties, which raise no change notification of their
 * own. OnHide closes the popup and drops the document, while OnClear only drops it.
 */
using Caliburn.Micro;
using Serilog.Events;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Tin.Core;
using Tin.Core.Commands;
using AppBaseNs;
using AppBaseNs.Interfaces;

namespace AppBaseNs.UiBlocks.Popups
{
    public class PopupPanelViewModel : SyncScreen, IPopupPanel
    {
        /// <summary>
        /// Width in device-independent units, also used to offset the popup leftward from the
        /// grid's right edge.
        /// </summary>
        private const double DefaultPopupWidth = 400;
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
            get { return _document; }
            private set { this.SetPropertyValue(ref _document, value); }
        }

        public double PopupWidth { get { return _popupWidth; } }
        public double PopupMaxHeight { get { return _popupMaxHeight; } }
        public string Caption { get { return _caption; } }
        public bool UsesHeader { get { return _usesHeader; } }
        public bool UsesCloseButton { get { return _usesCloseButton; } }
        /// <summary>
        /// An in-place close button appears only when there is no header to carry it.
        /// </summary>
        public bool UsesCloseButtonInPlace { get { return _usesCloseButton && !_usesHeader; } }

        public PopupPanelViewModel(PopupManager manager)
        {
            Manager = manager;
            CloseCommand = new RelayCommand(o => Manager.HidePanel());
        }

        internal void OnShow(PopupManagerItem item)
        {
            JoLog.Write(LogEventLevel.Information, 11, 10, () => "PopupPanelViewModel OnShow(" + item?.ItemId + ")");

            // A null item is only logged; the popup keeps whatever state it had.
            if (item == null)
                return;

            Popup popup = Manager.Popup;
            Manager.Shell.SidePanelManager.HideInstantPanel();
            Manager.PanelView.BeginInit();
            try
            {
                Document = item.Document;

                Grid shellTopGrid = Manager.ShellTopGrid;
                // Caps the bar at the top grid's height: with BarCellLength 40 and a 30-high grid,
                // barLength is 30.
                double barLength = Math.Min(shellTopGrid.ActualHeight, CoreVars.BarCellLength);
                // Lets the popup run from under the bar to the bottom of the tab grid: tab 600,
                // top 50, bar 40 gives 610.
                _popupMaxHeight = Manager.ShellTabGrid.ActualHeight + shellTopGrid.ActualHeight - barLength;
                _popupWidth = DefaultPopupWidth;

                shellTopGrid.PointToScreen(new Point(0, 0));
                shellTopGrid.PointToScreen(new Point(shellTopGrid.ActualWidth, shellTopGrid.ActualHeight));
                // The top-left corner sits popup-width left of the grid's right edge at bar depth;
                // a 1200-wide grid gives x = 800, so the popup's right edge lines up with the
                // grid.
                Point p0 = shellTopGrid.PointToScreen(new Point(shellTopGrid.ActualWidth - PopupWidth, barLength));
                // PointToScreen yields device pixels, while Popup offsets are in DIPs; at 150%
                // scaling, 1500 pixels become 1000.
                Point rc = PresentationSource.FromVisual(shellTopGrid).CompositionTarget.TransformFromDevice.Transform(p0);

                _caption = item.Caption;
                _usesHeader = item.UsesHeader;
                _usesCloseButton = item.UsesCloseButton;

                // Absolute placement with no target makes the offsets relative to the screen
                // origin.
                popup.Placement = PlacementMode.Absolute;
                popup.PlacementTarget = null;
                popup.HorizontalOffset = rc.X;
                popup.VerticalOffset = rc.Y;
                popup.StaysOpen = item.StaysOpen;
                popup.StaysOpen = false;
                popup.IsOpen = true;
            }
            finally
            {
                // Keeps BeginInit and EndInit balanced even if reading layout or opening the popup
                // throws.
                Manager.PanelView.EndInit();
            }

            Refresh();
        }

        internal void OnHide()
        {
            JoLog.Write(LogEventLevel.Information, 11, 10, () => "PopupPanelViewModel OnHide()");
            // The popup is closed before the document is cleared.
            Manager.Popup.IsOpen = false;
            OnClear();
        }

        internal void OnClear()
        {
            Document = null;
        }
    }
}
