namespace Belbeno.Oik.Modules.Chart.Widgets.Chart;

public partial class Chart12X8WidgetView
{
    /// <summary>
    /// Code-behind only loads the markup; all state and refresh logic live in the view model bound
    /// to it.
    /// </summary>
    public Chart12X8WidgetView()
    {
        InitializeComponent();
    }
}
