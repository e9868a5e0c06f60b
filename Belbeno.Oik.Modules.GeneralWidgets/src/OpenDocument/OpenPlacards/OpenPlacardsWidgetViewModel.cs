/*
 * Small 40×40 tile that opens the placards document, with command targets set to the placards key
 * and no configuration of its own.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Widgets;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenPlacards;

[Widget(FactoryId = FactoryIds.OpenPlacardsWidget, DocumentType = typeof(IOpenPlacardsWidget), FactoryName = "Плакаты и значки", Glyph = '\uE655', GroupId = 15u, OrderIx = 10)]
[ViewType(typeof(OpenPlacardsWidgetView))]
[Export(typeof(IOpenPlacardsWidget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class OpenPlacardsWidgetViewModel : OpenDocumentButton, IOpenPlacardsWidget
{
    public override TileType TileType => TileType.Small;

    /// <summary>
    /// Takes no imports; it only sets the command target and the fixed tile size.
    /// </summary>
    [ImportingConstructor]
    public OpenPlacardsWidgetViewModel()
    {
        this.OverrideCommandTargets(VarKeys.Placards);

        this.Width = 40d;
        this.Height = 40d;
    }

    /// <summary>
    /// The empty override adds no theme groups to this widget's editor model.
    /// </summary>
    protected override void PrepareGroupsStepOfTheme(WidgetEditorModelBuildingContext context)
    {
    }
}
