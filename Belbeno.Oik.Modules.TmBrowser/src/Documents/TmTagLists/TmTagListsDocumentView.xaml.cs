using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmTagLists;

/// <summary>
/// Логика взаимодействия для TmTagListsDocumentView.xaml
/// </summary>
public partial class TmTagListsDocumentView
{
    /// <summary>
    /// Code-behind only builds the view; the grids bind to the view model's collections.
    /// </summary>
    public TmTagListsDocumentView()
    {
        InitializeComponent();
    }
}
