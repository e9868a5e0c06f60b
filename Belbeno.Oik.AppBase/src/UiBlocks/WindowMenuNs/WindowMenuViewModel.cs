using System.Windows.Input;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Tin.Core.Commands;

namespace AppBaseNs.UiBlocks.WindowMenuNs;

/// <summary>The state the window's menu button shows.</summary>
internal enum OpenButtonState
{
    Invisible,
    Open,
    Close,
}

/// <summary>
/// A window's page menu: items for the current workspace (back, forward, and what the window
/// adds). The menu opens only while the window has a workspace without a local modal dialog; a
/// modal dialog appearing closes it. The menu button follows RequiredMenuButtonState.
/// </summary>
[ViewType(typeof(WindowMenuView))]
internal abstract class WindowMenuViewModel : PropertyChangedBase
{
    protected WindowMenuViewModel()
    {
    }

    protected static IInfrastructure Infr => Infrastructure.Instance;

    public IWorkspace CurrentWorkspace { get; protected set; }

    public IWorkspaceHolder CurrentWorkspaceHolder { get; protected set; }

    public BindableCollection<MenuItem> Items { get; } = new();

    public bool Visible { get; private set; }

    public OpenButtonState RequiredMenuButtonState =>
        Visible ? OpenButtonState.Close : IsMenuAllowed() ? OpenButtonState.Open : OpenButtonState.Invisible;

    public event EventHandler MenuButtonStateChanged;

    protected bool IsMenuAllowed() => CurrentWorkspace != null && CurrentWorkspace.ModalScreen?.Visible != true;

    public void ToggleMenu()
    {
        if (Visible)
        {
            CloseCore(true);
            return;
        }
        if (!IsMenuAllowed())
            return;
        UpdateItems();
        Visible = true;
        NotifyOfPropertyChange(nameof(Visible));
        UpdateMenuButton();
    }

    protected void CloseCore(bool updateButton)
    {
        Visible = false;
        NotifyOfPropertyChange(nameof(Visible));
        if (updateButton)
            UpdateMenuButton();
    }

    protected void UpdateMenuButton() => MenuButtonStateChanged?.Invoke(this, EventArgs.Empty);

    /// <summary>Recomputes every item's state and refreshes the menu.</summary>
    protected virtual void UpdateItems()
    {
        foreach (var item in Items)
            item.CustomUpdate();
        Items.Refresh();
        Refresh();
    }

    /// <summary>A local modal dialog shown over the workspace closes the menu.</summary>
    protected void OnModalScreenVisibleChanged(bool isVisible, object _)
    {
        if (isVisible && Visible)
        {
            CloseCore(true);
            return;
        }
        UpdateMenuButton();
    }

    protected void AddGoBackwardItem() => Items.Add(new GoItem(this, false));

    protected void AddGoForwardItem() => Items.Add(new GoItem(this, true));

    /// <summary>Lets go of the workspace when the window closes.</summary>
    public void FinalDispose()
    {
        CurrentWorkspace?.ModalScreen?.VisibleChangedEvent.RemoveHandler(OnModalScreenVisibleChanged);
        CurrentWorkspace = null;
        CurrentWorkspaceHolder = null;
        Items.Clear();
    }

    /// <summary>An item of the menu: glyph, tooltip, command, enabled state.</summary>
    internal abstract class MenuItem : PropertyChangedBase
    {
        public char Glyph { get; protected set; }

        public object ToolTipContent { get; protected set; }

        public bool IsEnabled { get; protected set; }

        public ICommand Command { get; protected set; }

        public abstract void CustomUpdate();
    }

    internal abstract class MenuItem<TOwner> : MenuItem where TOwner : WindowMenuViewModel
    {
        protected MenuItem(TOwner owner)
        {
            Owner = owner;
        }

        protected TOwner Owner { get; }
    }

    /// <summary>Back or forward in the canvas workspace's history.</summary>
    private sealed class GoItem : MenuItem<WindowMenuViewModel>
    {
        private readonly bool _isForward;

        public GoItem(WindowMenuViewModel owner, bool isForward) : base(owner)
        {
            _isForward = isForward;
            Glyph = isForward ? '\uE111' : '\uE112';
            ToolTipContent = isForward ? "Вперёд" : "Назад";
            Command = new RelayCommand(async _ =>
            {
                if (Owner.CurrentWorkspace is not ICanvasWorkspace workspace)
                    return;
                if (_isForward) await workspace.GoForward();
                else await workspace.GoBack();
                Owner.UpdateItems();
            });
        }

        public override void CustomUpdate()
        {
            IsEnabled = Owner.CurrentWorkspace is ICanvasWorkspace workspace
                        && (_isForward ? workspace.CanGoForward() : workspace.CanGoBack());
        }
    }
}
