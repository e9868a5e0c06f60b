/*
 * Code-behind whose constructor only builds this view's XAML-defined content.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Documents.OperjEditor;

public partial class OperjParameterEditorView : UserControl
{
	public OperjParameterEditorView()
	{
		InitializeComponent();
	}
}
