/*
 * Code-behind whose constructor only calls InitializeComponent, which builds the view's visual
 * tree from its XAML markup.
 */
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using AppBaseNs.UiBlocks.ContextMenuNs;

using System.Windows.Controls;

using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenChart;

/// <summary>
/// Логика взаимодействия для OpenChartWidgetView.xaml
/// </summary>
public partial class OpenChartWidgetView : UserControl
{
    public OpenChartWidgetView()
    {
        InitializeComponent();
    }
}
