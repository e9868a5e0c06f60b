using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Dummy.Documents.BenchmarkDocument;

/// <summary>
/// Interaction logic for BenchmarkDocumentView.xaml
/// </summary>
public partial class BenchmarkDocumentView : UserControl
{
    public BenchmarkDocumentView()
    {
        InitializeComponent();
    }
}
