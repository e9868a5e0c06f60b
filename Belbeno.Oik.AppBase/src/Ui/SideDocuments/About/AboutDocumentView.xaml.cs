/*
 * WPF user control whose constructor only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace AppBaseNs.Ui.SideDocuments.About;

public partial class AboutDocumentView : UserControl
{
	public AboutDocumentView()
	{
		InitializeComponent();
	}
}
