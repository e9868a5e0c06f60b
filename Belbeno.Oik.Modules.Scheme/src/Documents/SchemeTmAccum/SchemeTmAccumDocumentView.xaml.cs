using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeTmAccum;
/// <summary>
/// Логика взаимодействия для SchemeTmAccumDocumentView.xaml
/// </summary>
public partial class SchemeTmAccumDocumentView : UserControl
{
	/// <summary>
	/// Paired with its view model by the framework.
	/// </summary>
	public SchemeTmAccumDocumentView()
	{
	    InitializeComponent();
	}
}
