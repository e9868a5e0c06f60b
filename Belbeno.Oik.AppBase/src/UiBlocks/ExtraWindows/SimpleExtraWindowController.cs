/*
 * Builds the plain WPF extra window with default chrome and the main window as owner. It adapts
 * that window's Closing and Closed events to the base class's close handling. Closes are reported
 * as happening inside Close(), so OwnerDeactivated resets its flags right after calling it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using AppBaseNs.Interfaces;

namespace AppBaseNs.UiBlocks.ExtraWindows
{
    //---------------------------------------------------------

    public class SimpleExtraWindowController : ExtraWindowControllerBase, IExtraWindowController
    {
        private SimpleExtraWindow _window;

        public SimpleExtraWindowController(IWorkspaceHolder owner) : base(owner)
        {
        }

        protected override bool IsClosedDeferred() => false;

        protected override IExtraWindow CreateWindowCore()
        {
            _window = new SimpleExtraWindow(Owner) {
                SnapsToDevicePixels = true,
                WindowStartupLocation = ((IWorkspaceHolderInternal)Owner).WindowStartupLocation
            };

            // The main window becomes the owner, which keeps this window above it.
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
            base.WindowClosed(sender, ea);

            // After the base handling runs, the reference is dropped only when ChopTheDead is on.
            if (JoFeature.ChopTheDead.IsEnabled)
                _window = null;
        }

        private void WindowClosing(object sender, CancelEventArgs e)
        {
            // Converts the bool to bool? and back again; a null result means the close goes ahead.
            var cancel = new bool?(e.Cancel);
            WindowClosing(ref cancel);
            e.Cancel = cancel == true;
        }
    }
}
