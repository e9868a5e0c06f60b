/*
 * Code-behind for the multi-select dialog view. After each render pass it moves keyboard focus to
 * the FilterName element, but only when that generated field is present.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Controls;
using AppBaseNs.Interfaces;
using Caliburn.Micro;

namespace AppBaseNs.Ui.Dialogs
{
	/// <summary>
	/// Interaction logic for MultiSelectDialogView.xaml
	/// </summary>
	public partial class MultiSelectDialogView : UserControl
	{
		public MultiSelectDialogView()
		{
			InitializeComponent();
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);
			// OnRender can run more than once, so focus returns to the filter box on every pass.
			if (FilterName!=null) FilterName.Focus();
		}
	}
}
