namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenMap;

/// <summary>
/// Логика взаимодействия для OpenMapWidgetView.xaml
/// </summary>
public partial class OpenMapWidgetView
{
    /// <summary>
    /// Code-behind for the view; it holds no logic of its own.
    /// </summary>
    public OpenMapWidgetView()
    {
        InitializeComponent();
    }
}
