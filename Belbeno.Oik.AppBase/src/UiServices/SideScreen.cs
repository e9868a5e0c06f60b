/*
 * Hosts one side panel inside a workspace, showing either a registered item's document or the top
 * of a stack of local unmodal dialogs. Items are registered by id through AddItem, then shown,
 * toggled or hidden. Showing an item lazily builds its document through SideScreenItem and copies
 * the item's side, size, margin and header settings into the fields the view binds to. Dialogs
 * take precedence: the first dialog hides the open item and remembers it, each push or pop lays
 * the panel out again for the top dialog, and popping the last dialog reopens the remembered item.
 * ProceedSettings turns side and maximized state into alignments and sizes, and Refresh publishes
 * them.
 */
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Tin.Core.Commands;
using Belbeno.Oik.Utils;
using Belbeno.Oik.Utils.Services;

namespace AppBaseNs.UiServices
{
    /// <summary>
    /// At most one item is open at a time (_openedItem), and no item can be opened while _dialogs
    /// is non-empty.
    /// </summary>
    [ViewType(typeof(SideScreenView))]
    public class SideScreen : InnerScreen, ILocalUnmodalService, IDialogService, IDialogServiceInternal
    {
        private static readonly Thickness ZeroMargin = new Thickness(0, 0, 0, 0);
        private static readonly Thickness Top1Margin = new Thickness(0, 0, 0, 0);
        private static readonly Thickness Top2Margin = new Thickness(0, 0, 0, 0);

        /// <summary>
        /// Registered items keyed by item id; AddItemCore returns the existing entry for an id
        /// already present instead of adding a second one.
        /// </summary>
        private readonly Dictionary<string, SideScreenItem> _items = new Dictionary<string, SideScreenItem>();
        /// <summary>
        /// Open dialogs; the top one is the one shown, and while any remain ShowPanelCore refuses
        /// to open items.
        /// </summary>
        private readonly Stack<IDialogProxyInternal> _dialogs = new Stack<IDialogProxyInternal>();
        /// <summary>
        /// Set by SetSignalOfClearSpace and reset by every item or dialog show, so a show between
        /// the signal and ClearSpaceIfSignaled cancels the pending hide.
        /// </summary>
        private bool _gotClearSpaceSignal;
        private bool _visible;
        private bool _isMaximized;
        /// <summary>
        /// Panel size when not maximized; NaN means unknown, and EnsureNormalSizeInfo then takes
        /// the view's actual size before a size toggle.
        /// </summary>
        private double _normalHeight = double.NaN;
        private double _normalWidth = double.NaN;
        private IDocumentBase? _document;
        private Sides _side;
        private HorizontalAlignment _horizontalAlignment;
        private VerticalAlignment _verticalAlignment;
        private Thickness _margin;
        private string _caption;
        private bool _usesHeader;
        private bool _isSizeToggleVisible;
        private bool _usesCloseButton;
        private bool _isPanelOpened;
        private SideScreenItem? _openedItem;
        /// <summary>
        /// Item that was open when the first dialog was pushed; it is reopened when the last dialog
        /// is popped, and forgotten whenever dialogs are closed through HidePanelCore.
        /// </summary>
        private SideScreenItem? _memForRestoreItem;

        public bool Visible
        {
            get => _visible;
            private set => SetPropertyValue(ref _visible, value);
        }

        /// <summary>
        /// Height and Width stay NaN except on the axis ProceedSettings fixes: Width for a
        /// non-maximized Left or Right panel, Height for any other non-maximized side.
        /// </summary>
        public double Height { get; private set; } = double.NaN;

        public double Width { get; private set; } = double.NaN;

        public HorizontalAlignment HorizontalAlignment => _horizontalAlignment;

        public VerticalAlignment VerticalAlignment => _verticalAlignment;

        public Thickness Margin => _margin;

        public IDocumentBase? Document
        {
            get => _document;
            private set => SetPropertyValue(ref _document, value);
        }

        public ICommand SizeToggleCommand { get; }

        public ICommand CloseCommand { get; }

