/*
 * Shows the current canvas workspace's bed tools on a workspace bar and forwards its command and
 * menu requests to that workspace. Tools go to the canvas slot or the grid slot according to their
 * own flag. Owner changes of the workspace holder trigger ReBuildTools, which swaps the location
 * subscription, recomputes CanvasLeft and refreshes all bindings.
 */
using System.Collections.Generic;
using System.Windows.Input;
using AppBaseNs.Interfaces;
using AppBaseNs.UiBlocks.ContextMenuNs;
using AppBaseNs.UiServices;
using Caliburn.Micro;
using Telerik.Windows;

namespace AppBaseNs.ShellServices;


sealed class WorkspaceBar: InnerScreenLight, IWorkspaceBar
{
    /// <summary>
    /// At most one of these two properties is non-null at a time, chosen by IsCanvasBound as set in
    /// ReBuildTools.
    /// </summary>
    public ICustomTools CanvasBedTools => IsCanvasBound ? _bedTools : null;
    public ICustomTools GridBedTools => IsCanvasBound ? null : _bedTools;
    public bool IsCanvasBound { get; private set; }
    
    /// <summary>
    /// Stays NaN until tools are present, and is reset to NaN when the bed exports none.
    /// </summary>
    public double CanvasLeft { get; private set; } = double.NaN;
    
    private const double CanvasLeftMin = 90;
    /// <summary>
    /// Raises values below the minimum, so 40 becomes 90 while 120 stays 120; the private setter
    /// raises no change notification itself.
    /// </summary>
    private void UpdateCanvasLeft(double value)
    {
        if (value < CanvasLeftMin)
            value = CanvasLeftMin;
        CanvasLeft = value;
    }

    public ICommand? GoCommand { get; }
    public static WorkspaceBar TryCreate(
        IWorkspaceHolder workspaceHolder,
        CanvasWs workspace)
    {
        return new WorkspaceBar(workspaceHolder, workspace);
    }

    private readonly IWorkspaceHolder _currentWorkspaceHolder;
    private readonly CanvasWs _currentWorkspace;
    private IDocument? _bed = null;
    private ICustomTools? _bedTools = null;

    private WorkspaceBar(IWorkspaceHolder workspaceHolder,
                         CanvasWs workspace)
    {
        OverrideViewType(typeof(WorkspaceBarView));
        _currentWorkspaceHolder = workspaceHolder;
        _currentWorkspace = workspace;
        _currentWorkspaceHolder.OwnerChangedEvent.AddHandler(ProceedChange);
        GoCommand = _currentWorkspace.GoCommand;
        ReBuildTools();
    }

    private WorkspaceBarView View => (base.View as WorkspaceBarView)!;
    protected override void OnViewLoaded(object view)
    {
        base.OnViewLoaded(view);
        View.OnModelLoaded(this);
    }

    internal void HistoryContextMenu_OnOpening(object sender, RadRoutedEventArgs e)
    {
        _currentWorkspace.HistoryContextMenu_OnOpening(sender, e);
    }

    internal IList<ItemBase> GetPageMenuItems()
    {
        return _currentWorkspace.GetPageMenuItems();
    }

    internal void ProceedChange(IDocument bed)
    {
        ReBuildTools();
    }
    private void ProceedChange(WorkspaceOwnerType ownerType)
    {
        ReBuildTools();
    }
    private void ReBuildTools()
    {
        // Without a bed, the previous tools, subscription and position are left as they were.
        if (_currentWorkspace.Bed is not { } bed)
            return;

        _bed = _currentWorkspace.Bed;
        var currentTools = _bedTools;
        var newTools = _bed.TryGetToolsForExportToWorkspaceBar();
        // The same instance needs no resubscription or refresh.
        if (ReferenceEquals(currentTools, newTools))
            return;

        // The handler was added only for canvas-bound tools, so this must run before IsCanvasBound
        // is overwritten below.
        if (currentTools != null && IsCanvasBound)
            currentTools.LocationChanged.RemoveHandler(OnBedToolsLocationChanged);
        if (newTools != null)
        {
            IsCanvasBound = newTools.IsCanvasBound;
            if (IsCanvasBound)
                newTools.LocationChanged.AddHandler(OnBedToolsLocationChanged);
            UpdateCanvasLeft(newTools.CanvasLeft);
        }
        else
        {
            IsCanvasBound = false;
            CanvasLeft = double.NaN;
        }
        _bedTools = newTools;

        // Notifies every property, so both tool slots and CanvasLeft rebind at once.
        this.Refresh();
    }

    private void OnBedToolsLocationChanged()
    {
        if (_bedTools == null)
            return;
        UpdateCanvasLeft(_bedTools.CanvasLeft);
        // Needed because UpdateCanvasLeft does not notify on its own.
        NotifyOfPropertyChange(() => CanvasLeft);
    }
}
