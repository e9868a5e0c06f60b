/*
 * A Caliburn.Micro conductor that keeps all bar items active together and forwards their lifecycle
 * to each item's Document. Activation activates every document. Deactivation deactivates each
 * document and, when closing, detaches it by resetting OwnerType and Parent. EnsureItem attaches
 * incoming documents to this container as bar-owned. Two flags make ActivateItem ignore calls made
 * during close or during another activation.
 */
using System;
using Caliburn.Micro;
using System.Linq;
using System.Windows.Media.Effects;
using System.Xml.Serialization;
using AppBaseNs.Interfaces;
using Tin.Core;
using Belbeno.Oik.Utils;

namespace AppBaseNs.UiBlocks.GridBarNs {
    internal sealed class GridBarItemContainer : SyncAllActiveConductor<IGridBarItem>, IConductor {
        private readonly GridBar _owner;
        /// <summary>
        /// True only while OnDeactivate runs, so ActivateItem calls made during deactivation are
        /// ignored.
        /// </summary>
        private bool _closing;
        /// <summary>
        /// Guards against a nested ActivateItem call made while a document is being activated.
        /// </summary>
        private bool _activateItemGuard;

        public GridBarItemContainer(GridBar owner) {
            _owner = owner;
            Parent = owner;
        }

        #region [ form override ]

        protected override void OnActivate() {
            base.OnActivate();
            Items.ForEach(it => {
                ((IActivate)it.Document)?.Activate();
            });
        }

        protected override void OnDeactivate(bool close) {
            // The finally block resets _closing even if an item's deactivation throws.
            _closing = close;
            try {
                Items.ForEach(it => {
                    OnDeactivateItem(it, close);
                });
                base.OnDeactivate(close);
            } finally {
                _closing = false;
            }
        }

        /// <summary>
        /// Left empty, so the base conductor's view-attach handling does not run.
        /// </summary>
        protected override void OnViewAttached(object view, object context) {
        }

        protected override void OnViewLoaded(object view) {
        }

        protected override IGridBarItem EnsureItem(IGridBarItem newItem) {
            newItem = base.EnsureItem(newItem);
            // Marks the document as bar-owned and sets Parent only when it differs from this
            // container.
            if (newItem.Document is IDocumentBaseInternal doc) {
                doc.OwnerType = DocumentOwnerType.Bar;
                if (doc.Parent != this) {
                    doc.Parent = this;
                }
            }
            return newItem;
        }
        #endregion

        #region [ item handling ]

        public override void ActivateItem(IGridBarItem item) {
            if (_closing || _activateItemGuard) {
                return;
            }

            _activateItemGuard = true;
            try {
                base.ActivateItem(item);
                // A null item still goes through the base call before returning.
                if (item == null) {
                    return;
                }
                IActivate? activateItem = item.Document;
                if (activateItem == null) {
                    return;
                }
                activateItem.Activate();
            } finally {
                _activateItemGuard = false;
            }
        }

        /// <summary>
        /// Explicit IConductor member that runs synchronously and returns a completed task.
        /// </summary>
        Task IConductor.DeactivateItemAsync(object item, bool close, CancellationToken cancellationToken) { DeactivateItem(item, close); return Task.CompletedTask; }
        /// <summary>
        /// Accepts a bar item, or, when closing, a bare ICellDocument found in Items, which the
        /// owner then removes. Anything else throws SystemException.
        /// </summary>
        private void DeactivateItem(object item, bool close) {
            if ( item is not IGridBarItem bitem) {
                if ( close ) {
                    if (item is ICellDocument cdoc) {
                        var found = FindItem(cdoc);
                        if ( found != null ) {
                            _owner.RemoveItem(found, true);
                            return;
                        }
                    }
                }
                throw new SystemException("ERROR");
            }
            DeactivateItem(bitem, close);
        }
        public IGridBarItem FindItem(ICellDocument doc) {
            // Matches by Document reference; returns null when no item holds doc.
            return Items.FirstOrDefault(item => item.Document == doc);
        }
        public override void DeactivateItem(IGridBarItem item, bool close) {
            // The document is deactivated before the base conductor processes the item.
            OnDeactivateItem(item, close);
            base.DeactivateItem(item, close);
        }

        private void OnDeactivateItem(IGridBarItem item, bool close) {
            var doc = item?.Document;
            if (doc == null) {
                return;
            }
            doc.Deactivate(close);

            // When not closing, the document stays attached with its owner type and parent.
            if (!close) {
                return;
            }

            if (doc is IDocumentBaseInternal docc) {
                docc.OwnerType = DocumentOwnerType.None;
                docc.Parent = null;
            }
        }
        #endregion
    }
}
