/*
 * A one-cell tile whose button opens the TM tree browser. The constructor redirects the inherited
 * open command to that document's key, then sets the caption and a 40 by 40 size.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Widgets;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenTmTreeBrowser;

/// <summary>
/// Small tile in group 15; OrderIx 7 sets its place among siblings.
/// </summary>
[Widget(FactoryId = FactoryIds.OpenTmTreeBrowserWidget, DocumentType = typeof(IOpenTmTreeBrowserWidget), FactoryName = "База данных ТМ", Glyph = '\uE8A5', GroupId = 15u, OrderIx = 7)]
[ViewType(typeof(OpenTmTreeBrowserWidgetView))]
[Export(typeof(IOpenTmTreeBrowserWidget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class OpenTmTreeBrowserWidgetViewModel : OpenDocumentButton, IOpenTmTreeBrowserWidget
{
    public override TileType TileType => TileType.Small;

    [ImportingConstructor]
    public OpenTmTreeBrowserWidgetViewModel()
    {
        // Points the tile's open command at the TM tree browser.
        this.OverrideCommandTargets(VarKeys.TmTreeBrowser);

        // The caption repeats the FactoryName given in the Widget attribute.
        this.DisplayName = "База данных ТМ";
        this.Width = 40d;
        this.Height = 40d;
    }


    /// <summary>
    /// This override is empty, so the base step is not run for this tile.
    /// </summary>
    protected override void PrepareGroupsStepOfTheme(WidgetEditorModelBuildingContext context)
    {
    }
}