        public string Caption => _caption;

        public bool UsesHeader => _usesHeader;

        public bool UsesCloseButton => _usesCloseButton;

        /// <summary>
        /// An in-place close button is needed only when there is no header to carry one.
        /// </summary>
        public bool UsesCloseButtonInPlace => _usesCloseButton && !_usesHeader;

        public bool IsSizeToggleVisible => _isSizeToggleVisible;

        /// <summary>
        /// Raised with true and the item id when an item opens, and with false and an empty id when
        /// it closes.
        /// </summary>
        public EventHandlerCollection<bool, string> PanelStateChangedEvent { get; } = new();

        public SideScreen()
        {
            // Closing goes through HidePanelCore with closeDialogs set, so it also closes every
            // dialog and forgets the restore item.
            CloseCommand = new RelayCommand(o =>
            {
                HidePanel();
            });
            SizeToggleCommand = new RelayCommand(o =>
            {
                // The current size is captured first so that leaving maximized has a concrete
                // width or height to return to; then the state flips and the layout is recomputed.
                EnsureNormalSizeInfo();
                _isMaximized = !_isMaximized;
                ProceedSettings();
                Refresh();
            });
        }

        /// <summary>
        /// Fills only values that are still NaN. Example: a document with NaN Width opened on the
        /// Left, whose view is 320 wide, gets _normalWidth 320, and un-maximizing restores Width
        /// 320. Does nothing when the view is not a FrameworkElement.
        /// </summary>
        private void EnsureNormalSizeInfo()
        {
            if (View is not FrameworkElement fe) return;

            if (double.IsNaN(_normalWidth))
                _normalWidth = fe.ActualWidth;

            if (double.IsNaN(_normalHeight))
                _normalHeight = fe.ActualHeight;
        }

        protected override void OnActivate(bool isFirst)
        {
            base.OnActivate(isFirst);
        }

        protected override void OnDeactivate(bool close)
        {
            if (close)
            {
                // Dialogs are closed here only when the feature flag is on. Item documents are
                // always disposed on close, but the items stay registered and rebuild their
                // documents on the next show.
                if (JoFeature.MemoryLeakPatch.IsEnabled)
                    CloseDialogs();

                CloseItems();
            }
            base.OnDeactivate(close);
        }


        protected override void ReleaseManagedResources()
        {
            base.ReleaseManagedResources();
            // Unlike CloseItems, this drops the items themselves as well as their documents.
            _items.Values.ForEach(it => it.Dispose());
            _items.Clear();
        }

        public void SetSignalOfClearSpace()
        {
            _gotClearSpaceSignal = true;
        }

        public void ClearSpaceIfSignaled()
        {
            if (_gotClearSpaceSignal)
            {
                _gotClearSpaceSignal = false;
                // Uses HideInstantPanel, so an open item flagged StaysOpen survives the signal;
                // the flag is cleared either way.
                HideInstantPanel();
            }
        }


        #region Items

        /// <summary>
        /// Needs a factory or a delegate; without an explicit id, the factory id becomes the key.
        /// An id that is already registered returns the existing item unchanged, ignoring the new
        /// side, flags and caption. Returns null when neither source is given or no id can be
        /// formed. Flags default to UsesCloseButton.
        /// </summary>
        private SideScreenItem? AddItemCore(
            string? itemId,
            InfrastructureNs.IDocFactory? docFactory,
            Func<ISideDocument>? docCreateDelegate,
            Sides side,
            SideItemFlags? flags = null,
            string caption = "",
            SideItemMarginType marginType = SideItemMarginType.Zero)
        {
            if (docFactory == null && docCreateDelegate == null) return null;

            if (itemId == null && docFactory != null)
                itemId = docFactory.FactoryId.ToStringCore(false, ':');

            if (itemId == null) return null;

            if (_items.ContainsKey(itemId))
                return FindItem(itemId);

            var item = new SideScreenItem(this, itemId, side, docFactory, docCreateDelegate)
            {
                Caption = caption,
                Flags = flags ?? SideItemFlags.UsesCloseButton,
                MarginType = marginType
            };

            _items.Add(itemId, item);

            return item;
        }

