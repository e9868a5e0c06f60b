/*
 * Code-behind whose constructor only builds this view's XAML-defined layout.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Documents.OperjEditor;

public partial class OperjReferenceAuditView : UserControl
{
	public OperjReferenceAuditView()
	{
		InitializeComponent();
	}
}
