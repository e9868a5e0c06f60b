/*
 * Holds one registered side panel entry: its id, side, display flags and the means to build its
 * document, either a factory or a delegate. The document is built lazily on first show or
 * GetDocument, attached to the owning SideScreen, and kept until DisposeDocument detaches it; a
 * later show then builds a fresh one. SideScreen drives OnShow and OnHide, and each raises
 * StateChangedEvent with the new open state.
 */
using System;
using Caliburn.Micro;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.Interfaces;
using AppBaseNs.UiServices;
using Belbeno.Oik.Utils.Services;

namespace AppBaseNs.UiServices
{
    public class SideScreenItem
    {
        private ISideDocument? _document;

        public SideScreen Owner { get; }

        public string ItemId { get; }

        public Sides Side { get; }

        private InfrastructureNs.IDocFactory? DocFactory { get; }

        private Func<ISideDocument>? DocCreateDelegate { get; }

        public string Caption { get; set; }

        public SideItemFlags Flags { get; set; }

        public SideItemMarginType MarginType { get; set; }

        public ISideDocument? Document => _document;

        public bool IsOpened { get; private set; }

        public EventHandlerCollection<bool, object> StateChangedEvent { get; } = new();

        /// <summary>
        /// Flag helpers; AddItemCore defaults Flags to UsesCloseButton alone.
        /// </summary>
        public bool StaysOpen => Flags.HasFlag(SideItemFlags.StaysOpen);

        public bool UsesHeader => Flags.HasFlag(SideItemFlags.UsesHeader);

        public bool UsesMaximizeButton => Flags.HasFlag(SideItemFlags.UsesMaximizeButton);

        public bool UsesCloseButton => Flags.HasFlag(SideItemFlags.UsesCloseButton);

        public bool MaximizedOnShow => Flags.HasFlag(SideItemFlags.MaximizedOnShow);

        public SideScreenItem(SideScreen owner, string itemId, Sides side,
            InfrastructureNs.IDocFactory? docFactory, Func<ISideDocument>? docCreateDelegate)
        {
            Owner = owner;
            ItemId = itemId;
            Side = side;
            DocFactory = docFactory;
            DocCreateDelegate = docCreateDelegate;
        }

        /// <summary>
        /// Goes through the owner, so dialogs open on the owner still block it.
        /// </summary>
        public void Show()
        {
            Owner.ShowPanelCore(this);
        }

        /// <summary>
        /// Returns false without raising the event when no document exists or the document's own
        /// OnShow declines; on success the document is activated and its view refreshed.
        /// </summary>
        internal bool OnShow()
        {
            EnsureDocument();

            if (_document == null) return false;

            if (!_document.OnShow()) return false;

            _document.Activate();
            _document.RefreshView();
            IsOpened = true;

            StateChangedEvent.Raise(true, null);

            return true;
        }

        internal void OnHide()
        {
            _document?.Deactivate(close: false);
            IsOpened = false;

            StateChangedEvent.Raise(false, null);
        }

        public ISideDocument? GetDocument()
        {
            EnsureDocument();
            return _document;
        }

        private void EnsureDocument()
        {
            if (_document != null) return;

            // The factory result is used only if it is an ISideDocument; otherwise the delegate is
            // tried. With neither, ThrowIfNull throws ArgumentNullException.
            var doc = DocFactory?.MakeDocument() as ISideDocument
                        ?? DocCreateDelegate?.Invoke();

            ArgumentNullException.ThrowIfNull(doc, nameof(doc));

            // Every built document must also implement IDocumentBaseInternal, or the cast throws;
            // it is marked as owned by the side screen, with the owner as parent.
            var docInternal = (IDocumentBaseInternal)doc;
            docInternal.OwnerType = DocumentOwnerType.SideScreen;
            docInternal.Parent = Owner;

            _document = doc;
        }

        public void Dispose()
        {
            DisposeDocument();
        }

        /// <summary>
        /// Deactivates with close, detaches owner type and parent, and clears the field so the item
        /// can build a new document later.
        /// </summary>
        public void DisposeDocument()
        {
            if (_document != null)
            {
                var docInternal = (IDocumentBaseInternal)_document;
                _document.Deactivate(close: true);
                docInternal.OwnerType = DocumentOwnerType.None;
                docInternal.Parent = null;
                _document = null;
            }
        }
    }
}
