namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenPlacards;

/// <summary>
/// Логика взаимодействия для OpenPlacardsWidgetView.xaml
/// </summary>
public partial class OpenPlacardsWidgetView
{
    /// <summary>
    /// Code-behind for the view; it holds no logic of its own.
    /// </summary>
    public OpenPlacardsWidgetView()
    {
        InitializeComponent();
    }
}