        public SideScreenItem? AddItem(VarKey factoryId, Sides? side = null)
        {
            // A fresh GUID id means every call registers a new item, even for the same factory; if
            // FindFactory returns null, docFactory is null too and the call returns null.
            return AddItemCore(Guid.NewGuid().ToString(), Infr.RegularDocFactoryService.FindFactory(factoryId), docCreateDelegate: null,
                side ?? Sides.Left, SideItemFlags.UsesCloseButton, null, SideItemMarginType.Top2);
        }

        public SideScreenItem? AddItem(string itemId, InfrastructureNs.IDocFactory docFactory, Sides side,
            SideItemFlags? flags = null, string caption = "", SideItemMarginType marginType = SideItemMarginType.Zero)
        {
            return AddItemCore(itemId, docFactory, docCreateDelegate: null, side,
                flags, caption, marginType);
        }

        public SideScreenItem? AddItem(Func<ISideDocument> docCreateDelegate, Sides? side = null)
        {
            return AddItemCore(Guid.NewGuid().ToString(), docFactory: null, docCreateDelegate,
                side ?? Sides.Left, SideItemFlags.UsesCloseButton, null, SideItemMarginType.Top2);
        }

        public SideScreenItem? AddItem(string itemId, Func<ISideDocument> docCreateDelegate, Sides side,
            SideItemFlags? flags = null, string caption = "", SideItemMarginType marginType = SideItemMarginType.Zero)
        {
            return AddItemCore(itemId, docFactory: null, docCreateDelegate,
                side, flags, caption, marginType);
        }

        public void RemoveItem(string itemId)
        {
            if (!_items.TryGetValue(itemId, out var item)) return;

            item.Dispose();

            _items.Remove(itemId);
        }

        /// <summary>
        /// Disposes each item's document but keeps the items registered, so the next show builds a
        /// new document.
        /// </summary>
        public void CloseItems()
        {
            _items.Values.ForEach(it => it.DisposeDocument());
        }

        internal SideScreenItem? FindItem(string itemId)
        {
            return _items.TryGetValue(itemId, out var item) ? item : null;
        }

        #endregion Items

        #region Toggle

        internal SideScreenItem? OpenedItem => _openedItem;

        public bool IsPanelOpened
        {
            get => _isPanelOpened;
            private set => SetPropertyValue(ref _isPanelOpened, value);
        }

        public string? GetOpenedItemId()
        {
            return _openedItem?.ItemId;
        }

        public bool IsItemOpened(string itemId)
        {
            return _openedItem is not null && String.Equals(_openedItem.ItemId, itemId);
        }

        /// <summary>
        /// Compares by ItemId, so a different instance with the same id counts as opened; a null
        /// item yields false.
        /// </summary>
        public bool IsItemOpened(SideScreenItem item)
        {
            return _openedItem is not null && _openedItem.ItemId == item?.ItemId;
        }

        public void TogglePanel(SideScreenItem item)
        {
            if (item == null) return;

            if (IsItemOpened(item))
            {
                // Toggling the open item hides it, which also closes any dialogs.
                HidePanel();
                return;
            }

            ShowPanelCore(item);
        }

        public void TogglePanel(string itemId)
        {
            // The opened check comes first, so an open item is hidden without a lookup; an unknown
            // id that is not open does nothing.
            if (IsItemOpened(itemId))
            {
                HidePanel();
                return;
            }

            if (!_items.TryGetValue(itemId, out var item)) return;

            ShowPanelCore(item);
        }

        public void ShowPanel(SideScreenItem item)
        {
            if (item == null) return;

            ShowPanelCore(item);
        }

        public void ShowPanel(string itemId)
        {
            if (!_items.TryGetValue(itemId, out var item)) return;

            ShowPanelCore(item);
        }

        public void HidePanel()
        {
            HidePanelCore(closeDialogs: true);
        }

