/*
 * Holds overlay documents for an owner and keeps each document's ownership and the owner's focus
 * in step with the collection. Documents get the OverlayContainer owner type when they enter. When
 * they leave through a Remove or Replace in Items, or when the container deactivates with close,
 * the owner is told and the document is detached. Two flags, each reset in a finally block, drop
 * ActivateItem calls made during a closing deactivation or from inside another activation. Each
 * processed activation makes the item the owner's focused overlay.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using Belbeno.Oik.Utils;

using Caliburn.Micro;
using Tin.Core;
using AppBaseNs.Interfaces;

namespace AppBaseNs.ShellServices
{
    internal sealed class OverlayContainer : SyncAllActiveConductor<IOverlayDocument>
    {
        /// <summary>
        /// Set as Parent in the constructor; receives OnRemoveOverlay for every closed item and
        /// FocusedOverlay after each activation.
        /// </summary>
        private readonly IOverlayContainerOwner _owner;
        /// <summary>
        /// True only for the span of a closing OnDeactivate, so that items cannot be re-activated
        /// while they are being torn down.
        /// </summary>
        private bool _closing;
        /// <summary>
        /// Re-entrancy guard: an ActivateItem reached while base.ActivateItem is still running
        /// returns at once instead of nesting.
        /// </summary>
        private bool _activateItemGuard;

        public OverlayContainer(IOverlayContainerOwner owner)
        {
            _owner = owner;
            Parent = _owner;

            // Only Remove and Replace are handled; other actions such as Add or Reset do not reach
            // the owner from this handler.
            this.Items.CollectionChanged += (s, e) =>
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Remove:
                    case NotifyCollectionChangedAction.Replace:
                        e.OldItems.OfType<IOverlayDocument>().Apply(it => this.OnDeactivateItem(it, true));
                        break;
                }
            };
        }

        protected override void OnActivate()
        {
            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            _closing = close;

            try
            {
                // With close false, OnDeactivateItem returns immediately, so the owner is notified
                // only on a closing deactivation.
                Items.ForEach(it => this.OnDeactivateItem(it, close));
                base.OnDeactivate(close);
            }
            finally
            {
                _closing = false;
            }
        }

        protected override IOverlayDocument EnsureItem(IOverlayDocument newItem)
        {
            // Documents that do not implement IDocumentBaseInternal pass through without an owner
            // type.
            if (newItem is IDocumentBaseInternal x)
            {
                x.OwnerType = DocumentOwnerType.OverlayContainer;
            }

            return base.EnsureItem(newItem);
        }


        public override void ActivateItem(IOverlayDocument item)
        {
            if (_closing || _activateItemGuard)
            {
                return;
            }

            // A null item or an item whose Parent is unset or already this container is accepted;
            // an item parented elsewhere throws before any state changes.
            if (item != null && item.Parent != null && item.Parent != this)
            {
                throw new SystemException("item has another parent");
            }

            _activateItemGuard = true;
            try
            {
                base.ActivateItem(item);
            }
            finally
            {
                _activateItemGuard = false;
            }
        }

        public override void DeactivateItem(IOverlayDocument item, bool close)
        {
            // A close reaches the owner through the collection removal, once the close guard allowed it.
            if (!close)
            {
                OnDeactivateItem(item, close);
            }

            base.DeactivateItem(item, close);
        }


        private void OnDeactivateItem(IOverlayDocument item, bool close)
        {
            if (item == null)
            {
                return;
            }

            if (!close)
            {
                return;
            }

            // The owner is told first, while the document still carries this container's owner
            // type and parent; both are reset afterwards.
            _owner.OnRemoveOverlay(item);

            // Special
            if (item is IDocumentBaseInternal x)
            {
                x.OwnerType = DocumentOwnerType.None;
                x.Parent = null;
            }
        }

        protected override void OnActivationProcessed(IOverlayDocument item, bool success)
        {
            // Runs whether or not activation succeeded, and item may be null; the owner's focus is
            // assigned only when it actually changes.
            if (_owner.FocusedOverlay != item)
            {
                _owner.FocusedOverlay = item;
            }

            base.OnActivationProcessed(item, success);
        }
    }
}
