/*
 * Code-behind whose constructor only builds the view from its XAML markup through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenDocument;

/// <summary>
/// Логика взаимодействия для OpenDocumentCatalogWidgetView.xaml
/// </summary>
public partial class OpenDocumentCatalogWidgetView : UserControl
{
    public OpenDocumentCatalogWidgetView()
    {
        InitializeComponent();
    }
}