        /// <summary>
        /// An open StaysOpen item is left in place, and so are any dialogs; otherwise this hides
        /// and closes dialogs, even when no item is open.
        /// </summary>
        public void HideInstantPanel()
        {
            if (_openedItem is not null && _openedItem.StaysOpen) return;

            HidePanelCore(closeDialogs: true);
        }

        /// <summary>
        /// Skips only when an item is open on another side; with no item open it still closes any
        /// dialogs.
        /// </summary>
        public void HidePanel(Sides side)
        {
            if (_openedItem is not null && _openedItem.Side != side) return;

            HidePanelCore(closeDialogs: true);
        }

        #endregion Toggle

        #region Panel toggle core

        /// <summary>
        /// Order matters: dialogs block the show, re-showing the open item does nothing, and the
        /// current item is hidden before the new one is asked to show. If the item's OnShow fails
        /// (no document, or the document declines), the panel stays hidden and no event is raised.
        /// </summary>
        internal void ShowPanelCore(SideScreenItem item)
        {
            _gotClearSpaceSignal = false;

            if (_dialogs.Count > 0) return;

            if (item == null || item == _openedItem) return;

            HidePanelCore(closeDialogs: true);

            if (!item.OnShow()) return;

            _openedItem = item;

            OnShowItem(item);

            IsPanelOpened = true;

            PanelStateChangedEvent.Raise(true, _openedItem.ItemId);
        }

        private void OnShowItem(SideScreenItem item)
        {
            if (item == null) return;

            // Canvas overlays are hidden while a panel covers the workspace; OnHide shows them
            // again.
            TryGetCanvasWorkspace()?.ShowOverlays(false);

            _document = item.Document;
            // Document is non-null here because item.OnShow has just succeeded.
            _normalHeight = item.Document.Height;
            _normalWidth = item.Document.Width;
            _side = item.Side;
            _isMaximized = item.MaximizedOnShow;
            // Any margin type not listed falls back to ZeroMargin.
            _margin = item.MarginType switch
            {
                SideItemMarginType.Top1 => Top1Margin,
                SideItemMarginType.Top2 => Top2Margin,
                _ => ZeroMargin
            };
            _caption = item.Caption;
            _usesHeader = item.UsesHeader;
            _isSizeToggleVisible = item.UsesMaximizeButton;
            _usesCloseButton = item.UsesCloseButton;
            ProceedSettings();
            // The fields are written directly, and Refresh publishes them together instead of one
            // change notification per property.
            _visible = true;
            Refresh();
        }

        /// <summary>
        /// With closeDialogs set, the restore item is forgotten and all dialogs are closed even
        /// when no item is open. Item teardown runs only when an item is open: screen state first,
        /// then the item's own OnHide.
        /// </summary>
        private void HidePanelCore(bool closeDialogs)
        {
            if (closeDialogs)
                CloseDialogsWithoutRestore();

            if (_openedItem is null) return;

            OnHide();
            _openedItem.OnHide();

            _openedItem = null;

            IsPanelOpened = false;

            PanelStateChangedEvent.Raise(false, "");
        }

        /// <summary>The canvas workspace this screen sits in, or null (the overlays hide under an open panel).</summary>
        private ICanvasWorkspace TryGetCanvasWorkspace() => Tin.Core.ModelUtility.FindAncestor<IWorkspace>(Parent) as ICanvasWorkspace;

        private void OnHide()
        {
            Visible = false;
            Document = null;
            TryGetCanvasWorkspace()?.ShowOverlays(true);
        }

