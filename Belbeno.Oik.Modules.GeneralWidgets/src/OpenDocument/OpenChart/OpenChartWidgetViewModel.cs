using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Widgets;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenChart;

/// <summary>
/// Small tile in group 15; OrderIx 9 sets its place among siblings. Opens the chart the shell
/// opens for tags (OpenChartInNewTab).
/// </summary>
[Widget(FactoryId = FactoryIds.OpenChartWidget, DocumentType = typeof(IOpenChartWidget), FactoryName = "График", Glyph = '\uE9D2', GroupId = 15u, OrderIx = 9)]
[ViewType(typeof(OpenChartWidgetView))]
[Export(typeof(IOpenChartWidget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class OpenChartWidgetViewModel : OpenDocumentButton, IOpenChartWidget
{
    public override TileType TileType => TileType.Small;

    [ImportingConstructor]
    public OpenChartWidgetViewModel()
    {
        // Points the tile's open command at the chart document.
        this.OverrideCommandTargets(VarKeys.SimpleGraph);

        this.DisplayName = "График";
        this.Width = 40d;
        this.Height = 40d;
    }


    protected override void PrepareGroupsStepOfTheme(WidgetEditorModelBuildingContext context)
    {
    }
}
