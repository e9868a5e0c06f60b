/*
 * Builds the Telerik-based extra window: restricted, without a minimize button and owned by the
 * main window. It routes that window's PreviewClosed and Closed events into the base class's close
 * handling. It reports closes as deferred, so OwnerDeactivated keeps its flags set until the
 * window's own closing events arrive.
 */
using System;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Data;
using AppBaseNs.Interfaces;

namespace AppBaseNs.UiBlocks.ExtraWindows
{
    //---------------------------------------------------------

    public class RadExtraWindowController : ExtraWindowControllerBase, IExtraWindowController
    {
        private RadExtraWindow _window;

        public RadExtraWindowController(IWorkspaceHolder owner) : base(owner)
        {
        }

        /// <summary>
        /// Tells OwnerDeactivated not to reset _actuallyClosing and _closingFromModel right after
        /// Close, since the closing events of this window are handled as arriving later.
        /// </summary>
        protected override bool IsClosedDeferred() => true;

        protected override IExtraWindow CreateWindowCore()
        {
            _window = new RadExtraWindow(Owner) {
                IsRestricted = true,
                HideMinimizeButton = true,
                HideMaximizeButton = false,
                SnapsToDevicePixels = true,
                WindowStartupLocation = ((IWorkspaceHolderInternal)Owner).WindowStartupLocation
            };

            // The main window becomes the owner, so this window stays above it.
            _window.Owner = Application.Current.MainWindow;

            return _window;
        }

        //---

        protected override void WireWindow()
        {
            _window.PreviewClosed += WindowPreviewClosed;
            _window.Closed += WindowClosed;
        }

        protected override void UnWireWindow()
        {
            _window.Closed -= WindowClosed;
            _window.PreviewClosed -= WindowPreviewClosed;
        }

        //---

        private void WindowClosed(object sender, EventArgs ea)
        {
            base.WindowClosed(sender, ea);
        }

        private void WindowPreviewClosed(object sender, WindowPreviewClosedEventArgs e)
        {
            var cancel = e.Cancel;
            WindowClosing(ref cancel);
            // Cancel on PreviewClosed is already nullable, so it is passed through unchanged; a
            // true result after the base call stops the close.
            e.Cancel = cancel;
        }
    }
}
