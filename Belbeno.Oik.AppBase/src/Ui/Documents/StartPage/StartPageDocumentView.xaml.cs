/*
 * Code-behind whose constructor only builds the view from its XAML markup.
 */
namespace AppBaseNs.Ui.Documents.StartPage;

public partial class StartPageDocumentView
{
    public StartPageDocumentView()
    {
        InitializeComponent();
    }
}
