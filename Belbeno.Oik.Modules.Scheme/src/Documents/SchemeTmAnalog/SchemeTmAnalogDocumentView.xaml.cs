using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeTmAnalog;
/// <summary>
/// Логика взаимодействия для SchemeTmAnalogDocumentView.xaml
/// </summary>
public partial class SchemeTmAnalogDocumentView : UserControl
{
	/// <summary>
	/// The view is paired with its view model by the framework.
	/// </summary>
	public SchemeTmAnalogDocumentView()
	{
	    InitializeComponent();
	}
}
