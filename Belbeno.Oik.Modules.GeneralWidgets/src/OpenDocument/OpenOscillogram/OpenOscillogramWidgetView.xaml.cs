namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenOscillogram;

/// <summary>
/// Логика взаимодействия для OpenOscillogramWidgetView.xaml
/// </summary>
public partial class OpenOscillogramWidgetView
{
    /// <summary>
    /// Code-behind for the view; it holds no logic of its own.
    /// </summary>
    public OpenOscillogramWidgetView()
    {
        InitializeComponent();
    }
}
