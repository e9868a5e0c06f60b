using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Dummy.Documents.DummyDocument;

/// <summary>
/// Interaction logic for DummyDocumentView.xaml
/// </summary>
public partial class DummyDocumentView : UserControl
{
    /// <summary>
    /// The markup declares no content, so this view shows nothing.
    /// </summary>
    public DummyDocumentView()
    {
    }
}
