namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenTmAnalogLookup;

/// <summary>
/// Логика взаимодействия для OpenTmAnalogLookupWidgetView.xaml
/// </summary>
public partial class OpenTmAnalogLookupWidgetView
{
    /// <summary>
    /// Code-behind for the view; it holds no logic of its own.
    /// </summary>
    public OpenTmAnalogLookupWidgetView()
    {
        InitializeComponent();
    }
}
