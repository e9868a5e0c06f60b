/*
 * Builds the metro-style extra window with the minimize button hidden and the main window as
 * owner. It adapts that window's Closing and Closed events to the base class's close handling, and
 * reports closes as happening inside Close().
 */
using System;
using System.ComponentModel;
using System.Windows;
using AppBaseNs.Interfaces;

namespace AppBaseNs.UiBlocks.ExtraWindows
{
    //---------------------------------------------------------

    public class MetroExtraWindowController : ExtraWindowControllerBase, IExtraWindowController
    {
        private ExtraWindow _window;

        public MetroExtraWindowController(IWorkspaceHolder owner) : base(owner)
        {
        }

        protected override bool IsClosedDeferred() => false;

        protected override IExtraWindow CreateWindowCore()
        {
            _window = new ExtraWindow(Owner) {
                ShowMinButton = false,
                ShowMaxRestoreButton = true,
                SnapsToDevicePixels = true,
                WindowStartupLocation = ((IWorkspaceHolderInternal)Owner).WindowStartupLocation
            };

            // Making the main window the owner keeps this window above it and ties it to the main
            // window's minimize and close.
            _window.Owner = Application.Current.MainWindow;

            return _window;
        }

        //---

        protected override void WireWindow()
        {
            _window.Closing += WindowClosing;
            _window.Closed += WindowClosed;
        }

        protected override void UnWireWindow()
        {
            _window.Closed -= WindowClosed;
            _window.Closing -= WindowClosing;
        }

        //---

        private void WindowClosed(object sender, EventArgs ea)
        {
            // Runs the base close logic first; the window reference is dropped afterwards only
            // when ChopTheDead is on.
            base.WindowClosed(sender, ea);

            if (JoFeature.ChopTheDead.IsEnabled)
                _window = null;
        }

        private void WindowClosing(object sender, CancelEventArgs e)
        {
            // Converts the plain bool from WPF into the nullable form the base expects; a null
            // result maps back to false, which lets the close go ahead.
            var cancel = new bool?(e.Cancel);
            WindowClosing(ref cancel);
            e.Cancel = cancel == true;
        }
    }
}
