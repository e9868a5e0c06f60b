using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Events.Widgets.EventsLatest;

public partial class EventsLatest6X1WidgetView : UserControl
{
    /// <summary>
    /// Views are bound by type from the ViewType attribute on each view model.
    /// </summary>
    public EventsLatest6X1WidgetView()
    {
        InitializeComponent();
    }
}

/// <summary>
/// One view class per tile size so each view model maps to its own view; all show the 6x1 markup.
/// </summary>
public class EventsLatest6X2WidgetView : EventsLatest6X1WidgetView
{
    public EventsLatest6X2WidgetView()
    {
    }
}

public class EventsLatest8X1WidgetView : EventsLatest6X1WidgetView
{
    public EventsLatest8X1WidgetView()
    {
    }
}

public class EventsLatest8X2WidgetView : EventsLatest6X1WidgetView
{
    public EventsLatest8X2WidgetView()
    {
    }
}
