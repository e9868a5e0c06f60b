/*
 * Focuses the FilterName box on every render, but only when it is a RadWatermarkTextBox.
 */
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace AppBaseNs.Ui.Dialogs;

public partial class SelectDialogView
{
	public SelectDialogView()
	{
		InitializeComponent();
	}

	protected override void OnRender(DrawingContext drawingContext)
	{
		base.OnRender(drawingContext);
		var rtb = FilterName as RadWatermarkTextBox;
		rtb?.Focus();
	}
}
