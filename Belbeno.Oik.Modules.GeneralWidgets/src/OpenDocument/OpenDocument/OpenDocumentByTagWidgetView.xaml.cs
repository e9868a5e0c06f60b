/*
 * Code-behind whose constructor only builds the view from its XAML markup through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenDocument;

/// <summary>
/// Логика взаимодействия для OpenDocumentByTagWidgetView.xaml
/// </summary>
public partial class OpenDocumentByTagWidgetView : UserControl
{
    public OpenDocumentByTagWidgetView()
    {
        InitializeComponent();
    }
}
