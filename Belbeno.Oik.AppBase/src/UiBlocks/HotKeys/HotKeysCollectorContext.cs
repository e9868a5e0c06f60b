/*
 * Holds the inputs of one hot-key lookup (the extra window, or null for the main window, and the
 * workspace holder), a design-mode flag fixed in the constructor, and a result list that stays
 * null until the first add. Find returns null when nothing was collected or nothing matches.
 */
using System.Linq;
using System.Windows.Input;
using AppBaseNs.Interfaces;
using AppBaseNs.UiBlocks.ExtraWindows;

namespace AppBaseNs.UiBlocks.HotKeys;

public class HotKeysCollectorContext
{
    public IExtraWindow ExtraWindow { get; }
    public IWorkspaceHolder WorkspaceHolder { get; }
    public bool IsDesignMode { get; }

    public List<HotKeyPresentation> ResultItems { get; private set; }

    public bool IsMainWindow => ExtraWindow == null;
    public bool IsExtraWindow => ExtraWindow != null;

    public HotKeysCollectorContext(IExtraWindow extraWindow, IWorkspaceHolder workspaceHolder)
    {
        ExtraWindow = extraWindow;
        WorkspaceHolder = workspaceHolder;
        var workspace = WorkspaceHolder?.Workspace;
        IsDesignMode = workspace is { IsDesignMode: true };
        // Design mode is also on for a canvas workspace whose Bed widgets screen is in design
        // mode, even when the workspace flag is false.
        if (workspace is ICanvasWorkspace { Bed: IHaveWidgetsScreen { WidgetsScreen.IsDesignMode: true } } )
        {
            IsDesignMode = true;
        }
    }

    public List<HotKeyPresentation> EnsureResultItems()
    {
        return ResultItems ??= new List<HotKeyPresentation>();
    }

    public HotKeyPresentation Find( Key key, ModifierKeys modifiers)
    {
        return ResultItems?.FirstOrDefault(it => it.IsMatch( key, modifiers ) );
    }

    public void AddResultItems(IEnumerable<HotKeyPresentation> items)
    {
        if (items == null )
        {
            return;
        }
        EnsureResultItems().AddRange( items );
    }

    public void AddResultItemsIfNotExists(IEnumerable<HotKeyPresentation> items)
    {
        if (items == null)
        {
            return;
        }
        // Entries whose chord already matches one in the list are skipped, so earlier additions
        // win over later ones.
        EnsureResultItems().AddRange(items.Where( it => !ResultItems.Exists( it2 => it2.IsMatch(it.Key, it.Modifiers) ) ));
    }
}
