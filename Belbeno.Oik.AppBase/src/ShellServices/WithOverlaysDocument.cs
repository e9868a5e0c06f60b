/*
 * Base document that owns a container of overlay documents and tracks which overlay has focus. The
 * container follows the document's lifecycle: it activates after the base and deactivates before
 * it. Setting the focused overlay activates it in the container. OnRemoveOverlay clears the focus
 * only when it receives the focused overlay. Both paths raise the property change and
 * FocusedOverlayChanged.
 */
using System;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Belbeno.Oik.Utils;

namespace AppBaseNs.ShellServices
{
    public abstract class WithOverlaysDocument : Document, IWithOverlaysDocument
    {
        private readonly OverlayContainer _overlayContainer;

        protected WithOverlaysDocument()
        {
            // The container is given this document as its owner.
            _overlayContainer = new OverlayContainer(this);
        }


        protected override void OnActivate()
        {
            base.OnActivate();
            _overlayContainer.Activate();
        }

        protected override void OnDeactivate(bool close)
        {
            _overlayContainer.Deactivate(close);
            base.OnDeactivate(close);
        }


        public IObservableCollection<IOverlayDocument> Overlays => _overlayContainer.Items;

        private IOverlayDocument _focusedOverlay;
        public IOverlayDocument FocusedOverlay
        {
            get => _focusedOverlay;
            set
            {
                // Assigning the same instance again does nothing, so no repeated activation or
                // events occur.
                if (ReferenceEquals(_focusedOverlay, value))
                {
                    return;
                }
                _focusedOverlay = value;
                // The overlay is activated before listeners are notified.
                ActivateOverlayContainerItem(value);
                NotifyOfPropertyChange(() => FocusedOverlay);

                FocusedOverlayChanged?.Invoke(this, EventArgs.Empty);

            }
        }

        public event EventHandler FocusedOverlayChanged;

        /// <summary>The container closed an overlay: a focused one loses the focus.</summary>
        public void OnRemoveOverlay(IOverlayDocument item)
        {
            if (!ReferenceEquals(_focusedOverlay, item)) return;
            _focusedOverlay = null;
            NotifyOfPropertyChange(() => FocusedOverlay);
            FocusedOverlayChanged?.Invoke(this, EventArgs.Empty);
        }


        private void ActivateOverlayContainerItem(IOverlayDocument item)
        {
            _overlayContainer.ActivateItem(item);
        }

        public void AddOverlay(IOverlayDocument item)
        {
            // Adding is done by activating the item in the container and leaves the focus as it
            // was.
            ActivateOverlayContainerItem(item);
        }

        public void RemoveOverlay(IOverlayDocument item)
        {
            // Deactivates the item with close set to true; the focus field is not touched here.
            _overlayContainer.DeactivateItem(item, true);
        }

        public void RemoveOverlays()
        {
            // The container is closed as a whole, and any items still listed afterwards are
            // cleared. It is then activated again so new overlays can be added.
            _overlayContainer.Deactivate(true);
            if (_overlayContainer.Items.Count> 0)
            {
                GlobalUtil.ConsoleDebug("what a fuck");
                _overlayContainer.Items.Clear();
            }

            _overlayContainer.Activate();
        }

        public void ShowOverlays(bool visible)
        {
            // Only toggles Visible on each overlay; nothing is added, removed or refocused.
            foreach (var overlay in _overlayContainer.Items)
            {
                overlay.Visible = visible;
            }
        }
    }
}
