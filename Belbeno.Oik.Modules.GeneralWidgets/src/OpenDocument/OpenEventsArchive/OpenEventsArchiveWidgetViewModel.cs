/*
 * Defines a small tile that opens the events archive through the base class's open command. Its
 * attributes export it for composition, pair it with its view and place it in widget group 15.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Widgets;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenEventsArchive;

/// <summary>
/// Small tile in group 15; OrderIx 4 sets its place among siblings.
/// </summary>
[Widget(FactoryId = FactoryIds.OpenEventsArchiveWidget, DocumentType = typeof(IOpenEventsArchiveWidget), FactoryName = "Архив событий", Glyph = '\uE665', GroupId = 15u, OrderIx = 4)]
[ViewType(typeof(OpenEventsArchiveWidgetView))]
[Export(typeof(IOpenEventsArchiveWidget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class OpenEventsArchiveWidgetViewModel : OpenDocumentButton, IOpenEventsArchiveWidget
{
    public override TileType TileType => TileType.Small;

    /// <summary>
    /// MEF creates a new instance through this parameterless constructor for each import, because
    /// the part is NonShared.
    /// </summary>
    [ImportingConstructor]
    public OpenEventsArchiveWidgetViewModel()
    {
        // Points the tile's open command at the events archive.
        this.OverrideCommandTargets(VarKeys.EventsArchive);

        // Fixed 40x40 size, matching the other small tiles.
        this.Width = 40d;
        this.Height = 40d;
    }


    /// <summary>
    /// Left empty, so the editor shows no theme group for this tile.
    /// </summary>
    protected override void PrepareGroupsStepOfTheme(WidgetEditorModelBuildingContext context)
    {
    }
}
