using System.Windows.Controls;

namespace AppBaseNs.Ui.SideDocuments.About;

public partial class AboutDocumentView : UserControl
{
	/// <summary>
	/// InitializeComponent is not called, so the XAML content of this control is not loaded.
	/// </summary>
	public AboutDocumentView()
	{
	}
}
