/*
 * On every render, focuses the FilterName box if it is a RadWatermarkTextBox and scrolls Documents
 * to its selected item.
 */
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace AppBaseNs.Ui.Dialogs;

public partial class SelectDocumentView
{
	public SelectDocumentView()
	{
		InitializeComponent();
	}

	protected override void OnRender(DrawingContext drawingContext)
	{
		base.OnRender(drawingContext);
		var rtb = FilterName as RadWatermarkTextBox;
		rtb?.Focus();
		Documents.ScrollIntoView(Documents.SelectedItem);
	}
}
