/*
 * Small 40×40 tile that opens the oscillogram document, with command targets set to the
 * oscillogram key and no configuration of its own.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Widgets;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenOscillogram;

[Widget(FactoryId = FactoryIds.OpenOscillogramWidget, DocumentType = typeof(IOpenOscillogramWidget), FactoryName = "Осцил- лограммы", Glyph = '\uE504', GroupId = 15u, OrderIx = 8)]
[ViewType(typeof(OpenOscillogramWidgetView))]
[Export(typeof(IOpenOscillogramWidget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class OpenOscillogramWidgetViewModel : OpenDocumentButton, IOpenOscillogramWidget
{
    public override TileType TileType => TileType.Small;

    /// <summary>
    /// Takes no imports; it only sets the command target and the fixed tile size.
    /// </summary>
    [ImportingConstructor]
    public OpenOscillogramWidgetViewModel()
    {
        this.OverrideCommandTargets(VarKeys.Oscillogram);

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
