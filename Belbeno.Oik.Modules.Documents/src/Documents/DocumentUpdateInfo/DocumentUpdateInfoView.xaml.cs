/*
 * WPF control code-behind that focuses the DocumentName box on every render pass.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace Belbeno.Oik.Modules.Documents.Documents.DocumentUpdateInfo;

public partial class DocumentUpdateInfoView : UserControl
{
	public DocumentUpdateInfoView()
	{
		InitializeComponent();
	}

	protected override void OnRender(DrawingContext drawingContext)
	{
		base.OnRender(drawingContext);

		DocumentName.Focus();
		// Setting the caret to Text.Length puts it after the last character, so typing appends to
		// the existing name.
		DocumentName.CaretIndex = DocumentName.Text.Length;
	}
}