        /// <summary>
        /// Example: side Right, not maximized, _normalWidth 300 gives Right/Stretch alignment,
        /// Width 300 and Height NaN. Bottom with _normalHeight 200 gives Stretch/Bottom and Height
        /// 200. Maximized stretches both ways and leaves both sizes NaN.
        /// </summary>
        private void ProceedSettings()
        {
            Height = double.NaN;
            Width = double.NaN;

            if (_isMaximized)
            {
                _horizontalAlignment = HorizontalAlignment.Stretch;
                _verticalAlignment = VerticalAlignment.Stretch;
                return;
            }

            switch (_side)
            {
                case Sides.Left:
                    _horizontalAlignment = HorizontalAlignment.Left;
                    _verticalAlignment = VerticalAlignment.Stretch;
                    Width = _normalWidth;
                    break;

                case Sides.Right:
                    _horizontalAlignment = HorizontalAlignment.Right;
                    _verticalAlignment = VerticalAlignment.Stretch;
                    Width = _normalWidth;
                    break;

                default:
                    _horizontalAlignment = HorizontalAlignment.Stretch;
                    _verticalAlignment = VerticalAlignment.Bottom;
                    Height = _normalHeight;
                    break;
            }
        }

        #endregion Panel toggle core

        #region IDialogServiceInternal

        DialogGenesis IDialogServiceInternal.DialogGenesis => DialogGenesis.LocalUnmodal;

        DocumentOwnerType IDialogServiceInternal.DocumentOwnerType => DocumentOwnerType.SideScreen;

        void IDialogServiceInternal.OnCloseDialog(IDialogProxyInternal dialogProxy)
        {
            RemoveDialog(dialogProxy);
        }

        #endregion IDialogServiceInternal

        #region Show Dialog

        public int DialogCount => _dialogs.Count;

        public void CloseDialogs()
        {
            if (_dialogs.Count == 0) return;

            // Iterates a copy so the stack can change while dialogs close; anything still left
            // afterwards is dropped by Clear.
            foreach (var dialog in _dialogs.ToArray())
            {
                dialog.Close(false, false, false);
            }

            if (_dialogs.Count > 0)
            {
                _dialogs.Clear();
            }
        }

        private void CloseDialogsWithoutRestore()
        {
            // The restore item is forgotten first, so that popping the last dialog during this
            // close does not reopen the item that was open before the dialogs.
            _memForRestoreItem = null;
            CloseDialogs();
        }

        /// <summary>
        /// Returns the proxy's task directly; ShowAsync awaits it and waits a further 1 ms before
        /// returning the same result.
        /// </summary>
        public Task<bool> UnsafeShowAsync(bool clearDialogStack, IDocument document,
            Action<IDialogProxy>? prepareDialog = null, Func<bool>? onOk = null)
        {
            var dialogProxy = new DialogProxy<IDocument>(this, document, out var onceTask, onOk);

            ShowDialogCore(clearDialogStack, document, document.ViewContext, prepareDialog, dialogProxy);

            return onceTask;
        }

        public async Task<bool> ShowAsync(bool clearDialogStack, IDocument document,
            Action<IDialogProxy>? prepareDialog = null, Func<bool>? onOk = null)
        {
            var result = await UnsafeShowAsync(clearDialogStack, document, prepareDialog, onOk);

            await Task.Delay(millisecondsDelay: 1);

            return result;
        }

        public Task<bool> ShowAsync(IDocument document, Action<IDialogProxy>? prepareDialog = null, Func<bool>? onOk = null)
        {
            return ShowAsync(clearDialogStack: false, document, prepareDialog, onOk);
        }

        public Task<bool> ShowAsync(IDocument document, string title)
        {
            return ShowAsync(clearDialogStack: false, document, dialogProxy => dialogProxy.Caption = title);
        }

        public Task<bool> ShowAsync(bool clearDialogStack, IDocument document, object viewContext,
            Action<IDialogProxy>? prepareDialog, Func<bool>? onOk = null)
        {
            var dialogProxy = new DialogProxy<IDocument>(this, document, out var onceTask, onOk);

            ShowDialogCore(clearDialogStack, document, viewContext, prepareDialog, dialogProxy);

            return onceTask;
        }

        public Task<bool> ShowAsync(IDocument document, object viewContext,
            Action<IDialogProxy>? prepareDialog, Func<bool>? onOk = null)
        {
            return ShowAsync(clearDialogStack: false, document, viewContext, prepareDialog, onOk);
        }

