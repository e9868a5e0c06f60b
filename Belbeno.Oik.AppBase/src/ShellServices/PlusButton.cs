/*
 * Computes the visibility, enabled state, glyph and tooltip of the shell's plus button from the
 * current tab workspace. Once the app has loaded, it looks up the canvas widget-list side item and
 * subscribes to its open state and to tab workspace changes. Each workspace switch unsubscribes
 * from the previous workspace's modal screen and override behaviour, then subscribes to the new
 * ones. Every event ends in CheckResultState, which builds a ResultState and updates the bound
 * properties only when it differs from the last one. Executing the command either toggles the
 * override behaviour's state or shows or hides the widget list according to the workspace type.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Tin.Core;
using Tin.Core.Commands;
using AppBaseNs.Interfaces;

using ViewContext = System.Object;

namespace AppBaseNs.ShellServices
{
    public class PlusButton : ModelBase, IViewLocatorAssistant
    {
        private readonly IInfrastructure _infr;
        private readonly IShell _shell;
        private readonly RelayCommand _command;

        private ISideItem _widgetList4Canvas;
        private ISideItem _widgetList4Tiles;
        private WorkspaceType _workspaceType;
        /// <summary>
        /// Set only for a locked canvas workspace whose Bed implements IOverrideShellPlusButton;
        /// while set, it alone decides the button state and what Execute does.
        /// </summary>
        private IOverrideShellPlusButton _currentOverrideBehaivor;
        /// <summary>
        /// Cached open state of the widget list, written only by SetWidgetListState.
        /// </summary>
        private bool _isWidgetListOpened;
        private IWorkspace _currentWorkspace;        
        private IWorkspaceHolder _currentWorkspaceHolder;

        /// <summary>
        /// Starts as Disabled with a null tooltip. A first computation that also yields Disabled
        /// therefore triggers no refresh, and the properties keep their defaults: hidden and not
        /// enabled.
        /// </summary>
        private ResultState _resultState = new()
        {
            ButtonState = ShellPlusButtonState.Disabled
        };

        private struct ResultState
        {
            public ShellPlusButtonState ButtonState;
            public string ToolTipContent;
            /// <summary>
            /// Two states are equal when both the button state and the tooltip match; any other
            /// difference is ignored.
            /// </summary>
            public bool StateEquals(ResultState other)
                => ButtonState == other.ButtonState && ToolTipContent == other.ToolTipContent;
        }

        public ICommand Command
        {
            get { return _command; }
        }

        /// <summary>
        /// These auto-properties raise no notification on their own; RefreshView sets them and then
        /// calls Refresh.
        /// </summary>
        public bool Visible { get; private set; }

        public bool IsEnabled { get; private set; }

        public char Glyph { get; private set; }

        public string ToolTipContent { get; private set; }


        public PlusButton(IInfrastructure infr, IShell shell)
        {
            _infr = infr;
            _shell = shell;
            _command = new RelayCommand(Execute);

            // Until the app has loaded, nothing is subscribed and the button stays in its initial
            // Disabled state.
            _infr.ExecuteAfterAppLoaded((_, _) => Initialize());
        }



        private void Initialize()
        {
            _widgetList4Canvas = _shell.SidePanelManager.FindItem("WidgetList4Canvas");
            // FindItem may yield null; then no handler is attached and Execute's Show call for
            // canvas is skipped.
            _widgetList4Canvas?.StateChangedEvent.AddHandler((isOpened, _) => SetWidgetListState(isOpened));

            _widgetList4Tiles?.StateChangedEvent.AddHandler((isOpened, _) => SetWidgetListState(isOpened));

            // The current workspace is applied first so that the initial state is computed without
            // waiting for a change event.
            SetTargetWorkspace(_shell.CurrentTabWorkspace);
            _shell.CurrentTabWorkspaceChangedEvent.AddHandler(OnCurrentTabWorkspaceChanged);
        }

        private void SetWidgetListState(bool isOpened)
        {
            // Repeated reports of the same open state cause no recalculation.
            if (isOpened == _isWidgetListOpened)
            {
                return;
            }

            _isWidgetListOpened = isOpened;
            CheckResultState();
        }



        private void OnCurrentTabWorkspaceChanged(IWorkspace workspace, object _)
        {
            SetTargetWorkspace(workspace);
        }


        /// <summary>
        /// Tears down every subscription before attaching new ones, so events from a previous
        /// workspace stop driving CheckResultState. A null workspace leaves all fields cleared and
        /// the type None, which yields Disabled.
        /// </summary>
        private void SetTargetWorkspace(IWorkspace workspace)
        {
            //Old 
            // 1. Отписка IWorkspace -> ModalScreen
            if (_currentWorkspace != null)
            {
                _currentWorkspace?.ModalScreen?.VisibleChangedEvent.RemoveHandler(OnModalScreenVisibleChanged);
                _currentWorkspace = null;
            }

            // 2. Отписка OverrideBehaivor
            if (_currentOverrideBehaivor != null)
            {
                _currentOverrideBehaivor.StateChangedEvent.RemoveHandler(OnOverrideBehaivorStateChanged);
                _currentOverrideBehaivor = null;
            }

            _currentWorkspaceHolder = null;
            _workspaceType = WorkspaceType.None;

            // New
            if (workspace != null)
            {
                _currentWorkspace = workspace;
                _workspaceType = workspace.WorkspaceType;

                // . Подписка IWorkspace -> ModalScreen
                workspace.ModalScreen?.VisibleChangedEvent.AddHandler(OnModalScreenVisibleChanged);

                // . IWorkspaceHolder.  Подписка OverrideBehaivor          
                _currentWorkspaceHolder = workspace.TryGetWorkspaceHolder();
                // A holder that is missing or unlocked, or a workspace that is not a canvas, falls
                // back to the default logic below.
                if (_currentWorkspaceHolder is { IsWorkspaceLocked: true })
                {
                    if (workspace is ICanvasWorkspace x
                        && x.Bed is IOverrideShellPlusButton y)
                    {
                        _currentOverrideBehaivor = y;
                        _currentOverrideBehaivor.StateChangedEvent.AddHandler(OnOverrideBehaivorStateChanged);
                    }
                }
            }


            // Also runs for a null workspace, so the cleared state is published.
            CheckResultState();
        }

        private void OnOverrideBehaivorStateChanged(ShellPlusButtonState arg1, object arg2)
        {
            CheckResultState();
        }

        private void OnModalScreenVisibleChanged(bool visible, object _)
        {
            CheckResultState();
        }


        //Note. Проверяется PlusButton.ResultState который может полностью переопределять поведение кнопки (CanvasBed)
        private void CheckResultState()
        {
            // Starts from Disabled. A missing workspace or holder, or a visible modal screen,
            // leaves it so.
            ResultState rs = new() { ButtonState = ShellPlusButtonState.Disabled };

            if (_currentWorkspace != null && _currentWorkspaceHolder != null)
            {
                var modalScreenVisible = _currentWorkspace.ModalScreen?.Visible ?? false;
                if (!modalScreenVisible)
                {
                    if (_currentOverrideBehaivor != null)
                    {
                        // The override's state is used as is. Plus gets the panel tooltip here,
                        // which skips the fallback; Close gets the fallback tooltip, and Disabled
                        // gets none.
                        rs.ButtonState = _currentOverrideBehaivor.State;
                        if (_currentOverrideBehaivor.State == ShellPlusButtonState.Plus)
                        {
                            rs.ToolTipContent = "Добавить виджет на панель";
                        }
                    }
                    else if (!_currentWorkspaceHolder.IsContentLocked)
                    {
                        // Example: content unlocked and list closed on a Tiles workspace gives
                        // Plus with the page tooltip. If the list is open, the result is Close for
                        // any type. If content is locked and there is no override, the result
                        // stays Disabled.
                        if (_isWidgetListOpened)
                        {
                            rs.ButtonState = ShellPlusButtonState.Close;
                        }
                        else if (_currentWorkspace.WorkspaceType == WorkspaceType.Canvas || _currentWorkspace.WorkspaceType == WorkspaceType.Tiles)
                        {
                            rs.ButtonState = ShellPlusButtonState.Plus;
                        }
                    }

                    if (rs.ToolTipContent == null)
                    {
                        switch (rs.ButtonState)
                        {
                            case ShellPlusButtonState.Plus:
                                rs.ToolTipContent = "Добавить виджет на страницу";
                                break;
                            case ShellPlusButtonState.Close:
                                rs.ToolTipContent = "Закрыть список виджетов";
                                break;
                        }
                    }
                }
            }
            
            // Unchanged results skip RefreshView, so no property notifications are raised.
            if (rs.StateEquals(_resultState))
            {
                return;
            }

            _resultState = rs;
            RefreshView();
        }


        private void RefreshView()
        {
            switch (_resultState.ButtonState)
            {
                case ShellPlusButtonState.Plus:
                    Glyph = '\uE11E';
                    ToolTipContent = _resultState.ToolTipContent;
                    IsEnabled = true;
                    Visible = true;
                    break;

                case ShellPlusButtonState.Close:
                    Glyph = '\uE11B';
                    ToolTipContent = _resultState.ToolTipContent;
                    IsEnabled = true;
                    Visible = true;
                    break;

                // Disabled, and any unlisted value, only hides and disables the button; Glyph and
                // ToolTipContent keep their previous values.
                default:
                case ShellPlusButtonState.Disabled:
                    IsEnabled = false;
                    Visible = false;
                    break;
            }

            this.Refresh();
        }

        private void Execute(object parameter)
        {
            // With an override, Plus and Close swap, any other state is left alone, and the widget
            // list is not touched.
            if (_currentOverrideBehaivor != null)
            {
                switch (_currentOverrideBehaivor.State)
                {
                    case ShellPlusButtonState.Plus:
                        _currentOverrideBehaivor.State = ShellPlusButtonState.Close;
                        break;

                    case ShellPlusButtonState.Close:
                        _currentOverrideBehaivor.State = ShellPlusButtonState.Plus;
                        break;
                }

                return;
            }

            // 1. Показать WidgetList 
            if (!_isWidgetListOpened)
            {
                // Uses the type captured in SetTargetWorkspace. Workspace types other than Canvas
                // and Tiles show nothing.
                switch (_workspaceType)
                {
                    case WorkspaceType.Canvas:
                        _widgetList4Canvas?.Show();
                        break;

                    case WorkspaceType.Tiles:
                        _widgetList4Tiles?.Show();
                        break;
                }


                return;
            }

            // 2. Скрыть WidgetList 
            _shell.SidePanelManager.HidePanel();
        }

        /// <summary>
        /// The view locator always uses PlusButtonView for this model and passes no view context.
        /// </summary>
        bool IViewLocatorAssistant.Enabled => true;

        Type IViewLocatorAssistant.ViewType => typeof(PlusButtonView);

        ViewContext IViewLocatorAssistant.ViewContext => null;

    }
}
