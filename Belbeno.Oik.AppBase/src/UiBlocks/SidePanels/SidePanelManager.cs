using System.Collections.Generic;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Utils;
using Belbeno.Oik.Utils.Services;
using Tin.Core;

namespace AppBaseNs.UiBlocks.SidePanels;

/// <summary>
/// The shell's sliding side panels: items (a side document's factory, its side and flags) by
/// id, one of them open at a time in the panel's view model. Showing an item hides the one that
/// was open; a clear-space signal (a click elsewhere) hides the open item unless it stays open.
/// The documents get their targets (workspace holder, workspace, document) from the subclass.
/// </summary>
public abstract class SidePanelManager : ModelBase, ISidePanelManager, ISingletonService
{
    private readonly Dictionary<string, SideItem> _items = new();
    private SidePanelViewModel _panelViewModel;
    private SideItem _openedItem;
    private bool _isInitialized;
    private bool _gotClearSpaceSignal;
    private bool _isPanelOpened;

    protected SidePanelManager(IInfrastructure infr)
    {
        Infr = infr;
    }

    internal IInfrastructure Infr { get; }

    internal IShell Shell { get; private set; }

    public EventHandlerCollection<bool, string> PanelStateChangedEvent { get; } = new();

    public object PanelViewModel => _panelViewModel;

    public bool IsPanelOpened
    {
        get => _isPanelOpened;
        private set => SetPropertyValue(ref _isPanelOpened, value);
    }

    public virtual void Initialize()
    {
        Shell = Infr.Shell;
        _panelViewModel = new SidePanelViewModel(this);
        _isInitialized = true;
    }

    internal abstract IWorkspaceHolder GetTargetWorkspaceHolder();

    internal abstract IWorkspace GetTargetWorkspace();

    internal abstract IDocumentBase GetTargetDocument();

    #region Items

    public ISideItem AddItem(string itemId, IDocFactory docFactory, Sides side, SideItemFlags? flags = null, string caption = "",
                             SideItemMarginType marginType = SideItemMarginType.Zero, bool isDocumentChild = false,
                             bool isDisposeDocumentOnHide = false)
    {
        if (docFactory == null)
            return null;

        // A null id falls back to the factory id; a duplicate id keeps the existing item.
        itemId ??= docFactory.FactoryId.ToStringCore();
        if (_items.ContainsKey(itemId))
            return null;

        var item = new SideItem(this, itemId, side, docFactory)
        {
            Flags = flags ?? SideItemFlags.UsesCloseButton,
            Caption = caption ?? docFactory.FactoryName,
            MarginType = marginType,
            IsTakePartInNotifications = !isDocumentChild,
        };
        if (isDisposeDocumentOnHide)
            item.SetDisposeDocumentOnHide();
        _items.Add(itemId, item);
        docFactory.ConfigureShow(this, itemId);
        return item;
    }

    public ISideItem AddItemAsStaysOpenBottom(string itemId, IDocFactory docFactory, string caption)
        => AddItem(itemId, docFactory, Sides.Bottom, SideItemFlags.StaysOpen | SideItemFlags.UsesHeader | SideItemFlags.UsesCloseButton, caption);

    public ISideItem AddItemAsStaysOpenRight(string itemId, IDocFactory docFactory, string caption, bool usesHeader = false)
        => AddItem(itemId, docFactory, Sides.Right,
                   SideItemFlags.StaysOpen | SideItemFlags.UsesCloseButton | (usesHeader ? SideItemFlags.UsesHeader : SideItemFlags.None), caption);

    public ISideItem AddItemAsDocumentChild(string itemId, IDocFactory docFactory, Sides? side = null)
        => AddItem(itemId, docFactory, side ?? Sides.Right, null, null, SideItemMarginType.Zero, true);

    public void RemoveItem(string itemId)
    {
        if (!_items.TryGetValue(itemId, out var item))
            return;
        if (item == _openedItem)
            HidePanel();
        item.Dispose();
        _items.Remove(itemId);
    }

    /// <summary>Releases the documents only; every item stays registered.</summary>
    public void CloseItems() => _items.Values.ForEach(it => it.DisposeDocument());

    public ISideItem FindItem(string itemId) => _items.TryGetValue(itemId, out var item) ? item : null;

    #endregion Items

    #region Show and hide

    public void TogglePanel(string itemId)
    {
        if (!_isInitialized)
            return;
        if (IsItemOpened(itemId))
        {
            HidePanel();
            return;
        }
        if (_items.TryGetValue(itemId, out var item))
            ShowPanelCore(item);
    }

    public void ShowPanel(string itemId)
    {
        if (_isInitialized && _items.TryGetValue(itemId, out var item))
            ShowPanelCore(item);
    }

    internal void ShowPanelCore(SideItem item)
    {
        // A pending clear-space signal must not hide the panel opened after it.
        _gotClearSpaceSignal = false;
        if (!_isInitialized || item == null || item == _openedItem)
            return;

        HidePanelCore();
        if (!item.OnShow())
            return;

        _openedItem = item;
        _panelViewModel.OnShow(item);
        IsPanelOpened = true;
        PanelStateChangedEvent.Raise(true, item.ItemId);
    }

    public void HidePanel()
    {
        if (_isInitialized)
            HidePanelCore();
    }

    /// <summary>Hides only when the open item docks on the given side (or nothing is open).</summary>
    public void HidePanel(Sides side)
    {
        if (_openedItem != null && _openedItem.Side != side)
            return;
        HidePanel();
    }

    /// <summary>Hides the open item unless it stays open.</summary>
    public void HideInstantPanel()
    {
        if (_openedItem != null && _openedItem.StaysOpen)
            return;
        HidePanel();
    }

    private void HidePanelCore()
    {
        if (_openedItem == null)
            return;
        _panelViewModel.OnHide();
        _openedItem.OnHide();
        _openedItem = null;
        IsPanelOpened = false;
        PanelStateChangedEvent.Raise(false, "");
    }

    public string GetOpenedItemId() => _openedItem?.ItemId;

    public bool IsItemOpened(string itemId) => _openedItem != null && string.Equals(_openedItem.ItemId, itemId);

    public void SetSignalOfClearSpace()
    {
        if (_isInitialized)
            _gotClearSpaceSignal = true;
    }

    public void ClearSpaceIfSignaled()
    {
        if (!_isInitialized || !_gotClearSpaceSignal)
            return;
        _gotClearSpaceSignal = false;
        HideInstantPanel();
    }

    /// <summary>Hides, then releases the documents; the items stay registered.</summary>
    public void Clear()
    {
        HidePanel();
        CloseItems();
    }

    public virtual void Dispose()
    {
        _items.Values.ForEach(it => it.Dispose());
        _items.Clear();
        _openedItem = null;
    }

    #endregion Show and hide

    #region ISingletonService

    void ISingletonService.Show(string itemId, WorkspacePreferences workspacePreferences) => ShowPanel(itemId);

    IDocumentBase ISingletonService.GetDocument(string itemId)
        => (FindItem(itemId) as SideItem)?.GetDocument() ?? throw new BelbenoException("ERROR");

    #endregion ISingletonService
}
