/*
 * Window menu model for the main shell that follows the current tab's workspace. Item creation and
 * subscriptions wait until the application is loaded. Each CurrentTabWorkspaceChangedEvent moves
 * the modal screen subscription and the workspace holder to the new workspace, then refreshes the
 * button or the open menu. Its own item toggles the canvas widget list side panel and tracks that
 * panel through StateChangedEvent.
 */
using AppBaseNs.Interfaces;
using AppBaseNs.UiBlocks.ContextMenuNs;
using Tin.Core.Commands;

namespace AppBaseNs.UiBlocks.WindowMenuNs;

internal class MainWindowMenuViewModel : WindowMenuViewModel
{
    private readonly IShell _shell;

    public MainWindowMenuViewModel(IShell shell)
    {
        _shell = shell;
        // Nothing is added or subscribed until the application reports it has loaded.
        Infr.ExecuteAfterAppLoaded(delegate 
        {
            Initialize();
        });
    }

    private void Initialize()
    {
        // Создаем пункты меню
        AddGoBackwardItem();
        AddGoForwardItem();
        // Items keep call order: backward, forward, then the widgets panel item.
        AddToggleWidgetsPanelItem();

        // Устанавливаем текущую рабочую область
        SetTargetWorkspace(_shell.CurrentTabWorkspace);

        // Подписываемся на событие установки текущей рабочей области
        _shell.CurrentTabWorkspaceChangedEvent.AddHandler(OnCurrentTabWorkspaceChanged);
    }

    private void OnCurrentTabWorkspaceChanged(IWorkspace workspace, object dummy)
    {
        SetTargetWorkspace(workspace);
    }

    private void SetTargetWorkspace(IWorkspace workspace)
    {
        // Обработка для оставленной рабочей области
        if (CurrentWorkspace != null)
        {
            CurrentWorkspace?.ModalScreen?.VisibleChangedEvent.RemoveHandler(OnModalScreenVisibleChanged);
            CurrentWorkspace = null;
        }
        CurrentWorkspaceHolder = null;

        // Обработка для редактируемой рабочей области
        if (workspace != null)
        {
            CurrentWorkspace = workspace;
            workspace.ModalScreen?.VisibleChangedEvent.AddHandler(OnModalScreenVisibleChanged);
            CurrentWorkspaceHolder = workspace.TryGetWorkspaceHolder();
        }

        // Общая обработка на случай закрытого меню
        SmartUpdate();
    }

    /// <summary>
    /// Picks the update that fits: a closed menu refreshes only its button, an open allowed menu
    /// refreshes its items, and an open menu that is no longer allowed is closed.
    /// </summary>
    private void SmartUpdate()
    {
        if (!Visible)
        {
            // Меню закрыто, обновляем только кнопку
            UpdateMenuButton();
            return;
        }
        if (IsMenuAllowed())
        {
            // Меню открыто и разрешено, обновляем список пунктов
            UpdateItems();
            return;
        }
        // Меню открыто и Не разрешено, закрываем
        CloseCore(true);
    }

    protected override void UpdateItems()
    {
        // The widget item's state is computed before Items.Refresh so the refreshed list shows its
        // new glyph and enabled state.
        _toggleWidgetsPanelItem.CustomUpdate(); // Не забываем обновить состояние своих пунктов
        Items.Refresh();
        this.Refresh();
    }

    #region Панель виджетов canvas

    private ToggleWidgetsPanelItem _toggleWidgetsPanelItem;

    private void AddToggleWidgetsPanelItem()
    {
        var item = new ToggleWidgetsPanelItem(this);
        Items.Add(item);
        _toggleWidgetsPanelItem = item;
    }

    private class ToggleWidgetsPanelItem : MenuItem<MainWindowMenuViewModel>
    {
        private readonly ISideItem _panel;
        private bool _isPanelOpened;

        public ToggleWidgetsPanelItem(MainWindowMenuViewModel owner) : base(owner)
        {
            // Looked up by id once; if no panel with that id exists, _panel is null, Execute shows
            // nothing and the stored state stays closed.
            _panel = Owner._shell.SidePanelManager.FindItem("WidgetList4Canvas");
            _panel?.StateChangedEvent.AddHandler((isOpened, _) =>
            {
                SetPanelState(isOpened);
            });
            Command = new RelayCommand(Execute);
        }

        private void Execute(object parameter)
        {
            if (!_isPanelOpened)
            {
                _panel?.Show();
            }
            else
            {
                // Closing goes through the manager's HidePanel, which takes no item argument.
                Owner._shell.SidePanelManager.HidePanel();
            }
        }

        private void SetPanelState(bool isOpened)
        {
            // Repeats of the same state are ignored; while the menu is closed only the flag is
            // stored, and UpdateItems applies it on the next refresh.
            if (isOpened == _isPanelOpened)
            {
                return;
            }
            _isPanelOpened = isOpened;
            if (!Owner.Visible)
            {
                return;
            }
            CustomUpdate(); // Обновляем состояние пункта и возможно всего меню
        }

        public override void CustomUpdate()
        {
            // Example: a workspace that is present and not locked, with the panel closed on a
            // Canvas workspace, gives Open; an opened panel gives Close whatever the workspace
            // type; a closed panel on another type, no workspace or locked content gives
            // Invisible.
            var state = OpenButtonState.Invisible;
            if (Owner.CurrentWorkspace != null
                && !Owner.CurrentWorkspaceHolder.IsContentLocked)
            {
                if (_isPanelOpened || Owner.CurrentWorkspace.WorkspaceType == WorkspaceType.Canvas)
                {
                    state = _isPanelOpened ? OpenButtonState.Close : OpenButtonState.Open;
                }
            }
            switch (state)
            {
                case OpenButtonState.Open:
                    Glyph = '\uE11E';
                    ToolTipContent = "Добавить виджет на страницу";
                    IsEnabled = true;
                    break;
                case OpenButtonState.Close:
                    Glyph = '\uE11B';
                    ToolTipContent = "Закрыть список виджетов";
                    IsEnabled = true;
                    break;
                default:
                    // Invisible only disables the item; the glyph and tooltip keep their previous
                    // values.
                    IsEnabled = false;
                    break;
            }
        }
    }

    #endregion Панель виджетов canvas
}
