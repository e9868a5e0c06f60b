/*
 * Settings screen that lets the editor choose a context resources entry for the wired widget, when
 * that widget implements IHaveContextResources.
 */
using System.Collections.Generic;
using AppBaseNs.Interfaces;
using AppBaseNs.Resources;
using AppBaseNs.UiBlocks.ContextMenuNs;
using Tin.Core;

namespace AppBaseNs.Ui.Widgets.SettingsScreens;

/// <summary>
/// Редактирование ContextResources
/// </summary>
[ViewType(typeof(CrView))]
public class CrScreen : ScreenBase
{
    IHaveContextResources _targetResources;

    protected override void WireTargetWidget(IWidget widget)
    {
        _targetResources = widget as IHaveContextResources;
    }

    protected override void UnWireTargetWidget()
    {
        _targetResources = null;
    }

    public int ContextResourcesIndex
    {
        // Reads -1 when no widget is wired or the widget does not support context resources.
        get => _targetResources?.ContextResourcesIndex ?? -1;
        set
        {
            if (_targetResources == null)
                return;
            // The same index is ignored, so no write and no change notification happen.
            if (_targetResources.ContextResourcesIndex == value)
                return;

            _targetResources.SetContextResources(value, true);
            NotifyOfPropertyChange(nameof(ContextResourcesIndex));
        }
    }

    /// <summary>
    /// The choices come from the resource manager's names, including an empty entry.
    /// </summary>
    public IEnumerable<KeyValuePair<int, string>> Items => ContextResourceManager.Instance.GetNames(includeEmpty: true);
}