        public void Show<TDoc>(bool clearDialogStack, TDoc document,
            Action<bool, TDoc>? exitCallback, Action<IDialogProxy>? prepareDialog = null, Func<bool>? onOk = null)
            where TDoc : class, IDocument
        {
            var dialogProxy = new DialogProxy<TDoc>(this, document, exitCallback, onOk);

            ShowDialogCore(clearDialogStack, document, document.ViewContext, prepareDialog, dialogProxy);
        }

        public void Show<TDoc>(TDoc document,
            Action<bool, TDoc>? exitCallback, Action<IDialogProxy>? prepareDialog = null, Func<bool>? onOk = null)
            where TDoc : class, IDocument
        {
            Show(clearDialogStack: false, document, exitCallback, prepareDialog, onOk);
        }

        private void ShowDialogCore(bool clearDialogStack, IDocument document, object viewContext,
            Action<IDialogProxy>? prepareDialog, IDialogProxyInternal dialogProxy)
        {
            _gotClearSpaceSignal = false;

            // The restore target is read before CloseDialogs runs, so it is kept even if closing
            // the stack changes the open or remembered item.
            var itemSide = _openedItem ?? _memForRestoreItem;

            if (clearDialogStack)
                CloseDialogs();

            // Only the first dialog on an empty stack hides the open item, remembering it for
            // RemoveDialog, and hides the canvas overlays; later dialogs simply stack on top.
            if (_dialogs.Count == 0)
            {
                _memForRestoreItem = itemSide;
                HidePanelCore(closeDialogs: false);
                TryGetCanvasWorkspace()?.ShowOverlays(false);
            }

            prepareDialog?.Invoke(dialogProxy);

            document.OnTestShowDialogBefore();

            // The dialog is pushed only after prepareDialog has run, so a caption set there is
            // picked up by OnShowDialog.
            _dialogs.Push(dialogProxy);

            OnShowDialog(dialogProxy, initialShow: true);
        }

        /// <summary>
        /// Dialogs always lay out on the Left, not maximized, with a header, size toggle and close
        /// button; the caption falls back to the document's full display name. The document is
        /// activated after the layout is published.
        /// </summary>
        private void OnShowDialog(IDialogProxyInternal dialogProxy, bool initialShow)
        {
            var document = dialogProxy.Document;

            _document = document;
            _normalHeight = document.Height;
            _normalWidth = document.Width;
            _side = Sides.Left;
            _isMaximized = false;
            _margin = ZeroMargin;
            _caption = dialogProxy.Caption ?? document.FullDisplayName;
            _usesHeader = true;
            _isSizeToggleVisible = true;
            _usesCloseButton = true;
            ProceedSettings();
            _isPanelOpened = true;
            _visible = true;
            Refresh();
            _document!.Activate();
        }

        /// <summary>
        /// Pops the top of the stack and closes its document. When the stack empties, the
        /// remembered item is reopened, and if that fails the panel is hidden and overlays
        /// restored; otherwise the next dialog down is laid out again.
        /// </summary>
        private void RemoveDialog(IDialogProxyInternal dialogProxy)
        {
            dialogProxy.Document.OnTestShowDialogAfter();

            var dialog = _dialogs.Pop();
            dialog.Document.Deactivate(close: true);

            if (_dialogs.Count == 0)
            {
                if (_memForRestoreItem != null)
                {
                    // Copied to a local because ShowPanelCore goes through HidePanelCore, which
                    // clears _memForRestoreItem.
                    var restoreItem = _memForRestoreItem;
                    ShowPanelCore(restoreItem);
                    _memForRestoreItem = null;
                    // ShowPanelCore has already published the item's layout; falling through
                    // handles an item that refused to show.
                    if (_openedItem == restoreItem)
                        return;
                }

                _visible = false;
                _document = null;
                _isPanelOpened = false;

                TryGetCanvasWorkspace()?.ShowOverlays(true);

                Refresh();
            }
            else
            {
                var top = _dialogs.Peek();
                OnShowDialog(top, initialShow: false);
            }
        }

        #endregion Show Dialog
    }
}
