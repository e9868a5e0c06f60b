namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenEventsArchive;

/// <summary>
/// Логика взаимодействия для OpenEventsArchiveWidgetView.xaml
/// </summary>
public partial class OpenEventsArchiveWidgetView
{
    /// <summary>
    /// Code-behind for the view; it holds no logic of its own.
    /// </summary>
    public OpenEventsArchiveWidgetView()
    {
        InitializeComponent();
    }
}
